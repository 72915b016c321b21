using UnityEngine;

namespace ArcadePool3D
{
    public class CanvasSizeFix : MonoBehaviour
    {
        // Start is called before the first frame update
        void Awake()
        {
            RectTransform rect = gameObject.GetComponent<RectTransform>();
            float factor = (float)Screen.width / (float)Screen.height;
            // Height stays at 900 and width follows the aspect ratio. A 16:9 screen gives
            // 1600x900.
            rect.sizeDelta = new Vector2(factor * 900, 900);
        }
        void Start()
        {
            
        }

        // Update is called once per frame
        void Update()
        {
            
        }
    }
}
