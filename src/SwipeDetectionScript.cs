using UnityEngine;

/// <summary>
/// Reads a drag of the first mouse button (a touch) as a vector in viewport units from the press
/// point. The vector is kept through the frame of release, whichever Update runs first.
/// </summary>
public class SwipeDetectionScript : MonoBehaviour {

	public enum ECursor
	{
		Off,
		StartPos,
	}

	public enum ESwipe
	{
		None,
		Vector,
	}

	public ECursor cursorMode;
	public float deadZone = 0.02f;
	public Vector2 lastSwipeVector;
	public ESwipe lastSwipeDirection;

	private Vector2 pressPoint;
	private bool pressed;

	void Update () {
		bool held = Input.GetMouseButton(0);
		// Cleared only once the button is neither held nor just released, and whenever the game
		// takes no input.
		if (cursorMode == ECursor.Off || !GameControllerScript.instance.IsGameInteractive() || !held && !Input.GetMouseButtonUp(0))
		{
			pressed = false;
			lastSwipeVector = Vector2.zero;
			lastSwipeDirection = ESwipe.None;
			return;
		}

		Vector2 point = new Vector2(Input.mousePosition.x / Screen.width, Input.mousePosition.y / Screen.height);
		// Only a press made while the cursor is on counts.
		if (Input.GetMouseButtonDown(0))
		{
			pressed = true;
			pressPoint = point;
		}
		if (pressed && held)
		{
			lastSwipeVector = point - pressPoint;
			lastSwipeDirection = lastSwipeVector.magnitude > deadZone ? ESwipe.Vector : ESwipe.None;
		}
	}
}
