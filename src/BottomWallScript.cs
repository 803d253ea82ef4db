using UnityEngine;

public class BottomWallScript : MonoBehaviour
{
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{

	}

	void OnTriggerEnter(Collider collider)
	{
		BallScript ball = collider.gameObject.GetComponent<BallScript>();
		//tell the gun that the ball was dropped
		if (ball)
		{
			ball.HitBottomWall();
		}
	}

	/// <summary>
	/// Also fires on stay so a ball that leaves the start zone while already inside the trigger is
	/// still lost.
	/// </summary>
	void OnTriggerStay(Collider collider)
	{
		BallScript ball = collider.gameObject.GetComponent<BallScript>();
		//tell the gun that the ball was dropped
		if (ball)
		{
			ball.HitBottomWall();
		}
	}
}
