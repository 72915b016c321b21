/*
 * Marks an object as a pool ball of one of four kinds. Initialize adds Solid, Stripe and Black
 * balls to the current GameControl's m_Balls list and leaves White balls out of it.
 */
using UnityEngine;

namespace ArcadePool3D
{
	public class Ball : MonoBehaviour
	{
		public enum BallType { White, Solid, Stripe, Black}

		public Sprite m_Sprite;
		public BallType m_Type;
		public Rigidbody m_Body;

		// Use this for initialization
		void Start () 
		{
		
		}
	
		// Update is called once per frame
		void Update () 
		{
			
		}

		public void Initialize()
		{
			// When no GameControl is current, Initialize does nothing and the ball is left out of
			// the list.
			if(GameControl.m_Current != null)
			{
				switch(m_Type)
				{
				case BallType.White:
					break;
				
				case BallType.Solid:
					GameControl.m_Current.m_Balls.Add(this);
					break;

				case BallType.Stripe:
					GameControl.m_Current.m_Balls.Add(this);
					break;

				case BallType.Black:
					
					GameControl.m_Current.m_Balls.Add(this);
					break;

				}
			}
		}
		
	}
}
