using UnityEngine;

/// <summary>
/// The launcher in the centre of the grid: shows the ball count, turns its character to aim and
/// takes back returning balls.
/// </summary>
public class PaddleScript : MonoBehaviour {

	public enum EState
	{
		Idle,
		Fire,
		Tiled,
	}

	/// <summary>
	/// The child whose forward is the launch direction.
	/// </summary>
	public GameObject character;
	public UILabel ballCountLabel;

	public EState state { get; private set; }

	public void SetState(EState newState)
	{
		state = newState;
	}

	public void ResetPosition(Vector3 localPosition)
	{
		transform.localPosition = localPosition;
	}

	public void SetText(string text)
	{
		ballCountLabel.text = text;
	}

	public void SetOrientation(Vector3 direction)
	{
		if (direction != Vector3.zero)
			character.transform.localRotation = Quaternion.LookRotation(direction);
	}

	// A moving ball that has left the start zone is caught, unless it ignores the paddle.
	void OnCollisionEnter(Collision collision)
	{
		BallScript ball = collision.gameObject.GetComponent<BallScript>();
		if (ball && ball.state == BallScript.EState.Moving && ball.leftStartZone && !ball.ignorePaddle)
			ball.entity.Release();
	}
}
