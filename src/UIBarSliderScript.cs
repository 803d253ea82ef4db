using UnityEngine;

/// <summary>
/// Slides a bar between two local positions over slideTime of unscaled time.
/// </summary>
public class UIBarSliderScript : MonoBehaviour
{
	public enum EState
	{
		Offscreen,
		MovingOnscreen,
		Onscreen,
		MovingOffscreen
	}

	public Vector3 onscreenPosition;
	public Vector3 offscreenPosition;
	public float slideTime = 0.25f;

	EState state = EState.Offscreen;
	Vector3 startPosition;
	float timer;

	void Update()
	{
		if(state == EState.MovingOnscreen || state == EState.MovingOffscreen)
		{
			timer += Time.unscaledDeltaTime;
			bool on = state == EState.MovingOnscreen;
			transform.localPosition = Vector3.Lerp(startPosition, on ? onscreenPosition : offscreenPosition, timer / slideTime);
			if(timer >= slideTime)
			{
				state = on ? EState.Onscreen : EState.Offscreen;
			}
		}
	}

	/// <summary>
	/// Offscreen and Onscreen place the bar at once. A move toward where the bar already is or is
	/// going is ignored, since GameControllerScript asks for it every frame.
	/// </summary>
	public void SetState(EState newState)
	{
		bool on = state == EState.MovingOnscreen || state == EState.Onscreen;
		if((newState == EState.MovingOnscreen && on) || (newState == EState.MovingOffscreen && !on))
		{
			return;
		}
		state = newState;
		startPosition = transform.localPosition;
		timer = 0f;
		if(state == EState.Onscreen)
		{
			transform.localPosition = onscreenPosition;
		}
		else if(state == EState.Offscreen)
		{
			transform.localPosition = offscreenPosition;
		}
	}
}
