using UnityEngine;

namespace ArcadePool3D
{
    public class UpperHole : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {
            
        }

        // Update is called once per frame
        void Update()
        {
            
        }


        private void OnTriggerStay(Collider other)
        {
            if (other.gameObject.tag == "Ball")
            {
                Vector3 dir = transform.position - other.gameObject.transform.position;
                dir.y = 0;
                dir.Normalize();
                // OnTriggerStay runs every physics step while a ball stays in the trigger. Each
                // time, the ball is pushed horizontally toward the hole centre with force 4.
                other.gameObject.GetComponent<Ball>().m_Body.AddForce(dir * 4);
            }
        }
    }
}
