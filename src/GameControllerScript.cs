/*
 * Runs the game's top-level flow as a singleton state machine covering loading, title, play, level
 * end, shop and the games menu, and coordinates the UI panels, score and token displays, music,
 * ads, social and Skillz score submission. Update picks the panel each state wants through
 * UpdateDesiredPanel and then runs that state's per-frame logic. SetState always calls ExitState
 * on the old state first, then runs the new state's entry code, and only then stores the new
 * state. PushState and PopState keep a stack so the games menu can return to whatever state opened
 * it. Shop and the games menu freeze Time.timeScale, and leaving them restores gameTimeScale.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameControllerScript : MonoBehaviour
{
	[Header("Panels")]
	public TitlescreenPanelScript titlescreenPanelScript;
	public IngamePanelScript ingamePanelScript;
	public LevelEndPanelScript levelEndPanelScript;
	public ShopPanelScript shopPanelScript;
	public DramemexGamesPanelScript dramemexGamesPanelScript;
	public GlobalPanelScript globalPanelScript;
	public ContinuePanelScript continuePanelScript;
	public AlertPanelScript alertPanelScript;

	[Header("UI")]
	public Camera nguiCamera;
	public ValueAndChangeDisplayScript tokenDisplay;
	public UIBarSliderScript scoreDisplay;
	public UILabel scoreLabel;
	public UILabel resultLabel;
	public UILabel titleBestLabel;
	public UI2DSprite backgroundSprite;
	public Sprite[] backgroundTextures;
	public Font mainFont;

	/// <summary>
	/// Filled in Start, so AllPanelsClosed and UpdateDesiredPanel see no panels before then.
	/// globalPanelScript and alertPanelScript are never added, so panel switching never opens or
	/// closes them.
	/// </summary>
	List<PanelScript> allPanels = new List<PanelScript>();	

	/// <summary>
	/// Whether the level-end screen may offer a continue. AllowContinue ignores requests while
	/// Skillz support is Exclusive.
	/// </summary>
	bool allowContinue = false;

	private Font customFont;

	public bool enableDefaultBackgrounds = true;

	public static GameControllerScript instance
	{ get; private set; }

	public bool isLevelRetriedAfterFail
	{ get; private set; }

	/// <summary>
	/// Token total captured on entering Title. LevelEnd reports the difference from the current
	/// total as tokens awarded.
	/// </summary>
	int tokensBeforePlay;
	
	/// <summary>
	/// Label passed to the token display as it counts up during play. Set by AwardTokens.
	/// </summary>
	string tokenAwardText = string.Empty;

	EGameState state;

	/// <summary>
	/// States saved by PushState and restored by PopState. Any SetState call with the default
	/// clearStack empties it.
	/// </summary>
	List<EGameState> stateStack = new List<EGameState>();

	int numberOfPlaysThisSession = 0;
	
	bool hasDisplayedStartupAd = false;
	
	/// <summary>
	/// Both counters go down by one in StartGame and are refilled by ResetAdIntervalCounters. An
	/// interstitial is due once the interstitial counter reaches zero or below.
	/// </summary>
	int playsTillNextInterstitialAd = 0;
	int playsTillNextVideoAd = 0;
	
	/// <summary>
	/// True while UpdateDesiredPanel is still closing or opening panels. OnDramemexPress ignores
	/// presses during that time.
	/// </summary>
	bool panelTransitioning = false;

	bool displayingTutorial = false;

	bool isContinue = false;
	bool usedContinue = false;

	int lastScoreDisplayed = 0;
	
	/// <summary>
	/// Score held back while Skillz is Exclusive. It is submitted once no interstitial is pending
	/// or showing.
	/// </summary>
	int skillzScore = 0;
	bool skillzScoreToSubmit = false;

	/// <summary>
	/// Zero means the play has no time limit. gameTime counts up from zero in each play.
	/// </summary>
	float maxGameTime = 0f;
	private float gameTime = 0f;

	/// <summary>
	/// Time scale restored when leaving Shop or the games menu. Both of those states force
	/// Time.timeScale to zero.
	/// </summary>
	private float gameTimeScale = 1.0f;
	
	bool skillWaitForInterstitial = false;

	bool displayContinueScreen = false;
	int lastRoundScore = 0;
	
	void Awake()
	{
		// Only the first instance stays. Any later copy destroys its own GameObject and returns
		// before subscribing to font events.
		if(instance!=null)
		{
			Destroy(gameObject);
			return;
		}

		instance = this;

		isLevelRetriedAfterFail = false;

		if(ConfigCommonScript.instance!=null)
		{
			enableDefaultBackgrounds = ConfigCommonScript.instance.enableDefaultBackgrounds;

			if(ConfigCommonScript.instance.backgroundTextures!=null&&ConfigCommonScript.instance.backgroundTextures.Length>0)
			{
				backgroundTextures = ConfigCommonScript.instance.backgroundTextures;
			}

			if(!enableDefaultBackgrounds)
			{
				backgroundSprite.gameObject.SetActive(false);
			}

			// A zero vector in the config means no override, so the label keeps its scene
			// position.
			if(ConfigCommonScript.instance.scorePositionOverride.magnitude!=0)
			{
				scoreLabel.transform.localPosition = ConfigCommonScript.instance.scorePositionOverride;
			}

			if(ConfigCommonScript.instance.bestPositionOverride.magnitude!=0)
			{
				resultLabel.transform.localPosition = ConfigCommonScript.instance.bestPositionOverride;
			}

			if(ConfigCommonScript.instance.dramemexButtonOverride!=null&&globalPanelScript.dramemexButton!=null)
			{
				globalPanelScript.SetDramemexButtonTexture(ConfigCommonScript.instance.dramemexButtonOverride.texture);
			}

			if(ConfigCommonScript.instance.customFont)
			{
				customFont = ConfigCommonScript.instance.customFont;
			}

			if(ConfigCommonScript.instance.ingameFont)
			{
				UILabel[] fontLabels = globalPanelScript.GetComponentsInChildren<UILabel>();
				foreach(UILabel label in fontLabels)
				{
					label.trueTypeFont = ConfigCommonScript.instance.ingameFont;
				}

				titleBestLabel.trueTypeFont = ConfigCommonScript.instance.ingameFont;

				fontLabels = alertPanelScript.GetComponentsInChildren<UILabel>();
				foreach(UILabel label in fontLabels)
				{
					label.trueTypeFont = ConfigCommonScript.instance.continueFont;
				}
			}

			if(ConfigCommonScript.instance.continueFont)
			{
				UILabel[] fontLabels = continuePanelScript.GetComponentsInChildren<UILabel>();
				foreach(UILabel label in fontLabels)
				{
					label.trueTypeFont = ConfigCommonScript.instance.continueFont;
				}
			}
		}

		// Requests the fixed glyph sets up front so the fonts already hold them when labels first
		// draw.
		CacheFonts();

		// The handler is subscribed to a static event and unsubscribed in OnDestroy.
		Font.textureRebuilt += OnFontTextureRebuilt;
	
	}
	
	void Start ()
	{
		ResetAdIntervalCounters();
		tokenDisplay.SetValue(SaveDataScript.instance.GetTokens());
		scoreDisplay.SetState(UIBarSliderScript.EState.Offscreen);
		allPanels.Add(titlescreenPanelScript);
		allPanels.Add(ingamePanelScript);
		allPanels.Add(levelEndPanelScript);
		allPanels.Add(shopPanelScript);
		allPanels.Add(dramemexGamesPanelScript);
		allPanels.Add(continuePanelScript);

		lastScoreDisplayed = 0;
		scoreLabel.text = string.Empty;

		// Starting in Loading fades to black and loads level 0. Update moves on to Title once that
		// is ready.
		SetState (EGameState.Loading);

	}

	void Update ()
	{
	
		// Panel switching runs before the state logic, so panelsClosed reflects this frame's panel
		// requests.
		bool panelsClosed = UpdateDesiredPanel();
		CacheFonts();
		
		if(state==EGameState.Loading)
		{
			// Moves to Title only when no panel is open, the fade is fully on and the game scene
			// has registered itself.
			if(panelsClosed&&FadePanelScript.instance.state==FadePanelScript.EState.On&&GameSceneScript.instance!=null)
			{
				SetState(EGameState.Title,true);
				MusicControllerScript.instance.PlayMusic(EMusic.StartupMusic);
				if(ConfigCommonScript.instance.useGameSceneAmbient)
				{
					// Making GameScene the active scene means its lighting settings apply.
					UnityEngine.SceneManagement.Scene s = UnityEngine.SceneManagement.SceneManager.GetSceneByName("GameScene");

					if(s.IsValid())
					{
						UnityEngine.SceneManagement.SceneManager.SetActiveScene(s);
					}
				}
			}
		}
		
		else if(state==EGameState.Title)
		{
			// For Title, UpdateDesiredPanel returns true only on the frame the title panel is
			// asked to open. This block therefore runs once per visit: it fades in, picks a random
			// background and starts the intro variant for the first play of the session or for
			// later ones.
			if(panelsClosed)
			{
				FadePanelScript.instance.SetState(FadePanelScript.EState.FadeOff);
				backgroundSprite.sprite2D = backgroundTextures[RandomExt.Range(0,backgroundTextures.Length)];
				
				if(numberOfPlaysThisSession==0)
				{
					if(GameSceneScript.instance.GetState()!=GameSceneBaseScript.EState.IntroOnStart)
					{
						GameSceneScript.instance.SetState(GameSceneBaseScript.EState.IntroOnStart);
					}
				}
				else
				{
					if(GameSceneScript.instance.GetState()!=GameSceneBaseScript.EState.Intro)
					{
						GameSceneScript.instance.SetState(GameSceneBaseScript.EState.Intro);
					}
				}
			}
			
			// Switches to title music only if a title clip exists and the startup music is no
			// longer playing. If no title clip exists, the startup music keeps playing.
			if(MusicControllerScript.instance.currentMusic!=EMusic.TitleMusic&&MusicControllerScript.instance.ClipForMusic(EMusic.TitleMusic)!=null)
			{
				if(MusicControllerScript.instance.currentMusic!=EMusic.StartupMusic||!MusicControllerScript.instance.IsMusicPlaying())
				{
					if(MusicControllerScript.instance.currentMusic!=EMusic.TitleMusic)
					{
						MusicControllerScript.instance.PlayMusic(EMusic.TitleMusic);
					}
				}
			}
			
			// Shows the startup ad at most once per session. If ShowAd returns false, it is
			// retried on later frames.
			if(titlescreenPanelScript.GetPanelState()==PanelScript.EState.Open &&
			   AdControllerScript.instance.IsDisplayingFullscreenAd()==false &&
			   FadePanelScript.instance.state==FadePanelScript.EState.Off && 
			   hasDisplayedStartupAd == false)
			{
				if(DramemexAdPanelScript.instance.ShowAd())
				{
					hasDisplayedStartupAd = true;	
				}
			}
			
			if(Input.GetKeyDown(KeyCode.Escape)&&titlescreenPanelScript.GetPanelState()==PanelScript.EState.Open)
			{
				Application.Quit();
			}
		}
		
		else if(state==EGameState.Ingame)
		{
			// With no panel wanted in Ingame, this is true on every frame once all panels are
			// closed.
			if(panelsClosed)
			{
				scoreDisplay.SetState(UIBarSliderScript.EState.MovingOnscreen);
			}
			
			tokenDisplay.UpdateValue(SaveDataScript.instance.GetTokens(),tokenAwardText);
			
			int newScore = GameSceneScript.instance.Score();
			if(newScore!=lastScoreDisplayed)
			{
				lastScoreDisplayed = newScore;
				// When Skillz is Exclusive, the live score is forwarded only when it changes, not
				// on every frame.
				if(ConfigCommonScript.instance.skillzSupport == ConfigCommonScript.ESkillzSupport.Exclusive)
				{
					SkillzWrapperScript.instance.UpdatePlayerScore(newScore);
				}
			}
			// A zero score shows as an empty label.
			scoreLabel.text = (newScore!=0)?newScore.ToString():string.Empty;


			//end the match based on max game time
			gameTime += Time.unscaledDeltaTime;
			if(maxGameTime!=0&&gameTime>=maxGameTime)
			{
				GameSceneScript.instance.GamePrematureEnd();
			}

			bool gameIsOver = GameSceneScript.instance.IsGameOver();
			if(gameIsOver)
			{
				levelEndPanelScript.GameOverPreLevelEnd();
				SetState (EGameState.LevelEnd);
			}
		}
		
		else if(state==EGameState.LevelEnd)
		{

			// If continues were withdrawn, for example by EndGame, the screen switches from the
			// continue panel to the level-end panel on the next UpdateDesiredPanel.
			if(displayContinueScreen)
			{
				if(allowContinue==false)
				{
					displayContinueScreen = false;
				}
			}
			
			if(panelsClosed)
			{
				scoreDisplay.SetState(UIBarSliderScript.EState.MovingOnscreen);
			}
			
			// Example: 40 tokens on entering Title and 47 now gives 7 awarded. The display is
			// reset to 40 and told to reach 47 with the "NEW" label.
			int tokensAwarded = SaveDataScript.instance.GetTokens()-tokensBeforePlay;
			if(tokensAwarded>0)
			{
				tokenDisplay.SetValue(tokensBeforePlay);
				tokenDisplay.UpdateValue(tokensBeforePlay+tokensAwarded, "NEW");
			}
			
			if(ConfigCommonScript.instance.skillzSupport == ConfigCommonScript.ESkillzSupport.Exclusive
		   		&&GameSceneScript.instance.IsClearingUp()==false) //don't worry about the skillz interval logic when running the game clear function
			{
				// On the first level-end frame skillWaitForInterstitial is set, so an interstitial
				// may be shown and the flag is cleared. The score is then submitted on the first
				// later frame with no fullscreen ad showing, and only once.
				if(skillWaitForInterstitial||AdControllerScript.instance.IsDisplayingFullscreenAd())
				{
					//try and show the interstitial on level end
					if(skillWaitForInterstitial && playsTillNextInterstitialAd<=0)
					{
						if(AdControllerScript.instance.DisplayInterstitialAd())
						{
							ResetAdIntervalCounters();
						}
					}
					skillWaitForInterstitial = false;
				}
				else
				{
					if(skillzScoreToSubmit)
					{
						SkillzWrapperScript.instance.FinishTournament(skillzScore);
						skillzScoreToSubmit = false;
					}
				}
			}
			
		}
		
		else if(state==EGameState.Shop)
		{
			tokenDisplay.UpdateValue(SaveDataScript.instance.GetTokens(),string.Empty);
		}
	}

	public void UpdateTokenDisplay()
	{
		tokenDisplay.UpdateValue(SaveDataScript.instance.GetTokens(),string.Empty);
	}

	void OnDestroy()
	{
		Font.textureRebuilt -= OnFontTextureRebuilt;
	}

	/// <summary>
	/// Only mainFont rebuilds get past this check.
	/// </summary>
	void OnFontTextureRebuilt(Font changedFont)
	{
		if(changedFont!=mainFont)
		{
			return;
		}
	}
	
	private void CacheFonts()
	{
		// The same character sets are requested at four sizes for mainFont, and for customFont
		// when the config supplied one. This runs again every frame from Update.
		mainFont.RequestCharactersInTexture("+-0123456789",240,FontStyle.Normal);
		mainFont.RequestCharactersInTexture("+-0123456789",105,FontStyle.Normal);
		mainFont.RequestCharactersInTexture(":+-0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZdays",100,FontStyle.Normal);
		mainFont.RequestCharactersInTexture("+-0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ",48,FontStyle.Normal);

		if(customFont)
		{
			customFont.RequestCharactersInTexture("+-0123456789",240,FontStyle.Normal);
			customFont.RequestCharactersInTexture("+-0123456789",105,FontStyle.Normal);
			customFont.RequestCharactersInTexture(":+-0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZdays",100,FontStyle.Normal);
			customFont.RequestCharactersInTexture("+-0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ",48,FontStyle.Normal);
		}
	}
	
	/// <summary>
	/// Returns true when the panel layout for the current state has just been reached. That means
	/// no panel is wanted and all are closed, or the wanted panel was asked to open on this frame.
	/// While other panels are still closing, it returns false. It also returns false once the
	/// wanted panel is already Open. So in a state with a panel, callers see true on a single frame
	/// only.
	/// </summary>
	private bool UpdateDesiredPanel()
	{
		PanelScript desiredPanel = null;
		switch(state)
		{
		case EGameState.Ingame:
			break;
		case EGameState.LevelEnd:
			// At level end the continue panel replaces the level-end panel while a continue is on
			// offer.
			if(displayContinueScreen)
			{
				desiredPanel = continuePanelScript;
			}
			else
			{
				desiredPanel = levelEndPanelScript;
			}
			break;
		case EGameState.DramemexGames:
			desiredPanel = dramemexGamesPanelScript;
			break;
		case EGameState.Shop:
			desiredPanel = shopPanelScript;
			break;
		case EGameState.Title:
			desiredPanel = titlescreenPanelScript;
			break;
		default:
			break;
		}
		
		panelTransitioning = false;
		
		if(desiredPanel==null)
		{
			if(!AllPanelsClosed())
			{
				panelTransitioning = true;
				foreach(PanelScript panel in allPanels)
				{
					// Panels that are already closing are not told to close again.
					if(panel.GetPanelState()!=PanelScript.EState.Closed&&panel.GetPanelState()!=PanelScript.EState.Closing)
					{
						panel.Close();
					}
				}
				return false;
			}
			return true;
		}
		
		if(desiredPanel.GetPanelState()!=PanelScript.EState.Open)
		{
			panelTransitioning = true;
			// The wanted panel opens only after every other panel has fully closed, so two panels
			// never animate at once.
			if(AllPanelsClosed())
			{
				if(desiredPanel.GetPanelState()!=PanelScript.EState.Open)
				{
					desiredPanel.Open();
				}
				return true;
			}
			else
			{
				foreach(PanelScript panel in allPanels)
				{
					if(panel!=desiredPanel&&panel.GetPanelState()!=PanelScript.EState.Closed&&panel.GetPanelState()!=PanelScript.EState.Closing)
					{
						panel.Close();
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Pass clearStack false when returning through the stack, so PushState and PopState keep their
	/// saved entries.
	/// </summary>
	public void SetState(EGameState newState, bool clearStack = true)
	{
		if(clearStack)
		{
			stateStack.Clear();
		}
			
		// Runs while state still holds the old value, so ExitState and the entry code below can
		// both tell where the game is coming from.
		ExitState(newState);
	
		switch(newState)
		{
		case EGameState.Loading:
			FadePanelScript.instance.SetState(FadePanelScript.EState.On);
			SaveDataScript.instance.LoadLevelNumber(0,true);
			break;
		case EGameState.Title:
			// Snapshot for the LevelEnd token award calculation.
			tokensBeforePlay = SaveDataScript.instance.GetTokens();
			titleBestLabel.text = "BEST " + SaveDataScript.instance.GetScore().ToString();
			GameSceneScript.instance.ShopItemActive(SaveDataScript.instance.GetActiveItem());
		
			if(SocialControllerScript.instance)
			{
				SocialControllerScript.instance.HandleDailyRewards();
			}
			
			break;
		case EGameState.Ingame:
			if(MusicControllerScript.instance.ClipForMusic(EMusic.IngameMusic)!=null)
			{
				MusicControllerScript.instance.PlayMusic(EMusic.IngameMusic);
			}
			resultLabel.gameObject.SetActive(false);
			skillzScoreToSubmit = false;

			if(DramemexConfigControllerScript.instance.BannersOnFirstPlay())
			{
				AdControllerScript.instance.EnableBannerAds(true);
			}

			break;
		case EGameState.LevelEnd:
			int score = GameSceneScript.instance.Score();
			int bestScore = SaveDataScript.instance.GetScore();

			scoreLabel.text = score.ToString();
			lastScoreDisplayed = score;
			resultLabel.gameObject.SetActive(true);

			SocialControllerScript social = SocialControllerScript.instance;

			// Continue and score submission are set up only when arriving from play. A LevelEnd
			// reached again through PopState skips them.
			bool fromPlaying = (state==EGameState.Ingame);
			if(fromPlaying)
			{
				lastRoundScore = score;
				// When a continue is offered, the latest score is not submitted here. EndGame
				// submits it if the player declines.
				displayContinueScreen = allowContinue && continuePanelScript.AnyValidOptions();
				if(social&&!displayContinueScreen)
				{
					social.SubmitLatestScore(score,usedContinue);
				}
				
				if(ConfigCommonScript.instance.skillzSupport == ConfigCommonScript.ESkillzSupport.Exclusive)
				{
					skillzScore = score;
					skillzScoreToSubmit = true;
					skillWaitForInterstitial = true;
				}
			}

			// Compares with the saved best as it stands when LevelEnd is entered.
			if(score > bestScore)
			{
				resultLabel.text = "NEW RECORD";
			
				if(social)
				{
					social.SubmitBestScore(score);
				}
			}
			else
			{
				resultLabel.text = "BEST " + bestScore.ToString();
			}

			int tokensAwarded = SaveDataScript.instance.GetTokens()-tokensBeforePlay;
			if(tokensAwarded>0)
			{
				tokenDisplay.SetValue(tokensBeforePlay);
				// Counts up to the new total, as the Update loop does: for example with 40 before
				// and 7 awarded it counts from 40 to 47.
				tokenDisplay.UpdateValue(tokensBeforePlay+tokensAwarded, "NEW");
			}

			AdControllerScript.instance.EnableBannerAds(true);
			break;
		case EGameState.Shop:
			// Pauses the game while the shop is open. ExitState restores gameTimeScale.
			Time.timeScale = 0.0f;
			break;
		case EGameState.DramemexGames:
			Time.timeScale = 0.0f;
			globalPanelScript.OnOpenedGamesMenu();
			break;
		default:
			break;
		}
		
		state = newState;
	}

	void ExitState(EGameState nextState)
	{
		switch(state)
		{
		case EGameState.Loading:
			break;
		case EGameState.Title:
			break;
		case EGameState.Ingame:
			// Going to LevelEnd keeps the score bar on screen so the final score stays visible.
			if(nextState!=EGameState.LevelEnd)
			{
				scoreDisplay.SetState(UIBarSliderScript.EState.MovingOffscreen);
			}
			
			if(displayingTutorial)
			{
				HideTutorial();
			}
			
			break;
		case EGameState.LevelEnd:
			scoreDisplay.SetState(UIBarSliderScript.EState.MovingOffscreen);
			
			// The interstitial is shown only when returning to Title without Skillz. Counters
			// reset only if the ad actually displayed, so an ad that fails is tried again on the
			// next return.
			if(nextState==EGameState.Title)
			{
				displayContinueScreen = false;
				if(ConfigCommonScript.instance.skillzSupport == ConfigCommonScript.ESkillzSupport.None)
				{
					if(playsTillNextInterstitialAd<=0)
					{
						if(AdControllerScript.instance.DisplayInterstitialAd())
						{
							ResetAdIntervalCounters();
						}
					}
				}
			}
			
			break;
		case EGameState.Shop:
			Time.timeScale = gameTimeScale;
			tokenDisplay.UpdateValue(SaveDataScript.instance.GetTokens(), string.Empty);
			break;
		case EGameState.DramemexGames:
			Time.timeScale = gameTimeScale;
			break;
		default:
			break;
		}
	}
	

	
	/// <summary>
	/// The current state counts too, so this is true while the state is active or is waiting
	/// anywhere in the stack.
	/// </summary>
	public bool IsStateInStack(EGameState testState)
	{
		if(state==testState)
		{
			return true;
		}
		foreach(EGameState check in stateStack)
		{
			if(check==testState)
			{
				return true;
			}
		}
		return false;
	}
	
	public void PushState(EGameState newState)
	{
		// The current state is saved before switching, so PopState can return to it.
		stateStack.Add(state);
		SetState(newState,false);
	}
	
	public void PopState()
	{
		if(stateStack.Count<=0)
		{
			Debug.Log("PopState: Error no state to pop");
			return;
		}
	
		// Reads the top entry before removing it. SetState with clearStack false leaves the stack
		// intact until this removal. The restored state's entry code runs again.
		SetState(stateStack[stateStack.Count-1],false);
		
		stateStack.RemoveAt(stateStack.Count-1);
	}

	public void DisplayTutorial(Sprite tutorial)
	{
		// Tutorials are shown only during play. ExitState hides one that is still shown when play
		// ends.
		if(state != EGameState.Ingame)
		{
			return;
		}
		
		displayingTutorial = true;
	
		UIButton tutorialButton = globalPanelScript.tutorialBar.GetComponentInChildren<UIButton>(true); //also looks for child object that is set inactive
		tutorialButton.normalSprite2D = tutorial;
		
		globalPanelScript.tutorialBar.SetState(UIBarSliderScript.EState.MovingOnscreen);	
	}

	public void HideTutorial()
	{
		displayingTutorial = false;

		globalPanelScript.tutorialBar.SetState(UIBarSliderScript.EState.MovingOffscreen);
	}

	public bool IsTutorialDisplayed()
	{
		return displayingTutorial;
	}

	/// <summary>
	/// Only Closed counts. A panel still Closing keeps this false.
	/// </summary>
	public bool AllPanelsClosed()
	{
		foreach(PanelScript panel in allPanels)
		{
			if(panel.GetPanelState()!=PanelScript.EState.Closed)
			{
				return false;
			}
		}
		return true;
	}

	//end the current plays timer after this value
	public void StartGame(float maxTime = 0f)
	{

		// With Skillz Exclusive, a new match can start straight from LevelEnd. The title intro
		// setup is repeated and the state is set to Title, so the block below then starts the game
		// at once.
		if(ConfigCommonScript.instance.skillzSupport == ConfigCommonScript.ESkillzSupport.Exclusive
		   && state == EGameState.LevelEnd)
		{
			backgroundSprite.sprite2D = backgroundTextures[RandomExt.Range(0,backgroundTextures.Length)];
			if(numberOfPlaysThisSession==0)
			{
				if(GameSceneScript.instance.GetState()!=GameSceneBaseScript.EState.IntroOnStart)
				{
					GameSceneScript.instance.SetState(GameSceneBaseScript.EState.IntroOnStart);
				}
			}
			else
			{
				if(GameSceneScript.instance.GetState()!=GameSceneBaseScript.EState.Intro)
				{
					GameSceneScript.instance.SetState(GameSceneBaseScript.EState.Intro);
				}
			}

			SetState(EGameState.Title);

		}

		// Calls from any state other than Title do nothing, apart from the Skillz path above,
		// which first moves to Title.
		if(state == EGameState.Title)
		{
			maxGameTime = maxTime;
			gameTime = 0;

			numberOfPlaysThisSession++;
			// Each play brings both ad counters one step closer to zero. For example, with an
			// interval of 3 the interstitial counter starts at 4 and is due after the fourth play.
			playsTillNextInterstitialAd--;
			playsTillNextVideoAd--;

			usedContinue = false;

			SetState(EGameState.Ingame);
			// The controller enters Ingame before the scene is told to start.
			GameSceneScript.instance.SetState(GameSceneBaseScript.EState.Start);


			if(SaveDataScript.instance.GetActiveItem()!=null)
			{
				FlurryControllerScript.instance.LogEventWithParameters("StartGame","ShopItem",SaveDataScript.instance.GetActiveItem());
			}
			else
			{
				FlurryControllerScript.instance.LogEventWithParameters("StartGame","ShopItem","NoItem");
			}
		
		}
	
	}
	
	
	public bool IsPaused()
	{
		// Paused if time is frozen, the fade is not fully off, or an alert is showing.
		return (Time.timeScale == 0.0f)||(FadePanelScript.instance.state!=FadePanelScript.EState.Off)||AlertPanelScript.instance.state!=AlertPanelScript.EState.Off;
	}

	public EGameState GetState()
	{
		return state;
	}

	public void OnDramemexPress()
	{
		// Ignores presses while panels are still switching, so the stack cannot change
		// mid-transition.
		if(panelTransitioning)
		{
			return;
		}

		SFXControllerScript.instance.PlaySound(ESound.Click);
		// Toggles the games menu by pushing it over the current state and popping back to that
		// state.
		if(state==EGameState.DramemexGames)
		{
			PopState();
		}
		else
		{
			PushState(EGameState.DramemexGames);
		}
	}
	
	public bool ShouldVideoAdOptionAppear()
	{
		//video logic, display a video ad when we can
		bool videoAvailable = AdControllerScript.instance.VideoAdReady();
		// If no video is ready when one is due, the video wait restarts. The interstitial is made
		// due so the next return to Title after a level end shows one.
		if(playsTillNextVideoAd<=0)
		{
			if(videoAvailable)
			{
				return true;
			}
			else
			{
				playsTillNextInterstitialAd = 0; //display an interstitial with the next fail
				playsTillNextVideoAd = DramemexConfigControllerScript.instance.AdInterval();
			}
		}
		return false;
	}

	public void SetTimeScale(float timeScale)
	{
		gameTimeScale = timeScale;
		// Applies at once unless the current state keeps time frozen.
		ApplyDefaultTimeScale();
	}

	public void ApplyDefaultTimeScale()
	{
		switch(state)
		{
		case EGameState.Invalid:
		case EGameState.Loading:
		case EGameState.Title:
		case EGameState.Ingame:
		case EGameState.LevelEnd:
			Time.timeScale = gameTimeScale;
			break;
		case EGameState.Shop:
		case EGameState.DramemexGames:
			Time.timeScale = 0.0f;
			break;
		default:
			break;
		}
	}
	
	public void OfferedVideoOption()
	{
		playsTillNextVideoAd = DramemexConfigControllerScript.instance.AdInterval();
	}
	
	public void ResetAdIntervalCounters()
	{
		playsTillNextVideoAd = DramemexConfigControllerScript.instance.AdInterval();
		// The interstitial interval is one larger than the video interval. For example, an
		// interval of 3 gives 3 and 4.
		playsTillNextInterstitialAd = DramemexConfigControllerScript.instance.AdInterval() + 1;
	}
	
	
	public void AwardTokens(int number, string awardText, bool displayUpdate = true)
	{
		// Tokens are never awarded while Skillz is Exclusive.
		if(ConfigCommonScript.instance.skillzSupport == ConfigCommonScript.ESkillzSupport.Exclusive)
		{
			return;
		}

		// The amount is scaled by the config multiplier. For example, 5 tokens with a multiplier
		// of 2 adds 10.
		SaveDataScript.instance.SetTokens(SaveDataScript.instance.GetTokens() + (number*DramemexConfigControllerScript.instance.TokenMultiplier()));
		tokenAwardText = awardText;
		// With displayUpdate false the display jumps straight to the new total. Otherwise Update
		// counts it up during play with awardText.
		if(!displayUpdate)
		{
			tokenDisplay.SetValue(SaveDataScript.instance.GetTokens());
		}
		SFXControllerScript.instance.PlaySound(ESound.CollectToken);
	}
	
	public Sprite GetCurrentBackground()
	{
		return backgroundSprite.sprite2D;
	}

	public void AllowContinue(bool state)
	{
		if(ConfigCommonScript.instance.skillzSupport == ConfigCommonScript.ESkillzSupport.Exclusive)
		{
			return;
		}

		allowContinue = state;
	}

	public bool IsContinueAllowed()
	{
		return allowContinue;
	}

	public void EndGame()
	{
		// Acts only while a continue is still offered. It withdraws the continue and submits the
		// held-back latest score.
		if(allowContinue)
		{
			instance.AllowContinue(false);
			SocialControllerScript social = SocialControllerScript.instance;

			if(social)
			{
				social.SubmitLatestScore(lastRoundScore,usedContinue);
			}
		}
	}

	public void ContinueGame()
	{
		if(state == EGameState.LevelEnd)
		{
			usedContinue = true;
			allowContinue = false;
			// True only during the two state changes below, so IsContinue reports a continue only
			// to code they call.
			isContinue = true;
			SetState(EGameState.Ingame);
			GameSceneScript.instance.SetState(GameSceneBaseScript.EState.Start);
			isContinue = false;
			
		}
	}

	/// <summary>
	/// Shifts the token baseline, so a change of this size is not counted as tokens awarded at
	/// level end.
	/// </summary>
	public void ModifyTokensBeforePlay(int value)
	{
		tokensBeforePlay += value;
	}

	public bool IsContinue()
	{
		return isContinue;
	}

	public void GetGameTime(out float time,out float maxTime)
	{
		time = gameTime;
		maxTime = maxGameTime;
	}

	public bool IsGameInteractive()
	{
		// Input counts only during normal play with no pause, no fade or alert, and no press on
		// the games button.
		return
			!instance.globalPanelScript.IsDramemexPressed() &&
			!instance.IsPaused() &&
			instance.GetState()== EGameState.Ingame &&
			GameSceneScript.instance.GetState()== GameSceneBaseScript.EState.Normal;
	}

}
