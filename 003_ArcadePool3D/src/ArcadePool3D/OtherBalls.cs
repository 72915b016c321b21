using ArcadePool3D.UI;
using UnityEngine;

namespace ArcadePool3D
{
    /// <summary>
    /// Object ball. isInHole is cleared at Start, so every ball begins outside a pocket.
    /// </summary>
    public class OtherBalls : Ball
    {
        [HideInInspector]
        public bool isInHole;
        // Start is called before the first frame update
        void Start()
        {
            isInHole = false;
            Initialize();
        }

        // Update is called once per frame
        void Update()
        {
            
        }
    }
}
