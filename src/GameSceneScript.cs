/*
 * Runs one game scene as a state machine: Start loads saved board data and enters Setup, Update
 * calls UpdateState every frame, and SetState runs ExitState for the outgoing state, applies the
 * entry actions of the new one, then records it. Board work is handed to gridController (reset,
 * continue, end, shop item, save and load), while shared singletons handle the tutorial, continue
 * offers, time scale, tokens and sound. BoardItem and GameSave are serializable records of a saved
 * board. During play the score is read back from the grid each frame, and Difficulty maps it to
 * the range 0 to 1.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections.Generic;

// An entity in the board
[System.Serializable]
public class BoardItem
{
	public IntVector2 position;
	public int health;
	public GridEntityScript.EType type;
	public SpecialScript.EType specialType;
	public int axis;
}

// Board save data
[System.Serializable]
public class GameSave
{
	/// <summary>
	/// A const is static, so it is not serialized with a save; version is the per-save field.
	/// </summary>
	public const int gameSaveVersion = 1;
	public int version;
	public int newTileHealth;
	public int numBalls;
	public bool offerContinue;
	public List<BoardItem> items;
}

public class GameSceneScript : GameSceneBaseScript
{
	[Header ("Gameplay")]
	public GridControllerScript gridController;

	[Header ("Audio")]
	public AudioClip gameOverSound;

	/// <summary>
	/// The values 0 to 23 line up with the ids "shopitem1" to "shopitem24" in ShopItemActive and
	/// with the cases in GetBallFromShopItem, so adding an item means changing all three.
	/// </summary>
	public enum EShopItem
	{
		Item1 = 0,
		Item2 = 1,
		Item3 = 2,
		Item4 = 3,
		Item5 = 4,
		Item6 = 5,
		Item7 = 6,
		Item8 = 7,
		Item9 = 8,
		Item10 = 9,
		Item11 = 10,
		Item12 = 11,
		Item13 = 12,
		Item14 = 13,
		Item15 = 14,
		Item16 = 15,
		Item17 = 16,
		Item18 = 17,
		Item19 = 18,
		Item20 = 19,
		Item21 = 20,
		Item22 = 21,
		Item23 = 22,
		Item24 = 23,
		
	};

	/// <summary>
	/// score is rewritten every Normal frame, time only advances in Normal, and countdown is the
	/// delay spent in Start before play begins.
	/// </summary>
	private int	score;
	private float	time;
	private bool	gameOver;
	private float	countdown;

	private Material 	myAlone01Material;
	private Material 	myAlone02Material;
	private Material 	myAlone03Material;
	private Material 	mySurroundMaterial;
	private Material 	myGridMaterial;
	private Material 	myWallMaterial;

	/// <summary>
	/// Captured in Awake; Start and Normal zoom the camera back to this size, while the intro
	/// states and End zoom out to introCameraOrth.
	/// </summary>
	private float	initialCameraOrth;
	public float	introCameraOrth = 14.31f;

	public Sprite tutorialSprite;
	public CameraScript gameCamera;

	[Header ("Common")]
	public int scoreForHard = 100;

	/// <summary>
	/// Cleared the first time the tutorial is shown, so it appears at most once while this
	/// component lives.
	/// </summary>
	private bool firstPlay = true;

	// Singleton
	public static GameSceneScript instance
	{
		get;
		private set;
	}

	public bool offerContinue
	{
		get;
		private set;
	}

	public EShopItem currentItem
	{
		get;
		private set;
	}
	
	/// <summary>
	/// A second copy destroys its GameObject and returns before touching instance, so the first one
	/// stays. The camera size is read here, before Start enters Setup and sets the camera script to
	/// the intro size.
	/// </summary>
	void Awake()															{ if(instance != null) { Destroy(gameObject); return; } instance = this; initialCameraOrth = gameCamera.GetComponent<Camera>().orthographicSize; }
	void Start()															{ LoadGameData(); SetState(EState.Setup); }
	void OnApplicationQuit()												{ if(Application.isEditor) SaveGameData(); }
	/// <summary>
	/// Saving happens when the app is paused, and on quit only inside the editor.
	/// </summary>
	void OnApplicationPause(bool isInPause)									{ if(isInPause) SaveGameData(); }
	
	void LoadGameData()
	{
		if(gridController != null) gridController.LoadGameData();
	}
	
	void SaveGameData()
	{
		if(gridController != null) gridController.SaveGameData();
	}
	
	/// <summary>
	/// Returns Vector3.zero when the ray does not hit the plane, which is the same value as a real
	/// hit at the origin.
	/// </summary>
	Vector3 GetPointOnPlaneFromRay(Plane plane, Ray ray)
	{
		Vector3 point = Vector3.zero;
		float distance;
		
		if(plane.Raycast(ray, out distance)) point = ray.GetPoint(distance);
		
		return point;
	}
	
	void Update()														{ UpdateState(); }

	public override void SetState(GameSceneBaseScript.EState newState)										
	{
		// ExitState reads the old state, so it must run before state is overwritten at the end of
		// this method.
		ExitState(newState);

		switch(newState)
		{
			case EState.Setup:	
				// When ConfigCommonScript.instance is null, ConfigScene is loaded asynchronously,
				// and setup carries on in the same call.
				if(ConfigCommonScript.instance == null)
					SceneManager.LoadSceneAsync("ConfigScene");
				gameCamera.size = introCameraOrth;
				Reset();
				break;
			
			case EState.IntroOnStart:
			case EState.Intro:
				gameCamera.desiredSize = introCameraOrth;
				Reset(); 
				break;

			case EState.Start:
				// A new game zeroes the score; a continue keeps it and asks the grid to resume.
				// Both wait the same 0.5 s countdown before Normal.
				if(GameControllerScript.instance.IsContinue() == false)
				{
					score = 0;
					countdown = 0.5f;

					// Display Tutorial Text
					if(firstPlay && tutorialSprite != null)
					{
						firstPlay = false;
						GameControllerScript.instance.DisplayTutorial(tutorialSprite);
					}
				}
				else
				{
					countdown = 0.5f;
					gameOver = false;
					gridController.ContinueGame();
				}
				gameCamera.desiredSize = initialCameraOrth;

				break;
			
			case EState.Normal:
			{
				gameCamera.desiredSize = initialCameraOrth;
				break;
			}
			
			case EState.End:
			{
				gridController.EndGame();
				
				// The current offer is passed on and then cleared, so ending again in the same run
				// offers no continue until Reset sets it back to true.
				GameControllerScript.instance.AllowContinue(offerContinue);
				offerContinue = false;
				
				// The slowed time stays in effect until ExitState restores 1.0 when leaving End.
				GameControllerScript.instance.SetTimeScale(0.1f);
				
				SFXControllerScript.instance.PlaySound(gameOverSound, 1.0f, false);
				
				gameCamera.desiredSize = introCameraOrth;
				
				break;
			}
		}
		
		state = newState;
	}
	
	void UpdateState()	
	{
		switch(state)
		{
			case EState.Setup:	break;

			case EState.IntroOnStart: break;

			case EState.Intro: break;

			case EState.Start: 
			{
				// The countdown is frozen while the tutorial is on screen; 0.5 s is about 30
				// frames at 60 fps.
				if(GameControllerScript.instance.IsTutorialDisplayed() == false)
				{
					countdown -= Time.deltaTime;
					if(countdown <= 0.0f)
						SetState(EState.Normal);
				}
				break;
			}
			case EState.Normal:	
			{
				time += Time.deltaTime;
				HandleInput();
				
				// For example, a newTileHealth of 12 gives a score of 11.
				score = gridController.newTileHealth - 1;
				
				// check end condition
				if(gameOver)
					SetState(EState.End);
				break;
			}
			
			case EState.End:	
			{
				break;
			}
		}

		UpdateCamera();
	}

	void ExitState(GameSceneBaseScript.EState nextState)
	{
		switch(state)
		{
			case EState.IntroOnStart:
			case EState.Normal:
			{
				break;
			}
			
			case EState.End:
			{
				GameControllerScript.instance.SetTimeScale(1.0f);
				break;
			}
		}
	}

	/// <summary>
	/// The position is not used; each call awards exactly one token with the given text.
	/// </summary>
	public void GenerateToken(Vector3 position, string text)
	{
		GameControllerScript.instance.AwardTokens(1, text);
	}

	void HandleInput()
	{
	}

	void UpdateCamera()
	{
	}

	void Reset()														{ offerContinue = true; time = 0.0f; gameOver = false; gridController.Reset(); }
	public void SetGameOver()											{ gameOver = true; }
	public float GetGameTime()											{ return time; }
	public void SetContinueOption(bool state=true)						{ offerContinue = state; }

	public override void ShopItemActive(string itemID)
	{
		// A null or empty id selects Item1. An unknown id leaves currentItem unchanged, and that
		// value is still passed to the grid below.
		if(string.IsNullOrEmpty(itemID) || itemID.CompareTo("shopitem1") == 0)
			currentItem = EShopItem.Item1;
		else if(itemID.CompareTo("shopitem2") == 0)
			currentItem = EShopItem.Item2;
		else if(itemID.CompareTo("shopitem3") == 0)
			currentItem = EShopItem.Item3;
		else if(itemID.CompareTo("shopitem4") == 0)
			currentItem = EShopItem.Item4;
		else if(itemID.CompareTo("shopitem5") == 0)
			currentItem = EShopItem.Item5;
		else if(itemID.CompareTo("shopitem6") == 0)
			currentItem = EShopItem.Item6;
		else if(itemID.CompareTo("shopitem7") == 0)
			currentItem = EShopItem.Item7;
		else if(itemID.CompareTo("shopitem8") == 0)
			currentItem = EShopItem.Item8;
		else if(itemID.CompareTo("shopitem9") == 0)
			currentItem = EShopItem.Item9;
		else if(itemID.CompareTo("shopitem10") == 0)
			currentItem = EShopItem.Item10;
		else if(itemID.CompareTo("shopitem11") == 0)
			currentItem = EShopItem.Item11;
		else if(itemID.CompareTo("shopitem12") == 0)
			currentItem = EShopItem.Item12;
		else if(itemID.CompareTo("shopitem13") == 0)
			currentItem = EShopItem.Item13;
		else if(itemID.CompareTo("shopitem14") == 0)
			currentItem = EShopItem.Item14;
		else if(itemID.CompareTo("shopitem15") == 0)
			currentItem = EShopItem.Item15;
		else if(itemID.CompareTo("shopitem16") == 0)
			currentItem = EShopItem.Item16;
		else if(itemID.CompareTo("shopitem17") == 0)
			currentItem = EShopItem.Item17;
		else if(itemID.CompareTo("shopitem18") == 0)
			currentItem = EShopItem.Item18;
		else if(itemID.CompareTo("shopitem19") == 0)
			currentItem = EShopItem.Item19;
		else if(itemID.CompareTo("shopitem20") == 0)
			currentItem = EShopItem.Item20;
		else if(itemID.CompareTo("shopitem21") == 0)
			currentItem = EShopItem.Item21;
		else if(itemID.CompareTo("shopitem22") == 0)
			currentItem = EShopItem.Item22;
		else if(itemID.CompareTo("shopitem23") == 0)
			currentItem = EShopItem.Item23;
		else if(itemID.CompareTo("shopitem24") == 0)
			currentItem = EShopItem.Item24;

		gridController.SetShopItem(currentItem);
	}

	public override void GamePrematureEnd()
	{
		// The guard stops a second End from running EndGame again. offerContinue is cleared first
		// so that End passes false to AllowContinue.
		if(state != EState.End)
		{	// no offer to continue
			offerContinue = false;
			// End game
			SetState(EState.End);
		}
	}
	
	public override bool IsGameOver()
	{
		return state == EState.End;
	}
	
	public float Difficulty()
	{
		// InverseLerp clamps its result: with scoreForHard 100, a score of 25 gives 0.25 and any
		// score of 100 or more gives 1. If scoreForHard is 0, the result is 0.
		return Mathf.InverseLerp(0.0f, scoreForHard, score);
	}
	
	public override int Score()
	{
		return score;
	}

	/// <summary>
	/// Item1 and any value not listed both map to Standard.
	/// </summary>
	public BallScript.EBall GetBallFromShopItem(EShopItem shopItem)
	{
		switch(shopItem)
		{
			case EShopItem.Item1:	return BallScript.EBall.Standard;
			case EShopItem.Item2:	return BallScript.EBall.KickAbout;
			case EShopItem.Item3:	return BallScript.EBall.EyeEye;
			case EShopItem.Item4:	return BallScript.EBall.Ball8;
			case EShopItem.Item5:	return BallScript.EBall.Stripey;
			case EShopItem.Item6:	return BallScript.EBall.AppleOfMyEye;
			case EShopItem.Item7:	return BallScript.EBall.AnyoneForTennis;
			case EShopItem.Item8:	return BallScript.EBall.BasketCase;
			case EShopItem.Item9:	return BallScript.EBall.Watermelon;
			case EShopItem.Item10:	return BallScript.EBall.HotPink;
			case EShopItem.Item11:	return BallScript.EBall.Rainbow;
			case EShopItem.Item12:	return BallScript.EBall.Fireball;
			case EShopItem.Item13:	return BallScript.EBall.Baseball;
			case EShopItem.Item14:	return BallScript.EBall.Brazil;
			case EShopItem.Item15:	return BallScript.EBall.Burger;
			case EShopItem.Item16:	return BallScript.EBall.Cricket;
			case EShopItem.Item17:	return BallScript.EBall.Cupcake;
			case EShopItem.Item18:	return BallScript.EBall.Egg;
			case EShopItem.Item19:	return BallScript.EBall.Golf;
			case EShopItem.Item20:	return BallScript.EBall.Orange;
			case EShopItem.Item21:	return BallScript.EBall.Princess;
			case EShopItem.Item22:	return BallScript.EBall.Smiler;
			case EShopItem.Item23:	return BallScript.EBall.Stars;
			case EShopItem.Item24:	return BallScript.EBall.Tomato;
			default: break;
		}
		return BallScript.EBall.Standard;
	}
}
