/*
 * Cycles one tile in and out during the intro. While the grid controller reports IntroIdle, the
 * tile waits off screen for a randomised time, arcs onto its start position, waits again and arcs
 * back out. Update polls that state each frame and UpdateState advances a four-state machine, in
 * which the two moving states end only through the movement callbacks. When play leaves IntroIdle,
 * a tile that is on screen or moving on is sent back off.
 */
using UnityEngine;

public class IntroTileControllerScript : MonoBehaviour {

	public bool playing = false;

	public float timeOnScreen = 2f;
	public float timeOnScreenVariance = 1f;
	public float timeOffScreen = 2f;
	public float timeOffScreenVariance = 1f;
	public float height = 2f;
	public float jumpDist = 10f;
	public float moveTime = 0.5f;

	private MovementScript movement;
	private TileScript tile;
	
	private Vector3 onScreenPosition, offScreenPosition;

	enum EState
	{
		Onscreen,
		MovingOn,
		MovingOff,
		Offscreen,
	}
	private EState state;
	

	private float timer;

	// Use this for initialization
	void Awake () {
		movement = GetComponentInChildren<MovementScript>();
		tile = GetComponentInChildren<TileScript>();
		// The position held at wake becomes the on-screen spot, and the off-screen spot lies
		// jumpDist further along local forward.
		onScreenPosition = movement.localPosition;
		offScreenPosition = movement.localPosition + Vector3.forward * jumpDist;
	}
	
	void Start () {
		tile.UpdateColour();
		SetState(EState.Offscreen);
	}
	
	// Update is called once per frame
	void Update () {
		playing = GameSceneScript.instance.gridController.GetState() == GridControllerScript.EState.IntroIdle;
		UpdateState();
	}

	private void SetState(EState newState)
	{
		switch(newState)
		{
		case EState.Onscreen:
			movement.gameObject.SetActive(true);
			movement.localPosition = onScreenPosition;
			// The wait is the base time plus a uniform random offset; for example, 2 ± 1 gives 1
			// to 3 seconds.
			timer = timeOnScreen + Random.Range(-timeOnScreenVariance, timeOnScreenVariance);
			tile.SetState(TileScript.EState.Normal);
			break;
		case EState.Offscreen:
			// Hidden while off screen; MovingOn activates it again.
			movement.gameObject.SetActive(false);
			movement.localPosition = offScreenPosition;
			timer = timeOffScreen + Random.Range(-timeOffScreenVariance, timeOffScreenVariance);
			break;
		case EState.MovingOn:
			movement.gameObject.SetActive(true);
			movement.MoveTo(onScreenPosition, true, MovementScript.EMode.SmoothStepTime, moveTime, 0);
			movement.AddArcToMove(Vector3.up * (height), MovementScript.EArcMode.Pow, 2f);
			movement.AddFinishedCallback(FinishedMovingOn);
			tile.SetState(TileScript.EState.Jump);
			break;
		// No activation is needed here, because MovingOff is entered only from MovingOn or
		// Onscreen, and both already activate the tile.
		case EState.MovingOff:
			movement.MoveTo(offScreenPosition, true, MovementScript.EMode.SmoothStepTime, moveTime, 0);
			movement.AddArcToMove(Vector3.up * (height), MovementScript.EArcMode.Pow, 2f);
			movement.AddFinishedCallback(FinishedMovingOff);
			tile.SetState(TileScript.EState.Jump);
			break;
		}

		state = newState;
	}

	void UpdateState()
	{
		switch(state)
		{
		// MovingOff has no case, so only FinishedMovingOff leaves it, even if play resumes during
		// the move.
		case EState.MovingOn:
			if (playing == false)
				SetState(EState.MovingOff);
			break;
		case EState.Onscreen:
			if (playing == false)
			{
				SetState(EState.MovingOff);
				break;
			}
			
			timer -= Time.deltaTime;
			if (timer < 0)
			{
				SetState(EState.MovingOff);
			}
			break;
		case EState.Offscreen:
			// While not playing, the off-screen timer is paused rather than reset.
			if (playing == false)
				break;
			timer -= Time.deltaTime;
			if (timer < 0)
			{
				SetState(EState.MovingOn);
			}
			break;
		}
	}

	void FinishedMovingOn()
	{
		SetState(EState.Onscreen);
	}

	void FinishedMovingOff()
	{
		SetState(EState.Offscreen);
	}
}
