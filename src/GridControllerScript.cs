/*
 * Runs the round loop of a grid game where balls are fired from a paddle at tiles and pickups that
 * close in on it. A state machine, stepped each frame by UpdateState and entered through SetState,
 * cycles through spawning a row of entities, dropping every entity toward the paddle cell, aiming,
 * firing and the death or clear-board phases. All entities live in pools indexed by
 * (int)GridEntityScript.EType, and most queries scan every active object in every pool. Entering
 * Launch snapshots the board into a GameSave, which Reset restores, SaveGameData writes and
 * LoadGameData reads. Awake must run before Reset, since Reset fills the per-type health arrays
 * that Awake allocates.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;


public class GridControllerScript : MonoBehaviour
{
	#region member variables
	/// <summary>
	/// Round phases. SetState runs the entry work and UpdateState polls each frame for the exit
	/// condition. The normal cycle is CreateEntities, DropTiles, Launch, Play and back to
	/// CreateEntities. DropTiles can go to Death instead, Death leads to ClearBoard, ClearBoard
	/// leads to IntroIdle, and BoardLoaded goes to Launch after a restored save.
	/// </summary>
	public enum EState
	{
		Idle,

		Launch,
		Play,
		DropTiles,
		CreateEntities,
		Death,
		ClearBoard,

		IntroIdle,
		BoardLoaded,
	}
	enum EFeedback
	{
		Wipeout,
		Awesome,
	}
	/// <summary>
	/// CreateNewEntities casts the index returned by WeightedRange over the direction weights to
	/// this enum, so the order must match those arrays. Bottom is row 0, Top is row numCells.y - 1
	/// and Both uses both rows.
	/// </summary>
	enum ESpawnDirection
	{
		Top,
		Bottom,
		Both,
	}
	/// <summary>
	/// Distance along launchDir from the paddle's local position to where balls spawn. For example,
	/// a paddle at (0,0,0) facing +z with 0.5 gives a launch point of (0,0,0.5).
	/// </summary>
	public float launchOffset = 0.5f;
	/// <summary>
	/// Arrow length is arrowMinLength plus swipe magnitude times this value, so a 0.3 swipe gives 5
	/// + 0.3 * 20 = 11.
	/// </summary>
	public float arrowLengthMultiplier = 20;
	public float arrowMinLength = 5;
	/// <summary>
	/// Seconds between successive ball launches during Play.
	/// </summary>
	public float launchInterval = 0.1f;
	/// <summary>
	/// Length of the drop phase, and also the time over which the drop start delays are spread.
	/// </summary>
	public float dropTime = 0.5f;

	/// <summary>
	/// The paddle counter steps by at most 1 per this many seconds, which is 30 steps a second by
	/// default.
	/// </summary>
	public float valueChangeDuration = 1.0f / 30.0f;

	public int startNumBalls = 1;
	public int startTileHealth = 1;
	/// <summary>
	/// Balls fired per round. CollectedBall raises it, and Reset sets it from the save or from
	/// startNumBalls.
	/// </summary>
	int numBalls = 1;

	/// <summary>
	/// Play will not launch another ball while this many objects are active in the ball pool,
	/// pickups included.
	/// </summary>
	public int maxActiveBalls = 100;

	/// <summary>
	/// ContinueGame releases every entity within this many cells of the paddle on both axes, not
	/// only rows.
	/// </summary>
	public int rowsToClearOnContinue = 3;

	/// <summary>
	/// Tokens placed when newTileHealth reaches a multiple of 100.
	/// </summary>
	public int tokensFor100 = 50;
	public int tokensForWipeout = 10;
	/// <summary>
	/// Balls, tokens and specials within this many cells of the paddle on both axes are removed
	/// before each drop.
	/// </summary>
	public int cullPickupsAndSpecialsDistance = 1;

	public float introBallSpeed = 2.0f;

	/// <summary>
	/// Net tiles destroyed in one round needed to trigger the Awesome effect.
	/// </summary>
	public int tilesForAwesome = 10;

#endregion

	#region Member Variables
	/// <summary>
	/// Indexed by (int)GridEntityScript.EType, so the pool order must follow that enum.
	/// </summary>
	[Header("Object Pools")]
	[NamedArray(typeof(GridEntityScript.EType))]
	public ObjectPoolScript[] entityPools;

	public ObjectPoolScript destructionEffectPool;
	public ObjectPoolScript specialExplodePool;

	[Header("Progression")]
	[NamedArray(typeof(GridEntityScript.EType))]
	public int[] entityTypeAvailableFrom;
	
	/// <summary>
	/// The easy and hard arrays are blended by GameSceneScript.instance.Difficulty() in
	/// CreateNewEntities.
	/// </summary>
	[Header("Difficulty Easy")]
	[NamedArray(typeof(GridEntityScript.EType))]
	public int[] easyEntityTypePerRowMin;
	[NamedArray(typeof(GridEntityScript.EType))]
	public int[] easyEntityTypePerRowMax;
	[NamedRangeArray(typeof(GridEntityScript.EType), 0, 1)]
	public float[] easyEntityTypeWeight;
	/// <summary>
	/// Each index is a number of entities to spawn in a row, and the value is that count's weight.
	/// </summary>
	[Range(0, 1)]
	public float[] easyNumberOfEntitiesPerRowWeights;
	[NamedRangeArray(typeof(ESpawnDirection), 0, 1)]
	public float[] easySpawnDirectionWeights;


	[Header("Difficulty Hard")]
	[NamedArray(typeof(GridEntityScript.EType))]
	public int[] hardEntityTypePerRowMin;
	[NamedArray(typeof(GridEntityScript.EType))]
	public int[] hardEntityTypePerRowMax;
	[NamedRangeArray(typeof(GridEntityScript.EType), 0, 1)]
	public float[] hardEntityTypeWeight;
	[Range(0, 1)]
	public float[] hardNumberOfEntitiesPerRowWeights;
	[NamedRangeArray(typeof(ESpawnDirection), 0, 1)]
	public float[] hardSpawnDirectionWeights;

	[Header("Audio")] 
	public AudioClip break100Sound;

	[Header("Game Settings")] 
	public LaunchArrowScript launchArrow;
	public PaddleScript paddle;
	public AudioClip fireBallSound;
	public GameObject centrePiece;

	/// <summary>
	/// A non-ball entity within this many cells of the paddle on both axes after a drop ends the
	/// run.
	/// </summary>
	public int gameOverDistance;
	[Header("Presentation")] 
	public GameObject introBallRoot;

	[Header("Effects")] 
	public EffectControllerScript	wipeoutEffect;
	public EffectControllerScript	awesomeEffect;

	private BallScript introBallScript;
	private int maxHealth;
	private int minHealth;
	SwipeDetectionScript swipe;
	/// <summary>
	/// Current phase. SetState changes it only after running the exit and entry code.
	/// </summary>
	EState state;
	/// <summary>
	/// Health given to newly spawned tiles. It rises by one every time CreateEntities is entered,
	/// so it also works as the round counter for progression and the 100-token bonus.
	/// </summary>
	public int newTileHealth
	{
		get;
		private set;
	}
	bool fingerPressed;
	/// <summary>
	/// Count of balls fired this round. CollectedBall also bumps it, so a ball collected mid-round
	/// is not fired until the next round.
	/// </summary>
	int ballsLaunched;
	Vector3 launchDir;
	float launchTime;
	float dropTimer;
	bool firstImpactWithBottom;
	/// <summary>
	/// The ball shown at the launch point while aiming. The first launch in Play consumes it
	/// instead of creating a new ball.
	/// </summary>
	BallScript launchBall;
	public GridScript grid
	{
		get;
		private set;
	}
	public int[] maxHealthPerType
	{
		get;
		private set;
	}
	public int[] minHealthPerType
	{
		get;
		private set;
	}
	public Vector3 launchPosition
	{
		get;
		private set;
	}
	public IntVector2 paddlePosition
	{
		get;
		private set;
	}
	/// <summary>
	/// Allocated in Awake and exposed through the public getter. This class only reads its cells,
	/// in CreateEntity, CreateNewEntities and DebugDrawOccupied.
	/// </summary>
	public bool[,] cellsOccupied
	{
		get;
		private set;
	}
	/// <summary>
	/// paddleValue is the number shown on the paddle. It steps toward paddleDestValue, one unit per
	/// valueChangeDuration.
	/// </summary>
	int paddleValue;
	int paddleDestValue;
	float valueChangeTimer;
	/// <summary>
	/// Reset to zero in LateUpdate, so CanPlayImpact returns true only for its first caller in each
	/// frame.
	/// </summary>
	int impactCounter;
	Vector3 introBallOnscreenPos;
	Vector3 introBallOffscreenPos;
	Vector3 introBallScale;
	float introT;
	MovementScript introBallMovement;
	/// <summary>
	/// Limits the Wipeout effect to once per round, since the board stays empty for many frames.
	/// </summary>
	bool hasWipeout;
	/// <summary>
	/// Baseline tile count for the Awesome check. It is lowered each time Awesome fires, so the
	/// next trigger needs another full batch of destroyed tiles.
	/// </summary>
	int tilesAtStartOfRound;

	const string gameSaveFilename = "gamesave.dat";
	/// <summary>
	/// Latest board snapshot. It is set on entering Launch, cleared on Death and rejected by
	/// LoadGameData if its version differs.
	/// </summary>
	GameSave lastGameSnapshot;

	#endregion

	#region Unity events
	/// <summary>
	/// grid must be fetched before paddlePosition and cellsOccupied, which are sized from
	/// grid.numCells. The paddle cell is the grid centre, so a 9 by 11 grid gives (4,5). The intro
	/// ball starts at the origin with zero scale so that its first on-screen move grows it from
	/// nothing.
	/// </summary>
	void Awake()
	{
		introBallMovement = introBallRoot.GetComponentInChildren<MovementScript>();

		maxHealthPerType = new int[entityPools.Length];
		minHealthPerType = new int[entityPools.Length];
		grid = GetComponent<GridScript>();
		swipe = GetComponent<SwipeDetectionScript>();
		launchArrow.SetArrow(Vector3.forward, 0, true);
		launchArrow.gameObject.SetActive(false);
		paddlePosition = new IntVector2(grid.numCells.x / 2, grid.numCells.y / 2);
		introBallOnscreenPos = introBallMovement.transform.localPosition;
		introBallOffscreenPos = Vector3.zero;
		introBallScale = introBallMovement.transform.localScale;

		introBallScript = introBallRoot.GetComponentInChildren<BallScript>();
		introBallScript.SetLocalPosition(introBallOffscreenPos);
		introBallMovement.localScale = Vector3.zero;

		cellsOccupied = new bool[grid.numCells.x, grid.numCells.y];
	}

	/// <summary>
	/// The intro ball starts hidden. UpdateIntroBall reactivates it and animates it in while the
	/// main menu is shown.
	/// </summary>
	void Start()
	{
		introBallScript.SetState(BallScript.EState.Intro);
		introBallRoot.SetActive(false);
		introBallRoot.GetComponent<RotateScript>().enabled = false;
	}

	/// <summary>
	/// The state machine steps before the intro ball, so both see the same frame's game-controller
	/// state.
	/// </summary>
	void Update()
	{
		UpdateState();

		UpdateIntroBall();

		if (Debug.isDebugBuild)
		{
			DebugDrawOccupied();
		}
	}

	/// <summary>
	/// Gravity forces are applied only during Play, at the physics rate.
	/// </summary>
	void FixedUpdate()
	{
		if (state == EState.Play)
		{
			ProcessGravitySources();
		}
	}
	#endregion

	#region state management
	/// <summary>
	/// The old state's exit code runs before the new state's entry code, and state is assigned
	/// last. Calling this with the current state runs that state's exit and entry again, which
	/// ContinueGame relies on when re-entering Launch.
	/// </summary>
	void SetState(EState newState)
	{
		ExitState(newState);
		switch (newState) 
		{
			case EState.Idle:
			{
				// Clear all existing tiles
				for (int i = 0; i < entityPools.Length; i++)
				{
					entityPools[i].ReleaseAllObjects();
				}
				// Re/position paddle
				paddle.ResetPosition(GetTouchLineStartPosition());
				break;
			}

			case EState.IntroIdle:
				break;

			case EState.BoardLoaded:
				break;

			case EState.CreateEntities:
			{
				CreateNewEntities();

				// Spawning happens first so the per-type minimum and maximum health include the
				// new row before tiles are recoloured. newTileHealth is incremented afterwards, so
				// a row spawned at 5 carries health 5 and the next row gets 6.
				GetHighestTileHealths(minHealthPerType, maxHealthPerType, out minHealth, out maxHealth);

				UpdateTileColours();

				newTileHealth++;
				break;
			}

			case EState.DropTiles:
			{
				dropTimer = 0;
				// The entities begin moving here. The Tiled paddle state only flags the coming
				// hit; death is decided by CheckForGameOver once the movement ends.
				bool willKill = CalculateTileDestinations();
				if (willKill)
				{
					paddle.SetState(PaddleScript.EState.Tiled);
				}
				break;
			}

			case EState.Launch:
			{
				//Save latest game state.
				lastGameSnapshot = CreateGameSave();
				paddle.SetState(PaddleScript.EState.Idle);
				swipe.cursorMode = SwipeDetectionScript.ECursor.StartPos;
				launchDir = paddle.character.transform.forward;
				// GetPaddleLaunchPosition reads launchDir, so launchDir has to be set on the line
				// above first.
				launchPosition = GetPaddleLaunchPosition();
				launchArrow.gameObject.SetActive(true);
				// CreateAndPositionBall places the ball using launchPosition and launchDir, which
				// were just set.
				launchBall = CreateAndPositionBall();
				launchArrow.SetPosition(launchBall.transform.localPosition);
				launchArrow.SetArrow(launchDir, 1, true);

				break;
			}

			case EState.Play:
			{
				// Baseline for the Awesome count during this round.
				tilesAtStartOfRound = NumberOfTilesOnBoard();
				hasWipeout = false;

				ballsLaunched = 0;
				launchTime = 0;
				impactCounter = 0;
				// Launch bookkeeping: launchTime of zero lets the first ball fire on the first
				// Play frame.
				firstImpactWithBottom = true;
				break;
			}


			case EState.Death:
			{
				lastGameSnapshot = null; // Clear save on death.
				ClearActiveBalls();
				paddle.SetState(PaddleScript.EState.Idle);
				GameSceneScript.instance.SetGameOver();
				break;
			}

			case EState.ClearBoard:
				break;
		}

		state = newState;
	}

	void UpdateState()
	{
		switch (state) 
		{
			case EState.Idle:
			{
				UpdatePaddleText();
				SetState(EState.CreateEntities);
				break;
			}

			case EState.DropTiles:
			{
				bool anythingMoving = false;

				// Check all pools to see if anything is still moving
				float t = Mathf.Clamp(dropTimer / dropTime, 0, 1);
				foreach (var p in entityPools)
				{
					var objs = p.GetAllActiveObjectsList();
					objs.ForEach(item => { anythingMoving |= item.GetComponent<MovementScript>().moving; });
				}
				// if finished moving
				if (t >= 1 && !anythingMoving)
				{
					// Initiate Gameover when tile in row of paddle
					if (CheckForGameOver())
					{
						SetState(EState.Death);
					}
					else
					{
						SetState(EState.Launch);
					}
				}

				// The timer advances after the check, so the phase always lasts at least one more
				// frame after the timer starts.
				dropTimer = Mathf.Min(dropTimer + Time.deltaTime, dropTime);
				break;
			}

			case EState.CreateEntities:
			{
				// A tile that is not in its Normal state, such as one still being destroyed,
				// counts as busy, so the next row waits for hit and destruction effects to finish.
				bool anythingMoving = false;

				// Check all pools to see if anything is still moving
				foreach (var p in entityPools)
				{
					var objs = p.GetAllActiveObjectsList();
					objs.ForEach(item =>
					{
						if (item.GetComponent<MovementScript>().moving)
						{
							anythingMoving = true;
						}
						else
						{
							TileScript t = item.GetComponent<TileScript>();
							if (t && t.GetState() != TileScript.EState.Normal)
							{
								anythingMoving = true;
							}
						}
					});
				}

				// When all Destruction effects and movement has finished
				if (!anythingMoving)
				{
					if (GameSceneScript.instance.GetState() == GameSceneBaseScript.EState.Start || GameSceneScript.instance.GetState() == GameSceneBaseScript.EState.Normal)
					{
						// Pickups and specials are removed before entities move again, so nothing
						// next to the paddle is carried into the drop.
						CullPickups();
						CullSpecials();
						SetState(EState.DropTiles);
					}
				}
				break;
			}

			case EState.BoardLoaded:
			{
				if (GameSceneScript.instance.GetState() == GameSceneBaseScript.EState.Start || GameSceneScript.instance.GetState() == GameSceneBaseScript.EState.Normal)
				{
					SetState(EState.Launch);
				}
				break;
			}

			case EState.IntroIdle:
			{
				SetState(EState.CreateEntities);
				break;
			}

			case EState.Launch:
			{
				UpdatePaddleText();
				HandleControls();
				break;
			}

			case EState.Play:
			{
				int totalActive;
				int moving = GetNumberOfBalls(BallScript.EState.Moving, out totalActive);
				// Balls fire one at a time, launchInterval apart. With numBalls 3 and an interval
				// of 0.1 they leave at about 0, 0.1 and 0.2 s, provided the active-ball cap
				// allows.
				if (ballsLaunched < numBalls)
				{
					if (launchTime <= 0)
					{
						if (totalActive < maxActiveBalls)
						{
							// Create the second ball on.
							var newBall = launchBall;
							if (launchBall)
							{
								launchBall = null;
							}
							else
							{
								newBall = CreateAndPositionBall();
							}

							// Launch a ball
							if (newBall)
							{
								newBall.Launch(launchDir);
								SFXControllerScript.instance.PlaySound(fireBallSound, 0.1f, false, false);

								ballsLaunched++;
								totalActive++;
								// Counting the new ball as moving stops the end-of-round check
								// below from firing in the same frame, before the ball's own state
								// has been read.
								moving++;

								paddle.SetState(PaddleScript.EState.Fire);

								launchTime = launchInterval;
							}
						}
					}
					else
					{
						launchTime -= Time.deltaTime;
					}
				}

				UpdatePaddleText();

				// Check for awesome feedback
				int tilesDestroyed = tilesAtStartOfRound - NumberOfTilesOnBoard();
				if (tilesDestroyed >= tilesForAwesome)
				{
					DisplayFeedback(EFeedback.Awesome);
					tilesAtStartOfRound -= tilesDestroyed;
				}

				// Check for WIPEOUT feedback
				int nTiles = NumberOfTilesOnBoard();
				if (nTiles <= 0 && !hasWipeout)
				{
					DisplayFeedback(EFeedback.Wipeout);
					hasWipeout = true;
				}

				// The round ends only after every ball has been fired and no ball is still in the
				// Moving state.
				if (ballsLaunched >= numBalls && moving == 0)
				{
					SetState(EState.CreateEntities);
				}
				break;
			}

			case EState.Death:
			{
				// The board is cleared only once the scene has reached its end state and
				// continuing is no longer allowed. Until then ContinueGame can still resume from
				// Death.
				if (GameSceneScript.instance.GetState() == GameSceneBaseScript.EState.End && !GameControllerScript.instance.IsContinueAllowed())
				{
					SetState(EState.ClearBoard);
				}
				break;
			}

			case EState.ClearBoard:
			{
				// clear one piece per update
				if (!ClearBoardEntity())
				{
					if (GameSceneScript.instance.GetState() != GameSceneBaseScript.EState.End)
					{
						SetState(EState.IntroIdle);
					}
				}
				break;
			}
		}
	}

	void LateUpdate()
	{
		impactCounter = 0;
	}

	/// <summary>
	/// Leaving Launch hides the aiming aids. Leaving Play snaps the paddle counter to its target so
	/// the next state does not show a counter still stepping.
	/// </summary>
	void ExitState(EState nextState)
	{
		switch (state)
		{
			case EState.Idle:
				break;
			
			case EState.Launch:
			{
				swipe.cursorMode = SwipeDetectionScript.ECursor.Off;
				launchArrow.gameObject.SetActive(false);
				break;
			}
			
			case EState.Play:
			{
				paddleValue = paddleDestValue;
				UpdatePaddleText();
				break;
			}

			case EState.Death:
				break;
		}
	}
	#endregion


	#region Game management
	/// <summary>
	/// The two effects are mutually exclusive: starting one stops the other. Wipeout tokens are
	/// granted only when that effect was not already playing.
	/// </summary>
	void DisplayFeedback(EFeedback type)
	{
		// Show Feedback Text
		switch (type)
		{
			case EFeedback.Wipeout:
			{
				if (!wipeoutEffect.IsPlaying())
				{
					awesomeEffect.Stop();
					wipeoutEffect.Play();
					
					GenerateTokensInFreeCells(tokensForWipeout);
				}
				break;
			}
			
			case EFeedback.Awesome:
			{
				if (!awesomeEffect.IsPlaying())
				{
					wipeoutEffect.Stop();
					awesomeEffect.Play();
				}
				break;
			}
		}
	}
	void ClearFeedback()
	{
		wipeoutEffect.Stop();
		awesomeEffect.Stop();
	}

	/// <summary>
	/// Each pool is classified by its first active object alone, so a pool counts wholly as tiles
	/// or not at all.
	/// </summary>
	int NumberOfTilesOnBoard()
	{
		int numTiles = 0;

		foreach (var p in entityPools)
		{
			var objs = p.GetAllActiveObjectsList();
			if (objs.Count > 0)
			{
				var tile = objs[0].GetComponent<GridEntityScript>();
				if (tile && tile.IsTile())
				{
					numTiles += objs.Count;
				}
			}
		}

		return numTiles;
	}
	#endregion


	#region Input
	Vector3 GetPaddleLaunchPosition()
	{
		return paddle.transform.localPosition + launchDir * launchOffset;
	}
	#endregion


	#region Tile Movement
	/// <summary>
	/// tileCount is the sum of pool capacities and is used only as the list's capacity. numSpecials
	/// counts every active object in every pool, balls included.
	/// </summary>
	bool CalculateTileDestinations()
	{
		int tileCount = 0;
		foreach (var p in entityPools)
		{
			tileCount += p.size;
		}

		List<GridEntityScript> allEntities = new List<GridEntityScript>(tileCount);
		int numSpecials = 0;
		foreach (var p in entityPools)
		{
			p.GetAllActiveObjectsList().ForEach(item =>
			{
				allEntities.Add(item.GetComponent<GridEntityScript>());
			});
			numSpecials += p.GetAllActiveObjectsList().Count;
		}

		// Calculate tile closeness to paddle position
		allEntities.ForEach(item => item.CalculateDistanceToTargetSqr(paddlePosition));

		// Sort tiles
		allEntities.Sort((r1, r2) => r1.distToTargetSqr.CompareTo(r2.distToTargetSqr));

		// Assign tile destinations
		float delay = 0;
		// Start delays are spread evenly over dropTime. With 0.5 s and 10 entities, each waits
		// 0.05 s longer than the one before, and the last starts at 0.45 s.
		float stagger = dropTime / numSpecials;
		allEntities.ForEach(item =>
		{
			item.MoveToDestination(paddlePosition, delay);
			delay += stagger;
		});

		// returns true if any tiles are on the paddle's cell
		bool willKill = false;
		// This reads each entity's destCell after MoveToDestination has been called on all of
		// them.
		allEntities.ForEach(item =>
		{
			if (item.destCell.x == paddlePosition.x && item.destCell.y == paddlePosition.y)
			{
				willKill = true;
			}
		});

		return willKill;
	}
	#endregion

	#region Intro Ball
	/// <summary>
	/// This runs every frame. In the menu it starts the fly-in only when the root is inactive, so
	/// the fly-in happens once each time the ball appears. Outside the menu it waits for any
	/// current movement to finish before flying out. If GameControllerScript.instance is missing,
	/// both flags are false, so the in-game objects are hidden and the ball leaves.
	/// </summary>
	void UpdateIntroBall()
	{
		bool inMainMenu = GameControllerScript.instance && !GameControllerScript.instance.IsStateInStack(EGameState.Ingame) && !GameControllerScript.instance.IsStateInStack(EGameState.LevelEnd);
		bool inGame = GameControllerScript.instance && GameControllerScript.instance.IsStateInStack(EGameState.Ingame);

		// Enable and disable in-game objects
		centrePiece.SetActive(inGame);
		paddle.gameObject.SetActive(inGame);

		// Animate the intro ball.
		if (inMainMenu)
		{
			if (!introBallRoot.gameObject.activeSelf)
			{
				introBallRoot.gameObject.SetActive(true);
				introBallScript.SetState(BallScript.EState.Intro);

				// Move ball on-screen, with 1-unit arc
				introBallMovement.MoveTo(introBallOnscreenPos, true, MovementScript.EMode.Time, 0.5f);
				introBallMovement.AddArcToMove(Vector3.up * 1.0f, MovementScript.EArcMode.Pow, 2);
					
				// Turn to face game grid
				introBallMovement.RotateTo(Quaternion.AngleAxis(90, Vector3.up), true, MovementScript.EMode.Time, 0.1f);
					
				// Scale to large version
				introBallMovement.ScaleTo(introBallScale, true, MovementScript.EMode.Time);

				// Callback when finished
				introBallMovement.AddFinishedCallback(IntroBallOnScreenCallback);

				// Disable rotation
				introBallRoot.GetComponent<RotateScript>().enabled = false;

				// Clear trail renderer
				introBallScript.trailRenderer.Clear();
			}
		}
		else if (!introBallMovement.moving && introBallRoot.gameObject.activeSelf)
		{
			introBallMovement.MoveTo(introBallOffscreenPos, true, MovementScript.EMode.Time, 0.5f);
			introBallMovement.AddArcToMove(Vector3.up * 1.0f, MovementScript.EArcMode.Pow, 2);
			
			introBallMovement.RotateTo(Quaternion.AngleAxis(-90, Vector3.up), true, MovementScript.EMode.Time, 0.1f);
			introBallMovement.ScaleTo(Vector3.one * 0.1f, true, MovementScript.EMode.Time, 0.5f);

			introBallMovement.AddFinishedCallback(IntroBallOffScreenCallback);

			// Disable rotation
			introBallRoot.GetComponent<RotateScript>().enabled = false;
		}
	}

	/// <summary>
	/// After the fly-in, the ball is turned to its resting angle and the spin is turned back on.
	/// </summary>
	void IntroBallOnScreenCallback()
	{
		introBallMovement.localRotation = Quaternion.AngleAxis(-180, Vector3.up);
		introBallRoot.GetComponent<RotateScript>().enabled = true;
	}

	/// <summary>
	/// Deactivating the root lets the next menu visit trigger the fly-in again.
	/// </summary>
	void IntroBallOffScreenCallback()
	{
		introBallRoot.gameObject.SetActive(false);
	}
	#endregion


	#region Gravity sources
	/// <summary>
	/// The outer loop runs over the two source pools and the inner loop over balls, so every moving
	/// ball gets every magnet and fan force in each physics step.
	/// </summary>
	void ProcessGravitySources()
	{
		// Get paddle's grav source
		GravitySourceScript paddleGravSource = paddle.GetComponent<GravitySourceScript>();

		// Prefetch ball and grav source lists
		var balls = entityPools[(int)GridEntityScript.EType.Ball].GetAllActiveObjectsList();
		// Gravity sources are read from the magnet and fan pools only. Adding another gravity
		// pickup type needs its pool added here.
		var gravSrcPools = new ObjectPoolScript[2] {entityPools[(int)GridEntityScript.EType.MagnetTile], entityPools[(int)GridEntityScript.EType.FanTile]};
		foreach (var gravSrcPool in gravSrcPools)
		{
			var gravObjs = gravSrcPool.GetAllActiveObjectsList();
			foreach (var ball in balls)
			{
				var ballScript = ball.GetComponent<BallScript>();
				foreach (var gravObj in gravObjs)
				{
					var gravSrc = gravObj.GetComponent<GravitySourceScript>();

					// Apply every gravity source to each ball
					if (ballScript && ballScript.state == BallScript.EState.Moving && gravSrc)
					{
						gravSrc.ApplyForce(ballScript.rBody);
					}
				}

				// Apply paddle grav source to ball to reflect if ball would be affected, once per
				// ball (on the last pool's pass)
				if (gravSrcPool == gravSrcPools[gravSrcPools.Length - 1] && paddleGravSource && ballScript.state == BallScript.EState.Moving && ballScript.leftStartZone)
				{
					// A ball that ignores the paddle only records whether the paddle's pull would
					// reach it. Otherwise the force is applied, and its return value is stored in
					// the same flag.
					if (ballScript.ignorePaddle)
					{
						ballScript.wouldBeAffectedByPaddleGravity = paddleGravSource.CalculateInfluence(ballScript.rBody.position, out _) != 0;
					}
					else
					{
						ballScript.wouldBeAffectedByPaddleGravity = paddleGravSource.ApplyForce(ballScript.rBody);
					}
				}
			}
		}
	}
	#endregion


	#region Paddle
	// The amount is the number of balls left, but they don't animate at the 
	// same rate they leave, so it looks weird.
	// So we use the number of each ball state (sum=total-balls) 
	// to provide a better animation.
	void UpdatePaddleText()
	{
		// While balls remain to fire, the target is the number not yet spawned. After that it is
		// numBalls minus the regular balls still moving. For example, with 5 balls and 2 still in
		// flight the target is 3.
		if (state == EState.Play)
		{
			if (ballsLaunched < numBalls)
			{
				int ballsThatHaventSpawned = numBalls - ballsLaunched;
				paddleDestValue = ballsThatHaventSpawned;
			}
			else
			{
				int totalBalls;
				GetNumberOfBalls(BallScript.EState.Moving, out totalBalls);
				paddleDestValue = numBalls - totalBalls;
			}
		}
		else
		{
			paddleDestValue = paddleValue = numBalls;
		}

		valueChangeTimer -= Time.deltaTime;
		if (valueChangeTimer <= 0)
		{
			// The counter moves at most one unit per step, so going from 0 to 5 takes five steps
			// over about a sixth of a second at the default rate.
			paddleValue += Mathf.Clamp(paddleDestValue - paddleValue, -1, 1);
			valueChangeTimer = valueChangeDuration;
		}

		// Zero shows as blank rather than as 0.
		paddle.SetText(paddleValue > 0
			? paddleValue.ToString()
			: string.Empty);
	}
	#endregion

	#region Entity Management
	void UpdateTileColours()
	{
		foreach (var p in entityPools)
		{
			var objs = p.GetAllActiveObjectsList();
			foreach (var obj in objs)
			{
				TileScript t = obj.GetComponent<TileScript>();
				if (t)
				{
					t.UpdateColour();
				}
			}
		}
	}

	/// <summary>
	/// Scans every active tile and starts from 1, so an empty board returns 1.
	/// </summary>
	int GetHighestTileHealth()
	{
		int maxHealth = 1;
		foreach (var p in entityPools)
		{
			var objs = p.GetAllActiveObjectsList();
			foreach (var obj in objs)
			{
				TileScript t = obj.GetComponent<TileScript>();
				if (t && t.health > maxHealth)
				{
					maxHealth = t.health;
				}
			}
		}

		return maxHealth;
	}

	/// <summary>
	/// With ignoreMultipliers set, each tile's health is divided by its healthMultiplier and
	/// rounded, so health 30 with multiplier 3 counts as 10. Both arrays are filled in pool order
	/// and must be at least entityPools.Length long, which Awake ensures for the fields.
	/// </summary>
	void GetHighestTileHealths(int[] minHealthPerType, int[] maxHealthPerType, out int minHealth, out int maxHealth, bool ignoreMultipliers = true)
	{
		int tileType = 0;
		minHealth = int.MaxValue;
		maxHealth = 1;
		foreach (var p in entityPools)
		{
			// A pool with no tiles reports 1 for both; with no tiles at all minHealth is 1 too.
			int min = int.MaxValue;
			int max = 1;
			var objs = p.GetAllActiveObjectsList();
			foreach (var obj in objs)
			{
				TileScript t = obj.GetComponent<TileScript>();
				if (t)
				{
					int h = t.health;
					if (ignoreMultipliers)
					{
						h = Mathf.RoundToInt(h / t.healthMultiplier);
					}

					max = Mathf.Max(max, h);
					min = Mathf.Min(min, h);
					maxHealth = Mathf.Max(maxHealth, h);
					minHealth = Mathf.Min(minHealth, h);
				}
			}
			minHealthPerType[tileType] = Mathf.Min(min, max);
			maxHealthPerType[tileType++] = max;
		}
		minHealth = Mathf.Min(minHealth, maxHealth);
	}

	// Returns cellsOccupied[width, height]
	bool[,] GetOccupiedCells()
	{
		bool[,] cellsOccupied = new bool[grid.numCells.x, grid.numCells.y];
		foreach (var p in entityPools)
		{
			var objs = p.GetAllActiveObjectsList();
			foreach (var obj in objs)
			{
				GridEntityScript e = obj.GetComponent<GridEntityScript>();
				cellsOccupied[e.gridCell.x, e.gridCell.y] = true;
			}
		}
		return cellsOccupied;
	}

	void GenerateTokensInFreeCells(int tokens)
	{
		// get occupied cells
		var occupied = GetOccupiedCells();
		// Ignore area around paddle
		List<IntVector2> spaces = new List<IntVector2>(grid.numCells.x * grid.numCells.y);
		for (int w = 0; w < grid.numCells.x; w++)
		{
			for (int h = 0; h < grid.numCells.y; h++)
			{
				if (!occupied[w, h])
				{
					// if not too close to paddle
					if (Mathf.Abs(paddlePosition.y - h) > 2 || Mathf.Abs(paddlePosition.x - w) > 2)
					spaces.Add(new IntVector2(w, h));
				}
			}
		}

		// After shuffling, the first tokensToPlace cells get tokens. CreateEntity may still skip a
		// cell that cellsOccupied marks as taken, and the sound plays even if no tokens were
		// placed.
		MathsExtentionScript.Shuffle(spaces, oneWay:false);
		int tokensToPlace = Mathf.Min(tokens, spaces.Count);
		for (int i=0; i<tokensToPlace; ++i)
		{
			CreateEntity(spaces[i], 1, GridEntityScript.EType.Token);
		}

		// Play sound
		SFXControllerScript.instance.PlaySound(break100Sound, 1, false, false);
	}

	// Gets number of balls in pool that are in given state. Returns the number of balls in the pool
	int GetNumberOfBalls(BallScript.EState state, out int numBalls)
	{
		int balls = 0;
		numBalls = 0;
		var objs = entityPools[(int)GridEntityScript.EType.Ball].GetAllActiveObjectsList();
		foreach (var obj in objs)
		{
			BallScript b = obj.GetComponent<BallScript>();
			if (b.state == state)
			{
				balls++;
				if (b.isRegularBall) numBalls++;
			}
		}

		return balls;
	}

	/// <summary>
	/// The scan does not stop at the first hit, so with triggerTileAttack set every tile within
	/// range attacks the player.
	/// </summary>
	bool CheckForGameOver(bool triggerTileAttack = false)
	{
		bool gameOver = false;
		foreach (var p in entityPools)
		{
			var objs = p.GetAllActiveObjectsList();
			foreach (var obj in objs)
			{
				GridEntityScript gridEntity = obj.GetComponent<GridEntityScript>();
				if (gridEntity.type !=GridEntityScript.EType.Ball)
				{
					if (Mathf.Abs(paddlePosition.y - gridEntity.gridCell.y) <= gameOverDistance)
					{
						if (Mathf.Abs(paddlePosition.x - gridEntity.gridCell.x) <= gameOverDistance)
						{
							TileScript tileScript = obj.GetComponent<TileScript>();
							if (triggerTileAttack && tileScript)
							{
								tileScript.AttackPlayer();
							}
							gameOver = true;
						}
					}
				}
			}
		}
		return gameOver;
	}
	// returns false if no more tiles need clearing
	bool ClearBoardEntity()
	{
		foreach (var p in entityPools)
		{
			var objs = p.GetAllActiveObjectsList();
			for (int i = 0; i < objs.Count; ++i)
			{
				var obj = objs[i];
				GridEntityScript e = obj.GetComponent<GridEntityScript>();
				TileScript tileScript = obj.GetComponent<TileScript>();
				if (tileScript)
				{
					if (tileScript.GetState() != TileScript.EState.Dying)
					{
						tileScript.Eliminate();
						return true;
					}
				}
				else
				{
					e.Release();
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Releases every active entity at once, walking each list from the end so the loop stays valid
	/// if Release removes objects from the list. The result is always false.
	/// </summary>
	bool ClearAllBoardEntities()
	{
		foreach (var p in entityPools)
		{
			var objs = p.GetAllActiveObjectsList();
			for (int i = objs.Count-1; i >= 0; --i)
			{
				var obj = objs[i];
				GridEntityScript e = obj.GetComponent<GridEntityScript>();
				// remove tile
				e.Release();
			}
		}

		return false;
	}

	/// <summary>
	/// Only balls, tokens and specials are removed. A ball pickup in the zone counts as collected
	/// before it is released, and with distance 1 the zone is the 3 by 3 block around the paddle.
	/// </summary>
	void CullPickups()
	{
		// Get all entities
		foreach (var p in entityPools)
		{
			var objs = p.GetAllActiveObjectsList();
			for (int i = objs.Count-1; i >= 0; --i)
			{
				var obj = objs[i];
				GridEntityScript e = obj.GetComponent<GridEntityScript>();
				if (e.type == GridEntityScript.EType.Ball ||
				    e.type == GridEntityScript.EType.Token ||
				    e.type == GridEntityScript.EType.Special)
				{
					// if close to paddle
					if (Mathf.Abs(paddlePosition.y - e.gridCell.y) <= cullPickupsAndSpecialsDistance)
					{
						if (Mathf.Abs(paddlePosition.x - e.gridCell.x) <= cullPickupsAndSpecialsDistance)
						{
							if (e.type == GridEntityScript.EType.Ball)
							{
								CollectedBall();
							}
							e.Release();
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Destroys every special flagged as hit in the last round. It walks from the end so the loop
	/// stays valid if destroying one removes it from the list.
	/// </summary>
	void CullSpecials()
	{
		// Specials are read from the Special pool only; the pool order must match the entity type
		// order used by the NamedArray inspector fields.
		var objs = entityPools[(int)GridEntityScript.EType.Special].GetAllActiveObjectsList();
		for (int i = objs.Count -1; i >=0; i--)
		{
			var obj = objs[i];
			SpecialScript s = obj.GetComponent<SpecialScript>();
			if (s.hitLastRound)
			{
				s.Destroy();
			}
		}
	}
	#endregion


	#region Laser
	/// <summary>
	/// Axis 0 or 2 hits the whole column at pos.x, and axis 1 or 3 hits the whole row at pos.y.
	/// Because &amp;&amp; binds tighter than ||, each pair is tested as a group, and any other axis
	/// value hits nothing.
	/// </summary>
	public void ApplyLaserDamage(IntVector2 pos, int axis)
	{
		foreach (var p in entityPools)
		{
			var objs = p.GetAllActiveObjectsList();
			foreach (var obj in objs)
			{
				GridEntityScript e = obj.GetComponent<GridEntityScript>();
				if ((axis == 0 || axis == 2) && e.gridCell.x == pos.x || (axis == 1 || axis == 3) && e.gridCell.y == pos.y)
				{
					TileScript t = obj.GetComponent<TileScript>();
					if (t)
					{
						t.Impact();
					}
				}
			}
		}
	}
	#endregion

	#region Touch input
	/// <summary>
	/// Aiming follows an active vector swipe only. The swipe is reversed, so dragging back aims
	/// forward. Releasing mouse button 0 while such a swipe is present fires the round; without a
	/// swipe the arrow falls back to a length of 1 along the last direction.
	/// </summary>
	void HandleControls()
	{
		if (GameControllerScript.instance == null || GameControllerScript.instance.IsPaused())
		{
			return;
		}

		// drag touch line
		if (swipe.lastSwipeVector.magnitude > 0 && swipe.lastSwipeDirection == SwipeDetectionScript.ESwipe.Vector)
		{
			Vector3 dir = GetWorldPlaneDirFromViewport(-swipe.lastSwipeVector);
			launchArrow.SetArrow(dir, arrowMinLength + swipe.lastSwipeVector.magnitude * arrowLengthMultiplier);
			launchDir = launchArrow.GetArrowDirection();
			launchPosition = GetPaddleLaunchPosition();
			launchArrow.SetPosition(launchBall.transform.localPosition);
			paddle.SetOrientation(launchDir);
			UpdateLaunchBallPosition(launchBall);

			// release touch, fire ball(s)
			if (!Input.GetMouseButton(0))
			{
				SetState(EState.Play);
			}
		}
		else
		{
			launchArrow.SetArrow(launchDir, 1.0f);
			paddle.SetOrientation(launchDir);
		}
	}
	#endregion

	#region Utility Functions
	/// <summary>
	/// The viewport vector is treated as an offset from the viewport origin. Both points are
	/// projected onto the game plane, and their difference is flattened to y = 0 and normalised, so
	/// only the direction is kept.
	/// </summary>
	Vector3 GetWorldPlaneDirFromViewport(Vector2 viewport)
	{
		Vector3 pos = GetWorldPosFromViewportOnPlane(viewport);
		Vector3 zero = GetWorldPosFromViewportOnPlane(Vector2.zero);
		Vector3 diff = pos - zero;
		diff.y = 0;
		return diff.normalized;
	}

	/// <summary>
	/// The plane passes through this object's position with its up vector as the normal, so
	/// viewport points land on the board surface.
	/// </summary>
	Vector3 GetWorldPosFromViewportOnPlane(Vector2 viewport)
	{
		// get a ray from the current camera using viewport coordinates
		Ray ray = Camera.main.ViewportPointToRay(viewport);

		// create a plane co-planar to our game surface
		Plane wallPlane = new Plane(transform.up, transform.position);

		// get the new 3d location of our touch ball using the ray and plane
		Vector3 pos = Vector3Ext.GetPointOnPlaneFromRay(wallPlane, ray);

		return pos;
	}

	public void BallHitBottomWall(BallScript ball)
	{
		if (ball.state != BallScript.EState.Pickup)
		{
			if (firstImpactWithBottom)
			{
				firstImpactWithBottom = false;
			}
		}
	}

	/// <summary>
	/// Post-increment means only the first call after each LateUpdate reset returns true, which
	/// limits impacts to one per frame.
	/// </summary>
	public bool CanPlayImpact()
	{
		return impactCounter++ == 0;
	}
	#endregion

	#region Create Entities
	/// <summary>
	/// Returns null when the ball pool has no free object. The ball is parented to the grid so
	/// local positions match grid space.
	/// </summary>
	BallScript CreateBall()
	{
		ObjectPoolScript pool = entityPools[(int)GridEntityScript.EType.Ball];
		var obj = pool.GetFreeObject(false);
		if (!obj)
		{
			return null;
		}

		var ballObj = obj.GetComponent<BallScript>();
		ballObj.Reset(this, pool);
		ballObj.transform.SetParent(grid.transform);

		return ballObj;
	}

	BallScript CreateAndPositionBall()
	{
		// Try to get a ball
		BallScript newBall = CreateBall();
		
		// If none are available, abort
		if (!newBall)
		{
			return null;
		}

		// Selected the new ball in the Pool
		UpdateLaunchBallPosition(newBall);

		return newBall;
	}

	void UpdateLaunchBallPosition(BallScript ball)
	{
		ball.SetLocalPosition(launchPosition);
		ball.transform.localRotation = Quaternion.LookRotation(launchDir);
	}

	/// <summary>
	/// The paddle is reset to the grid's local origin.
	/// </summary>
	Vector3 GetTouchLineStartPosition()
	{
		return new Vector3(0,0,0);
	}

	void CreateNewEntities()
	{
		// Every easy and hard table is blended by the same difficulty value. Min and max become
		// floats here and are rounded wherever they are compared.
		float[] entityTypePerRowMin = MathfExt.ArrayLerp(easyEntityTypePerRowMin, hardEntityTypePerRowMin, GameSceneScript.instance.Difficulty());
		float[] entityTypePerRowMax = MathfExt.ArrayLerp(easyEntityTypePerRowMax, hardEntityTypePerRowMax, GameSceneScript.instance.Difficulty());
		float[] typeWeights = MathfExt.ArrayLerp(easyEntityTypeWeight, hardEntityTypeWeight, GameSceneScript.instance.Difficulty());
		float[] numEntityWeights = MathfExt.ArrayLerp(easyNumberOfEntitiesPerRowWeights, hardNumberOfEntitiesPerRowWeights, GameSceneScript.instance.Difficulty());
		float[] spawnDirectionWeights = MathfExt.ArrayLerp(easySpawnDirectionWeights, hardSpawnDirectionWeights, GameSceneScript.instance.Difficulty());


		ESpawnDirection dir = (ESpawnDirection)RandomExt.WeightedRange(spawnDirectionWeights);



		// [Pre-process]--------------------Create arrays------------------
		int[] entityCounter = new int[easyEntityTypeWeight.Length];
		System.Array.Clear(entityCounter, 0, entityCounter.Length);

		// Generate random number of blocks
		int numToSpawn = RandomExt.WeightedRange(numEntityWeights);

		// Get list of all free spaces in top or bottom row (or both)
		List<IntVector2> validSpaces = new List<IntVector2>(grid.numCells.x * 2);

		for (int i = 0; i < grid.numCells.x; i++)
		{
			if (dir == ESpawnDirection.Bottom || dir == ESpawnDirection.Both)
			{
				if (!cellsOccupied[i, 0])
				{
					validSpaces.Add(new IntVector2(i, 0));
				}
			}
			if (dir == ESpawnDirection.Top || dir == ESpawnDirection.Both)
			{
				if (!cellsOccupied[i, grid.numCells.y - 1])
				{
					validSpaces.Add(new IntVector2(i, grid.numCells.y - 1));
				}
			}
		}

		MathsExtentionScript.Shuffle(validSpaces, oneWay:false);

		// Cancel out unavailable tiles
		for (int i = 0; i < typeWeights.Length; i++)
		{
			// Types not yet unlocked by newTileHealth, or whose rounded per-row maximum is 0, get
			// zero weight for the whole row.
			if (this.entityTypeAvailableFrom[i] > newTileHealth || Mathf.RoundToInt(entityTypePerRowMax[i]) == 0)
			{
				typeWeights[i] = 0;
			}
		}

		// Don't try to generate more blocks than there is space
		numToSpawn = Mathf.Min(numToSpawn, validSpaces.Count);

		// Create new blocks
		for (int i = 0; i < numToSpawn; i++)
		{
			// Get next block to create
			int randBlock = RandomExt.WeightedRange(typeWeights, true, true);
			if (randBlock == -1)
			{
				break;
			}
			// if block has already been selected too many times, pick another block up to that many
			for (int nBlock = 0; nBlock < entityTypePerRowMin.Length; nBlock++)
			{
				if (this.entityTypeAvailableFrom[nBlock] <= newTileHealth &&
				    Mathf.RoundToInt(entityTypePerRowMin[nBlock]) > 0)
				{
					randBlock = nBlock;
					entityTypePerRowMin[nBlock]--;
					break;
				}
			}

			// Count block, stop picking it once its maximum is reached
			if (++entityCounter[randBlock] >= Mathf.RoundToInt(entityTypePerRowMax[randBlock]))
			{
				typeWeights[randBlock] = 0;
			}

			// Special case location. If the Master Bomb has been randomly selected the spawn position must be in a valid empty area.
			if (randBlock == (int) GridEntityScript.EType.SeedBombTile)
			{
				IntVector2 position;
				if (GetPositionForSeedBomb(out position))
				{
					validSpaces[i] = position;
				}
				else // If no valid area available, move on.
				{
					continue;
				}
			}

			// Special case location. If generating a Special type piece, there's (potentially) no explosion.
			SpecialScript.EType specialType = SpecialScript.EType.Death;
			// A random special subtype is drawn only for Special entities. Every other entity
			// keeps Death as its special type.
			if (randBlock == (int)GridEntityScript.EType.Special)
			{
				// This picks any special type below Noof. Death stays the default for every other
				// entity.
				specialType = (SpecialScript.EType)RandomExt.Range(0, (int)SpecialScript.EType.Noof);
			}

			// Create tile on a random free cell.
			CreateEntity(validSpaces[i], newTileHealth, (GridEntityScript.EType) randBlock, specialType);
		}


		// Generate tokens on 100's
		if (newTileHealth % 100 == 0)
		{
			GenerateTokensInFreeCells(tokensFor100);
			GameSceneScript.instance.SetContinueOption(true);
		}
	}

	/// <summary>
	/// Free cells are kept only if they lie more than 1 from the paddle on both axes and are not in
	/// the first or last row. With the paddle at (4,5), columns 3 to 5 and rows 4 to 6 are excluded
	/// entirely. With no such cell it returns false and (0,0).
	/// </summary>
	bool GetPositionForSeedBomb(out IntVector2 position)
	{
		var occupied = GetOccupiedCells();
		// Ignore area around paddle
		List<IntVector2> spaces = new List<IntVector2>(grid.numCells.x * grid.numCells.y);
		for (int w = 0; w < grid.numCells.x; w++)
		{
			for (int h = 0; h < grid.numCells.y; h++)
			{
				if (!occupied[w, h])
				{
					// if not too close to paddle
					if (Mathf.Abs(w - paddlePosition.x) > 1)
					{
						if (Mathf.Abs(h - paddlePosition.y) > 1 && h != 0 && h != grid.numCells.y - 1)
						{
							spaces.Add(new IntVector2(w, h));
						}
					}
				}
			}
		}

		if (spaces.Count == 0)
		{
			// Case where there is no valid space
			position = new IntVector2(0, 0);
			return false;
		}

		// Pick a random valid cell from the list
		position = spaces[RandomExt.Range(0, spaces.Count, true)];
		return true;
	}

	/// <summary>
	/// Nothing is created if cellsOccupied marks the cell or the pool has no free object. Entities
	/// below the paddle row face forward and the rest face back. Loaded items snap into place,
	/// while new ones jump onto the grid.
	/// </summary>
	void CreateEntity(IntVector2 position, int health, GridEntityScript.EType type, SpecialScript.EType specialType = SpecialScript.EType.Death, bool snapToPosition = false, int forceRandomAxis = -1, bool wasLoaded = false)
	{
		// if cell is occupied, abort
		if (cellsOccupied[position.x, position.y])
		{
			return;
		}

		// Cell selected
		if (type == GridEntityScript.EType.Ball)
		{
			BallScript ball = CreateBall();
			if (!ball)
			{
				return;
			}

			ball.MakePickup();
			ball.entity.SetGridCell(position, position.y < paddlePosition.y ? Vector3.forward : Vector3.back);
		}
		else
		{
			ObjectPoolScript pool = entityPools[(int)type];
			var obj = pool.GetFreeObject(false);
			if (!obj)
			{
				return;
			}

			// Special case tile data
			TileScript tile = obj.GetComponent<TileScript>();
			SpecialScript special = obj.GetComponent<SpecialScript>();
			GridEntityScript gridEntity = obj.GetComponent<GridEntityScript>();
			if (tile)
			{
				tile.Reset(this, pool, health, forceRandomAxis, wasLoaded);
			}
			else if (special)
			{
				special.Reset(this, pool, specialType, forceRandomAxis);
			}
			else
			{
				gridEntity.Reset(this, pool);
			}

			// Normal case, bring this object to the game grid
			if (snapToPosition)
			{
				gridEntity.SetGridCell(position, position.y < paddlePosition.y ? Vector3.forward : Vector3.back);
			}
			else
			{
				gridEntity.JumpOntoGrid(position, position.y < paddlePosition.y ? Vector3.forward : Vector3.back);
			}
		}
	}

	/// <summary>
	/// Only balls in flight or in the Intro state are released. Ball pickups stay on the board.
	/// </summary>
	private void ClearActiveBalls()
	{
		var objs = entityPools[(int)GridEntityScript.EType.Ball].GetAllActiveObjectsList();
		for (int i = objs.Count - 1; i >= 0; --i)
		{
			var obj = objs[i];
			GridEntityScript e = obj.GetComponent<GridEntityScript>();

			if (e.type == GridEntityScript.EType.Ball && (obj.GetComponent<BallScript>().state == BallScript.EState.Moving || obj.GetComponent<BallScript>().state == BallScript.EState.Intro))
			{
				e.Release();
			}
		}
	}
	#endregion
	public void CollectedToken()
	{

		GameSceneScript.instance.GenerateToken(Vector3.zero, "BONUS");
	}

	/// <summary>
	/// Raising ballsLaunched with numBalls keeps the count still to fire unchanged, so the new ball
	/// joins from the next round.
	/// </summary>
	public void CollectedBall()
	{
		numBalls++;
		ballsLaunched++;
	}
	#region Library
	/// <summary>
	/// Clears everything within rowsToClearOnContinue of the paddle on both axes, balls and pickups
	/// included, then returns straight to aiming without a drop. Entering Launch takes a new
	/// snapshot.
	/// </summary>
	public void ContinueGame()
	{
		// clear near paddle.
		foreach (var p in entityPools)
		{
			var objs = p.GetAllActiveObjectsList();
			for (int i = objs.Count - 1; i >= 0; --i)
			{
				var obj = objs[i];
				GridEntityScript e = obj.GetComponent<GridEntityScript>();
				// if close to paddle
				if (Mathf.Abs(paddlePosition.y - e.gridCell.y) <= rowsToClearOnContinue)
				{
					if (Mathf.Abs(paddlePosition.x - e.gridCell.x) <= rowsToClearOnContinue)
					{
						// remove tile
						e.Release();
					}
				}
			}
		}
		
		SetState(EState.Launch);
	}

	public bool IsInPlay()
	{
		return state == EState.Play;
	}

	/// <summary>
	/// GetAllObjects covers inactive pooled balls too, so balls spawned later already use the
	/// style.
	/// </summary>
	public void SetShopItem(GameSceneScript.EShopItem shopItem)
	{
		var items = entityPools[(int)GridEntityScript.EType.Ball].GetAllObjects();
		BallScript.EBall ball = GameSceneScript.instance.GetBallFromShopItem(shopItem);
		foreach(GameObject obj in items)
		{
			obj.GetComponent<BallScript>().SetBall(ball);
		}
		// Set intro ball style to match equipped shop item
		introBallScript.SetBall(ball);
	}

	/// <summary>
	/// A snapshot with positive ball and health counts restores the board, and items are checked
	/// for valid type and in-grid positions before being recreated in place. Otherwise a fresh game
	/// starts from the start values, with every per-type health bound set to the start health.
	/// Setting valueChangeTimer to 0 lets the counter refresh at once.
	/// </summary>
	public void Reset()
	{
		if (lastGameSnapshot != null && lastGameSnapshot.numBalls > 0 && lastGameSnapshot.newTileHealth > 0) // Check if we have valid data.
		{
			ClearAllBoardEntities();

			numBalls = lastGameSnapshot.numBalls;
			newTileHealth = lastGameSnapshot.newTileHealth;
			GameSceneScript.instance.SetContinueOption(lastGameSnapshot.offerContinue);

			foreach (var item in lastGameSnapshot.items)
			{
				// Sanity check, Only allow data that fits on grid and is a valid type.
				if ((int) item.type >= 0 && (int) item.type < (int) GridEntityScript.EType.Noof &&
				    item.position.x < grid.numCells.x && item.position.y < grid.numCells.y)
				{
					CreateEntity(item.position, item.health, item.type, item.specialType, true, item.axis, true);
				}
				else
				{
					if(Debug.isDebugBuild) Debug.Log("Invalid board item!");
				}
			}

			GetHighestTileHealths(minHealthPerType, maxHealthPerType, out minHealth, out maxHealth);
		}
		else
		{
			numBalls = startNumBalls;
			newTileHealth = startTileHealth;
			for (int i = 0; i < this.maxHealthPerType.Length; ++i)
			{
				this.maxHealthPerType[i] = this.newTileHealth;
			}
			for (int i = 0; i < this.minHealthPerType.Length; ++i)
			{
				this.minHealthPerType[i] = this.newTileHealth;
			}
		}
		valueChangeTimer = 0;
		UpdatePaddleText();

		
		// With a snapshot, BoardLoaded goes straight to aiming once the scene allows. Without one,
		// ClearBoard empties the board one entity per frame before IntroIdle spawns the first row.
		if (lastGameSnapshot != null)
		{
			SetState(EState.BoardLoaded);
		}
		else
		{
			SetState(EState.ClearBoard);
		}
	}

	public int GetMinHealth()
	{
		return minHealth;
	}

	public int GetMaxHealth()
	{
		return maxHealth;
	}

	public EState GetState()
	{
		return state;
	}

	/// <summary>
	/// Repeated calls are ignored once Death or ClearBoard is reached, so Death's entry work runs
	/// only once.
	/// </summary>
	public void EndGame()
	{
		switch (state)
		{
			case EState.Death:
			case EState.ClearBoard:
				break;

			default:
			{
				SetState(EState.Death);
				break;
			}
		}
	}

	/// <summary>
	/// In debug builds, draws a one-unit upward line on each cell that cellsOccupied marks.
	/// </summary>
	void DebugDrawOccupied()
	{
		for (int w = 0; w < grid.numCells.x; w++)
		{
			for (int h = 0; h < grid.numCells.y; h++)
			{
				IntVector2 cell = new IntVector2(w, h);
				if (cellsOccupied[cell.x, cell.y])
				{
					Debug.DrawLine(grid.GetCellPosition(cell), grid.GetCellPosition(cell) + Vector3.up);
				}
			}
		}
	}

	#endregion

	#region Serialization
	/// <summary>
	/// A snapshot with a version other than GameSave.gameSaveVersion is discarded, so Reset starts
	/// a new game.
	/// </summary>
	public void LoadGameData()
	{
		lastGameSnapshot = SerializeDataScript.DeserializeData(gameSaveFilename) as GameSave;

		// Invalidate data if its corrupt.
		if (lastGameSnapshot != null && lastGameSnapshot.version != GameSave.gameSaveVersion)
		{
			lastGameSnapshot = null; // This forces new game to spawn.

			if (Debug.isDebugBuild) Debug.Log("GameSave version is not valid!");
		}
	}
	public void SaveGameData()
	{
		// No tile creation or only one tile creation = new game...
		if (lastGameSnapshot != null && lastGameSnapshot.newTileHealth != startTileHealth)
		{
			// Save latest game state.
			SerializeDataScript.SerializeData(gameSaveFilename, lastGameSnapshot);
		}
		else
		{
			SerializeDataScript.DeleteSerializedData(gameSaveFilename);
		}
	}

	/// <summary>
	/// Tiles that are not in the Normal state and balls that are not pickups are skipped. Tiles
	/// store health and axis, specials store subtype and axis, and other entities store health 0
	/// with the default Death subtype.
	/// </summary>
	GameSave CreateGameSave()
	{
		GameSave gameSave = new GameSave();

		if (gameSave != null)
		{
			gameSave.version = GameSave.gameSaveVersion;
			// Populate GameSave data
			gameSave.newTileHealth = newTileHealth; // Not started new screen yet, store tile health.
			gameSave.numBalls = numBalls;
			gameSave.offerContinue = GameSceneScript.instance.offerContinue;
			gameSave.items = new List<BoardItem>();
			foreach (var p in entityPools)
			{
				var objs = p.GetAllActiveObjectsList();
				for (int i=0; i<objs.Count; ++i)
				{
					var obj = objs[i];
					GridEntityScript e = obj.GetComponent<GridEntityScript>();
					TileScript tile = obj.GetComponent<TileScript>();
					SpecialScript special = obj.GetComponent<SpecialScript>();
					BallScript ball = obj.GetComponent<BallScript>();

					// Ignore attack/hit/dead tiles for snapshot purposes
					if (tile && tile.GetState() != TileScript.EState.Normal)
						continue;

					// Ignore balls that are not in 'pickup' state.
					if (ball && ball.state != BallScript.EState.Pickup)
						continue;

					BoardItem item = new BoardItem();
					gameSave.items.Add(item);

					// store each cell and health on new game tile destinations
					item.type = e.type;
					item.position = e.gridCell;
					item.specialType = SpecialScript.EType.Death;

					if (tile)
					{
						item.health = tile.health;
						item.axis = tile.axis;
					}
					else if (special)
					{
						item.health = 0;
						item.specialType = special.type;
						item.axis = special.axis;
					}
					else // If its neither a tile or special (damage and token).
					{
						item.health = 0;
					}
				}
			}
		}

		return gameSave;
	}

	#endregion
}
