// The Unity player's part: builds in code what the editor's scenes and prefabs hold (from the game's
// scripts, with blank placeholder art), runs frames and passes on the player's taps and drags.
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The start options: save folder, random seed, Skillz-exclusive build, config file, screen size.
/// </summary>
public class Options
{
	/// <summary>
	/// Relative folder; Boot creates it if needed and makes it Application.persistentDataPath, so
	/// the save data lands there.
	/// </summary>
	public string save = "save";
	/// <summary>
	/// Null means Random is not seeded, so runs are not repeatable.
	/// </summary>
	public int? seed;
	public bool skillz;
	public string config;
	/// <summary>
	/// Pixels; Drag multiplies viewport points by these, so with the defaults a drag point of 0.5
	/// 0.5 becomes pixel 540 960.
	/// </summary>
	public int width = 1080, height = 1920;
}

public static class Scenes
{
	/// <summary>
	/// Kept from Boot for the builders that run later: the main scene reads config, and the config
	/// scene reads skillz when SceneManager loads it.
	/// </summary>
	static Options options;

	/// <summary>
	/// Resets the engine, sets the project settings, builds the main scene and loads "GameScene".
	/// </summary>
	public static void Boot(Options o)
	{
		// Reset comes first so that objects, scenes and quit requests from an earlier Boot do not
		// leak into this one.
		Engine.Reset();
		options = o;
		if (o.seed.HasValue)
		{
			Random.InitState(o.seed.Value);
		}
		// Names are given in layer order; every NameToLayer call in this file looks up one of
		// these names, so renaming one here breaks those lookups.
		LayerMask.SetLayerNames("Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Tile", "Ball", "Pickup", "IgnorePaddle", "Paddle");
		// Objects on the IgnorePaddle layer pass through the paddle, which Boot puts on the Paddle
		// layer.
		Physics.IgnoreLayerCollision(LayerMask.NameToLayer("IgnorePaddle"), LayerMask.NameToLayer("Paddle"));
		Screen.width = o.width;
		Screen.height = o.height;
		Directory.CreateDirectory(o.save);
		Application.persistentDataPath = o.save;
		// Registering only stores the builders; each runs when its scene is loaded by name, the
		// game scene through the LoadSceneAsync call below.
		SceneManager.RegisterScene("GameScene", BuildGameScene);
		SceneManager.RegisterScene("ConfigScene", BuildConfigScene);
		// The main scene is built at once and not registered, so it is the scene that exists
		// before any load.
		BuildMainScene();
		SceneManager.LoadSceneAsync("GameScene");
	}

	/// <summary>
	/// Runs frames of 1/60 s for the given time (stops when the game asked to quit).
	/// </summary>
	public static void Run(float seconds)
	{
		// The frame count is rounded: 2 s gives 120 frames, 0.01 s gives RoundToInt(0.6) = 1
		// frame, and zero or a negative time gives none. The loop also stops early once the game
		// has asked to quit.
		for (int i = Mathf.RoundToInt(seconds * 60); i > 0 && !Application.quitRequested; i--)
		{
			Engine.Step(1f / 60);
		}
	}

	#region Building helpers
	// A new object, under parent when given; a scene or prefab root is built inactive so that its
	// fields are all set before Awake, as when Unity loads it.
	static GameObject Go(string name, GameObject parent = null, string layer = null)
	{
		// A parentless object is left inactive below. The caller must activate it: the scene
		// builders do this at their end, and prefabs stay inactive so their copies start inactive
		// too.
		GameObject go = new GameObject(name);
		if (parent)
		{
			go.transform.SetParent(parent.transform, false);
			// Children inherit the parent's layer; the layer argument, when given, overrides this
			// below.
			go.layer = parent.layer;
		}
		else
		{
			go.SetActive(false);
		}
		if (layer != null)
		{
			go.layer = LayerMask.NameToLayer(layer);
		}
		return go;
	}

	static T Add<T>(GameObject parent, string name, Vector3 position = default) where T : Component
	{
		// The object has a parent, so it stays active and wakes when its root is activated.
		GameObject go = Go(name, parent);
		go.transform.localPosition = position;
		return go.AddComponent<T>();
	}

	static AudioClip[] Clips(params string[] names)
	{
		// Each clip is a blank two-second placeholder carrying the given name.
		return names.Select(n => new AudioClip(n, 2f)).ToArray();
	}

	static Sprite Art(string name)
	{
		// A blank 64 by 64 texture wrapped in a sprite; texture and sprite both take the name.
		return new Sprite(new Texture2D(64, 64) { name = name }) { name = name };
	}

	static GameObject[] Children(GameObject parent, System.Type names, int count)
	{
		// One child per enum name, in declaration order, cut to the first count names; with
		// SpecialScript.EType and 5 that makes five children named after the special types.
		return System.Enum.GetNames(names).Take(count).Select(n => Go(n, parent)).ToArray();
	}
	#endregion

	#region Main scene
	static void BuildMainScene()
	{
		// The root stays inactive until the last line, so every field below is set before any
		// script's Awake runs.
		GameObject root = Go("MainScene");
		// Services and save data first: the other scripts reach them in Awake and Start.
		GameObject services = Go("Services", root);
		services.AddComponent<AdControllerScript>();
		services.AddComponent<DramemexAdPanelScript>();
		DramemexConfigControllerScript config = services.AddComponent<DramemexConfigControllerScript>();
		if (options.config != null)
		{
			// Without --config the script keeps its own configPath.
			config.configPath = options.config;
		}
		services.AddComponent<BackgroundLoadManagerScript>();
		services.AddComponent<SkillzWrapperScript>();
		services.AddComponent<FlurryControllerScript>();
		services.AddComponent<SocialControllerScript>();
		Go("SaveData", root).AddComponent<SaveDataScript>();
		GameObject audio = Go("Music", root);
		audio.AddComponent<AudioSource>();
		// In the order of EMusic, which indexes this array.
		audio.AddComponent<MusicControllerScript>().music = Clips("StartupMusic", "TitleMusic", "IngameMusic");
		audio = Go("SFX", root);
		audio.AddComponent<AudioSource>();
		// In the order of ESound, which indexes this array.
		audio.AddComponent<SFXControllerScript>().sounds = Clips("Click", "CollectToken");
		Go("FadePanel", root).AddComponent<FadePanelScript>();
		AlertPanelScript alert = Go("AlertPanel", root).AddComponent<AlertPanelScript>();
		Add<UILabel>(alert.gameObject, "AlertText");

		GameObject ui = Go("UI Root", root, "UI");
		Camera nguiCamera = Add<Camera>(ui, "Camera");
		nguiCamera.orthographicSize = 1;
		UI2DSprite background = Add<UI2DSprite>(ui, "Background");

		// Panels are built active; PanelScript.Awake hides them until opened.
		TitlescreenPanelScript title = Add<TitlescreenPanelScript>(ui, "TitlePanel");
		UILabel titleBest = Add<UILabel>(title.gameObject, "BestLabel");
		ShopAlertButtonScript shopButton = Add<ShopAlertButtonScript>(title.gameObject, "ShopButton", new Vector3(440, -700, 0));
		shopButton.token = Go("Token", shopButton.gameObject);
		shopButton.arrow = Go("Arrow", shopButton.gameObject);
		IngamePanelScript ingame = Add<IngamePanelScript>(ui, "IngamePanel");
		LevelEndPanelScript levelEnd = Add<LevelEndPanelScript>(ui, "LevelEndPanel");
		ShopPanelScript shop = Add<ShopPanelScript>(ui, "ShopPanel");
		// Twenty-four prices. Describe numbers the items from 1 and reads the price at index n -
		// 1, so item 1 costs 0 and item 24 costs 1000.
		shop.itemPrices = new[] { 0, 100, 150, 150, 200, 200, 250, 250, 300, 300, 400, 400, 500, 500, 500, 500, 750, 750, 750, 750, 1000, 1000, 1000, 1000 };
		ContinuePanelScript cont = Add<ContinuePanelScript>(ui, "ContinuePanel");
		// Paying to continue subtracts this cost, and AnyValidOptions needs at least this many
		// tokens unless a video offer appears.
		cont.tokenCost = 20;
		// The label text is fixed here, so a later change to tokenCost would not show on it.
		Add<UILabel>(cont.gameObject, "CostLabel").text = "CONTINUE " + cont.tokenCost;
		DramemexGamesPanelScript games = Add<DramemexGamesPanelScript>(ui, "GamesPanel");
		// On its first opening the panel instantiates one item per product under this scroll
		// view's transform.
		games.scrollView = Add<UIScrollView>(games.gameObject, "ScrollView");
		// An inactive prefab; the panel activates each copy it makes.
		games.itemPrefab = GameItemPrefab();

		// The always-on HUD: games button, tutorial bar, token counter and score bar.
		GlobalPanelScript global = Add<GlobalPanelScript>(ui, "GlobalPanel");
		global.dramemexButton = Add<UITexture>(global.gameObject, "GamesButton", new Vector3(-440, 860, 0)).gameObject;
		global.notificationBadge = Go("Notification", global.dramemexButton);
		global.tutorialBar = Add<UIBarSliderScript>(global.gameObject, "TutorialBar");
		global.tutorialBar.onscreenPosition = new Vector3(0, -700, 0);
		// The chained assignment puts the bar at its offscreen position as well, so it starts
		// hidden below the screen.
		global.tutorialBar.offscreenPosition = global.tutorialBar.transform.localPosition = new Vector3(0, -1200, 0);
		Add<UIButton>(global.tutorialBar.gameObject, "TutorialButton");
		ValueAndChangeDisplayScript tokens = Add<ValueAndChangeDisplayScript>(global.gameObject, "TokenDisplay", new Vector3(0, 860, 0));
		tokens.valueLabel = Add<UILabel>(tokens.gameObject, "Value");
		tokens.changeLabel = Add<UILabel>(tokens.gameObject, "Change");
		UIBarSliderScript scoreBar = Add<UIBarSliderScript>(global.gameObject, "ScoreBar");
		scoreBar.onscreenPosition = new Vector3(0, 600, 0);
		scoreBar.offscreenPosition = new Vector3(0, 1200, 0);

		// Last: its Awake and Start use everything above.
		GameControllerScript gc = Go("GameController", root).AddComponent<GameControllerScript>();
		gc.titlescreenPanelScript = title;
		gc.ingamePanelScript = ingame;
		gc.levelEndPanelScript = levelEnd;
		gc.shopPanelScript = shop;
		gc.dramemexGamesPanelScript = games;
		gc.globalPanelScript = global;
		gc.continuePanelScript = cont;
		gc.alertPanelScript = alert;
		gc.nguiCamera = nguiCamera;
		gc.tokenDisplay = tokens;
		gc.scoreDisplay = scoreBar;
		// Both labels are children of the score bar, so they move with it; the result label sits
		// 120 units below.
		gc.scoreLabel = Add<UILabel>(scoreBar.gameObject, "ScoreLabel");
		gc.resultLabel = Add<UILabel>(scoreBar.gameObject, "ResultLabel", new Vector3(0, -120, 0));
		gc.titleBestLabel = titleBest;
		gc.backgroundSprite = background;
		gc.backgroundTextures = new[] { Art("Background1"), Art("Background2") };
		gc.mainFont = new Font { name = "MainFont" };
		// Activation wakes the scripts under the root. Anything that one of them reads in Awake
		// has to be assigned before this line.
		root.SetActive(true);
	}

	// One entry of the games menu (a prefab): banner, name, badges and installed icon.
	static GameObject GameItemPrefab()
	{
		GameObject item = Go("GameItem");
		item.AddComponent<UIDragScrollView>();
		GameItemScript g = item.AddComponent<GameItemScript>();
		g.itemSprite = Add<UITexture>(item, "Banner");
		g.itemNameLabel = Add<UILabel>(item, "Name");
		g.infoTextLabel = Add<UILabel>(item, "Info");
		g.tokenDisplay = Go("TokenBadge", item);
		g.notificationDisplay = Go("NotificationBadge", item);
		g.installedIcon = Go("InstalledIcon", item);
		return item;
	}
	#endregion

	#region Game scene
	static void BuildGameScene()
	{
		// As with the main scene, the root stays inactive until the end of the method.
		GameObject root = Go("GameScene");
		// The rig's tilt is set by CameraScript from the aspect; the camera looks straight down on
		// the board from above its centre.
		GameObject cameraRig = Go("CameraRig", root);
		Camera camera = Add<Camera>(cameraRig, "Main Camera", new Vector3(0, 20, 0));
		camera.gameObject.tag = "MainCamera";
		// A 90 degree tilt about x turns the camera to look down the y axis, from 20 units above
		// the board.
		camera.transform.localRotation = Quaternion.Euler(90, 0, 0);
		camera.orthographicSize = 8;
		CameraScript cameraScript = camera.gameObject.AddComponent<CameraScript>();

		GameObject board = Go("Grid", root);
		GridScript grid = board.AddComponent<GridScript>();
		// Seven columns by fifteen rows of 1.2-unit cells, a board of 8.4 by 18 units.
		grid.numCells = new IntVector2(7, 15);
		grid.cellSize = new Vector2(1.2f, 1.2f);
		grid.gridHeight = 1;
		board.AddComponent<SwipeDetectionScript>();
		GridControllerScript gc = board.AddComponent<GridControllerScript>();
		grid.floor = Wall(board, "Floor");
		grid.ceiling = Wall(board, "Ceiling");
		grid.leftWall = Wall(board, "LeftWall");
		grid.rightWall = Wall(board, "RightWall");
		grid.topWall = Wall(board, "TopWall");
		grid.bottomWall = Wall(board, "BottomWall");
		// A trigger reports contacts instead of blocking, so the bottom wall is handled by
		// BottomWallScript rather than bounced off.
		grid.bottomWall.GetComponent<BoxCollider>().isTrigger = true;
		grid.bottomWall.AddComponent<BottomWallScript>();
		grid.floorModel = Add<Renderer>(board, "FloorModel").gameObject;

		PaddleScript paddle = Add<PaddleScript>(board, "Paddle");
		// Set after Add, which gave the paddle the board's layer; the Paddle layer is the one that
		// ignores IgnorePaddle objects.
		paddle.gameObject.layer = LayerMask.NameToLayer("Paddle");
		paddle.character = Go("Character", paddle.gameObject);
		paddle.ballCountLabel = Add<UILabel>(paddle.gameObject, "BallCount");
		// The paddle pulls within 3 units at strength 20, stronger than the magnet tiles' 15.
		GravitySourceScript pull = paddle.gameObject.AddComponent<GravitySourceScript>();
		pull.radius = 3;
		pull.strength = 20;
		paddle.gameObject.AddComponent<SphereCollider>().radius = 0.5f;
		gc.paddle = paddle;
		gc.launchArrow = Add<LaunchArrowScript>(board, "LaunchArrow");
		Add<Renderer>(gc.launchArrow.gameObject, "ArrowModel");
		gc.centrePiece = Add<Renderer>(board, "CentrePiece").gameObject;

		// The title's ball: a spinning root with the ball on an arm.
		gc.introBallRoot = Go("IntroBall", board);
		RotateScript spin = gc.introBallRoot.AddComponent<RotateScript>();
		spin.axis = Vector3.up;
		spin.speed = 45;
		GameObject introBall = Go("Ball", gc.introBallRoot, "Pickup");
		// Set 3 units off the spinning root's axis, so the root's rotation carries the ball around
		// a circle.
		introBall.transform.localPosition = new Vector3(0, 1, -3);
		introBall.transform.localScale = Vector3.one * 2;
		// Kinematic, so physics does not move it and only the rotating root does.
		Ball(introBall).GetComponent<Rigidbody>().isKinematic = true;

		// Pools in GridEntityScript.EType order, at the board's origin (tiles move in pool space).
		gc.entityPools = new[]
		{
			Pool(board, BallPrefab(), 100),
			Pool(board, TokenPrefab(), 105),
			Pool(board, TilePrefab(GridEntityScript.EType.NormalTile), 105),
			Pool(board, TilePrefab(GridEntityScript.EType.SpinnerTile), 20),
			Pool(board, TilePrefab(GridEntityScript.EType.PyramidTile), 20),
			Pool(board, TilePrefab(GridEntityScript.EType.CylinderTile), 20),
			Pool(board, TilePrefab(GridEntityScript.EType.MagnetTile, 1, 15), 20),
			Pool(board, TilePrefab(GridEntityScript.EType.FanTile, 1, -15), 20),
			Pool(board, TilePrefab(GridEntityScript.EType.DiamondTile, 3), 20),
			Pool(board, TilePrefab(GridEntityScript.EType.SeedBombTile), 20),
			Pool(board, SpecialPrefab(), 20),
		};
		// Destruction effects get their own pool outside entityPools, which is indexed by entity
		// type.
		gc.destructionEffectPool = Pool(board, EffectPrefab("DestructionEffect"), 30);
		GameObject explode = EffectPrefab("SpecialExplode");
		// The explosion gets one child per special type, and ChildNodeEnablerScript can show one
		// of them and hide the rest.
		explode.AddComponent<ChildNodeEnablerScript>();
		Children(explode, typeof(SpecialScript.EType), 5);
		gc.specialExplodePool = Pool(board, explode, 10);

		// Progression and difficulty, per entity type (Ball, Token, Normal, Spinner, Pyramid,
		// Cylinder, Magnet, Fan, Diamond, SeedBomb, Special): each row from the second holds one
		// pickup ball and at least one normal tile; other types unlock as the rows climb.
		gc.entityTypeAvailableFrom = new[] { 2, 3, 1, 4, 6, 8, 5, 7, 10, 12, 4 };
		// With a minimum of 1 and a maximum of 1, each row holds exactly one ball; hard rows need
		// at least two normal tiles.
		gc.easyEntityTypePerRowMin = new[] { 1, 0, 1, 0, 0, 0, 0, 0, 0, 0, 0 };
		gc.hardEntityTypePerRowMin = new[] { 1, 0, 2, 0, 0, 0, 0, 0, 0, 0, 0 };
		gc.easyEntityTypePerRowMax = new[] { 1, 1, 6, 1, 1, 1, 1, 1, 1, 1, 1 };
		// Only the hard table allows two spinner, pyramid, cylinder, diamond or special entities
		// in one row.
		gc.hardEntityTypePerRowMax = new[] { 1, 1, 8, 2, 2, 2, 1, 1, 2, 1, 2 };
		gc.easyEntityTypeWeight = new[] { 0.2f, 0.2f, 1f, 0.3f, 0.3f, 0.3f, 0.2f, 0.2f, 0.2f, 0.15f, 0.3f };
		gc.hardEntityTypeWeight = new[] { 0.2f, 0.2f, 1f, 0.4f, 0.4f, 0.4f, 0.3f, 0.3f, 0.4f, 0.2f, 0.4f };
		// Index = number of entities in the row (up to one per column).
		gc.easyNumberOfEntitiesPerRowWeights = new[] { 0f, 0f, 1f, 1f, 0.8f, 0.4f, 0.2f, 0f };
		// Easy rows hold 2 to 6 entities, most likely 2 or 3; hard rows hold 2 to 7 and lean to 4
		// or 5.
		gc.hardNumberOfEntitiesPerRowWeights = new[] { 0f, 0f, 0.2f, 0.5f, 1f, 1f, 0.8f, 0.5f };
		// Top, Bottom, Both.
		gc.easySpawnDirectionWeights = new[] { 1f, 1f, 0.3f };
		// Hard play weights spawning at both ends as often as at either one.
		gc.hardSpawnDirectionWeights = new[] { 1f, 1f, 1f };
		gc.gameOverDistance = 0;
		gc.break100Sound = Clips("Break100")[0];
		gc.fireBallSound = Clips("FireBall")[0];
		// The feedback texts hang from the scene root, off the board; Describe prints their words
		// while they play.
		gc.wipeoutEffect = Feedback(root, "WIPEOUT");
		gc.awesomeEffect = Feedback(root, "AWESOME");

		GameSceneScript scene = Go("GameSceneController", root).AddComponent<GameSceneScript>();
		scene.gridController = gc;
		scene.gameCamera = cameraScript;
		scene.tutorialSprite = Art("Tutorial");
		scene.gameOverSound = Clips("GameOver")[0];

		// Tiles that hop on and off the title's board.
		IntroTile(root, new Vector3(-3, 0, 4.5f), Quaternion.identity);
		// The second tile sits at the mirrored position, turned 180 degrees.
		IntroTile(root, new Vector3(3, 0, -4.5f), Quaternion.Euler(0, 180, 0));
		root.SetActive(true);
	}

	static GameObject Wall(GameObject board, string name)
	{
		// The collider keeps its default size; only the object's name distinguishes one wall from
		// another.
		return Add<BoxCollider>(board, name).gameObject;
	}

	static ObjectPoolScript Pool(GameObject board, GameObject prefab, int size)
	{
		// Named after the prefab, for example "BallPool".
		ObjectPoolScript pool = Add<ObjectPoolScript>(board, prefab.name + "Pool");
		pool.prefab = prefab;
		pool.size = size;
		return pool;
	}

	static EffectControllerScript Feedback(GameObject root, string text)
	{
		EffectControllerScript effect = Add<EffectControllerScript>(root, text);
		// The text is a child label; EffectControllerScript hides its children in Awake and shows
		// them while it plays.
		Add<UILabel>(effect.gameObject, "Text").text = text;
		return effect;
	}

	static void IntroTile(GameObject root, Vector3 position, Quaternion rotation)
	{
		IntroTileControllerScript intro = Add<IntroTileControllerScript>(root, "IntroTile", position);
		intro.transform.localRotation = rotation;
		// A normal tile with health 3 on the Tile layer, outside the pools.
		GameObject tile = Go("Tile", intro.gameObject, "Tile");
		tile.AddComponent<MovementScript>();
		tile.AddComponent<GridEntityScript>().type = GridEntityScript.EType.NormalTile;
		tile.AddComponent<Renderer>();
		tile.AddComponent<TileScript>().health = 3;
	}

	// A ball: on the prefab and on the title's intro ball. Rolls on the floor plane without gravity.
	static BallScript Ball(GameObject go)
	{
		go.AddComponent<MovementScript>();
		// The layer is the caller's: Ball for the pool prefab, Pickup for the intro ball.
		GridEntityScript entity = go.AddComponent<GridEntityScript>();
		entity.type = GridEntityScript.EType.Ball;
		go.AddComponent<SphereCollider>().radius = 0.25f;
		// Gravity is off, so the ball stays on the floor plane.
		go.AddComponent<Rigidbody>().useGravity = false;
		Add<TrailRenderer>(go, "Trail");
		BallScript ball = go.AddComponent<BallScript>();
		// The same speed is used in the air and on the board.
		ball.speed = ball.speedInAir = 12;
		// Twenty-eight model children, named after BallScript.EBall.
		ball.models = Children(go, typeof(BallScript.EBall), 28);
		ball.ballPickupSound = Clips("BallPickup")[0];
		ball.seedExplodeSound = Clips("SeedExplode1", "SeedExplode2");
		return ball;
	}

	static GameObject BallPrefab()
	{
		// A parentless object, so the prefab is inactive and its pool's copies start inactive.
		GameObject go = Go("Ball", null, "Ball");
		Ball(go);
		return go;
	}

	static GameObject Entity(GridEntityScript.EType type, string layer)
	{
		// Named after the type, for example "NormalTile"; Pool adds "Pool" to this name.
		GameObject go = Go(type.ToString(), null, layer);
		go.AddComponent<MovementScript>();
		GridEntityScript entity = go.AddComponent<GridEntityScript>();
		entity.type = type;
		entity.jumpHeight = 1;
		return go;
	}

	static GameObject TokenPrefab()
	{
		GameObject go = Entity(GridEntityScript.EType.Token, "Pickup");
		go.AddComponent<CollectibleTokenScript>().collectSound = Clips("Token")[0];
		SphereCollider sphere = go.AddComponent<SphereCollider>();
		sphere.isTrigger = true;
		// A trigger, so the token never blocks a ball.
		sphere.radius = 0.4f;
		return go;
	}

	// A tile; gravity gives a GravitySourceScript of that strength (magnet pulls, fan pushes).
	static GameObject TilePrefab(GridEntityScript.EType type, float multiplier = 1, float gravity = 0)
	{
		GameObject go = Entity(type, "Tile");
		TileScript tile = go.AddComponent<TileScript>();
		// Only the diamond tile is given 3; every other tile keeps 1.
		tile.healthMultiplier = multiplier;
		tile.impactSound = Clips("Impact")[0];
		// 1.1 units a side, a little smaller than the 1.2-unit cell.
		go.AddComponent<BoxCollider>().size = Vector3.one * 1.1f;
		go.AddComponent<Renderer>();
		// Only the magnet (15) and the fan (-15) get a gravity source; both reach 3 units, like
		// the paddle's.
		if (gravity != 0)
		{
			GravitySourceScript source = go.AddComponent<GravitySourceScript>();
			source.radius = 3;
			source.strength = gravity;
		}
		return go;
	}

	static GameObject SpecialPrefab()
	{
		GameObject go = Entity(GridEntityScript.EType.Special, "Pickup");
		Rigidbody body = go.AddComponent<Rigidbody>();
		// Kinematic and without gravity, so the special stays in its cell and only its trigger
		// sphere reacts.
		body.isKinematic = true;
		body.useGravity = false;
		SphereCollider sphere = go.AddComponent<SphereCollider>();
		sphere.isTrigger = true;
		sphere.radius = 0.5f;
		SpecialScript special = go.AddComponent<SpecialScript>();
		special.visuals = Children(go, typeof(SpecialScript.EType), 5);
		// Five clips, one for each special type listed in Describe's cell legend, in that order.
		special.impactSound = Clips("Death", "Cannon", "Splitter", "Through", "Laser");
		// Active in the prefab so that its animators wake with the special.
		special.laserRoot = Go("Laser", go);
		special.laserRoot.AddComponent<Renderer>();
		special.laserRoot.AddComponent<ScaleAnimatorScript>();
		special.laserRoot.AddComponent<ColourAnimatorScript>();
		return go;
	}

	static GameObject EffectPrefab(string name)
	{
		GameObject go = Go(name);
		go.AddComponent<Renderer>();
		// Each effect lasts half a second.
		go.AddComponent<OneShotEffectScript>().duration = 0.5f;
		return go;
	}
	#endregion

	static void BuildConfigScene()
	{
		GameObject go = Go("ConfigCommon");
		ConfigCommonScript config = go.AddComponent<ConfigCommonScript>();
		// Only --skillz selects the Exclusive build; otherwise Skillz support is None.
		config.skillzSupport = options.skillz ? ConfigCommonScript.ESkillzSupport.Exclusive : ConfigCommonScript.ESkillzSupport.None;
		go.SetActive(true);
	}

	#region Player
	// A button can be tapped only while its panel is open on screen.
	static bool Shown(PanelScript panel)
	{
		// Panels that are opening or closing count as off screen.
		bool open = panel.GetPanelState() == PanelScript.EState.Open;
		if (!open)
		{
			System.Console.WriteLine("(that button is not on screen)");
		}
		return open;
	}

	/// <summary>
	/// A drag in viewport points: press, move over 10 frames, release, one more frame.
	/// </summary>
	public static void Drag(float x1, float y1, float x2, float y2)
	{
		// The button is held for 11 frames, at t = 0, 0.1 up to 1, so both ends of the drag are
		// sent. One more frame with the button up follows.
		for (int i = 0; i <= 10; i++)
		{
			float t = i / 10f;
			// Viewport points are fractions of the screen: x 0.25 on a 1080-pixel width gives 270
			// pixels.
			Input.mousePosition = new Vector3(Mathf.Lerp(x1, x2, t) * Screen.width, Mathf.Lerp(y1, y2, t) * Screen.height, 0);
			Input.SetMouseButton(0, true);
			Engine.Step(1f / 60);
		}
		Input.SetMouseButton(0, false);
		Engine.Step(1f / 60);
	}

	/// <summary>
	/// Does one typed command (see Program); false when the player quits.
	/// </summary>
	public static bool Do(string line)
	{
		// Repeated spaces are ignored; a blank line does nothing and keeps the loop running.
		string[] w = line.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0)
		{
			return true;
		}
		GameControllerScript gc = GameControllerScript.instance;
		// Invariant culture, so "0.5" parses the same in every locale.
		float F(int i) => float.Parse(w[i], System.Globalization.CultureInfo.InvariantCulture);
		// Commands that return directly run no extra frames; the ones that break out of the switch
		// run one more second (60 frames) so the game can react.
		switch (w[0])
		{
			case "wait":
				Run(F(1));
				return true;
			case "drag":
				Drag(F(1), F(2), F(3), F(4));
				return true;
			case "play":
				gc.StartGame(w.Length > 1 ? F(1) : 0);
				break;
			case "tutorial":
				gc.HideTutorial();
				break;
			case "continue":
				if (Shown(gc.continuePanelScript))
				{
					gc.continuePanelScript.OnContinuePressed();
				}
				break;
			case "decline":
				if (Shown(gc.continuePanelScript))
				{
					gc.continuePanelScript.OnDeclinePressed();
				}
				break;
			case "title":
				if (Shown(gc.levelEndPanelScript))
				{
					gc.SetState(EGameState.Title);
				}
				break;
			case "games":
				// Press and release the games button around the press handler, as a tap would.
				gc.globalPanelScript.OnPress(true);
				gc.OnDramemexPress();
				gc.globalPanelScript.OnPress(false);
				break;
			case "select":
				// The menu builds its items only on first opening, so before "games" there is no
				// item and the null check makes this do nothing.
				gc.dramemexGamesPanelScript.GetComponentInChildren<GameItemScript>()?.OnItemSelected();
				break;
			case "shop":
				if (Shown(gc.titlescreenPanelScript))
				{
					gc.PushState(EGameState.Shop);
				}
				break;
			case "buy":
				if (Shown(gc.shopPanelScript))
				{
					gc.shopPanelScript.SelectItem(int.Parse(w[1]));
				}
				break;
			case "back":
				if (Shown(gc.shopPanelScript))
				{
					gc.PopState();
				}
				break;
			case "escape":
				Input.PressKey(KeyCode.Escape);
				break;
			case "pause":
				// The app goes to the background: no frames run until resume.
				Engine.SendToAll("OnApplicationPause", true);
				// Returns without running frames, so the game stays paused until "resume" or
				// "wait".
				return true;
			case "resume":
				Engine.SendToAll("OnApplicationPause", false);
				break;
			case "quit":
				Engine.SendToAll("OnApplicationQuit");
				// False makes the console loop stop reading.
				return false;
			default:
				System.Console.WriteLine("unknown command: " + line);
				return true;
		}
		Run(1);
		return true;
	}
	#endregion

	/// <summary>
	/// What the screen shows: states, panel, labels, feedback and the board (top row first).
	/// </summary>
	public static string Describe()
	{
		GameControllerScript gc = GameControllerScript.instance;
		GridControllerScript grid = GameSceneScript.instance.gridController;
		// The first of these panels that is not closed is reported, so when two are open the
		// earlier one in this list wins.
		PanelScript panel = new PanelScript[] { gc.titlescreenPanelScript, gc.ingamePanelScript, gc.levelEndPanelScript, gc.shopPanelScript, gc.dramemexGamesPanelScript, gc.continuePanelScript }
			.FirstOrDefault(p => p.GetPanelState() != PanelScript.EState.Closed);
		StringBuilder s = new StringBuilder();
		s.AppendLine($"game {gc.GetState()} | scene {GameSceneScript.instance.GetState()} | grid {grid.GetState()} | panel {(panel ? panel.name + " " + panel.GetPanelState() : "none")} | timeScale {Time.timeScale} | fade {FadePanelScript.instance.state}"
			+ (grid.GetState() == GridControllerScript.EState.Launch ? $" | aim {grid.launchArrow.GetArrowDirection()}" : ""));
		// The score bar is on screen in play and at the level end, the best score on the title.
		if (gc.GetState() == EGameState.Ingame || gc.GetState() == EGameState.LevelEnd)
		{
			// The result shows only while its label is active, and the paddle's ball count is
			// shown too.
			s.Append($"score '{gc.scoreLabel.text}' | result '{(gc.resultLabel.gameObject.activeSelf ? gc.resultLabel.text : "")}' | paddle '{grid.paddle.ballCountLabel.text}' | ");
		}
		else if (gc.titlescreenPanelScript.gameObject.activeSelf)
		{
			s.Append($"'{gc.titleBestLabel.text}' | ");
		}
		s.Append($"tokens '{gc.tokenDisplay.valueLabel.text}' '{gc.tokenDisplay.changeLabel.text}'");
		ShopAlertButtonScript shopButton = gc.titlescreenPanelScript.GetComponentInChildren<ShopAlertButtonScript>();
		// The token and arrow are reported only when the title panel has a shop button.
		s.Append(shopButton && shopButton.token.activeSelf ? " | shop token" : "").Append(shopButton && shopButton.arrow.activeSelf ? " arrow" : "");
		s.Append(gc.globalPanelScript.notificationBadge.activeSelf ? " | games badge" : "");
		s.Append(grid.introBallRoot.activeSelf ? " | intro ball" : "");
		// The ball style: the intro ball's on the title, in play the launch (or first moving) ball's.
		BallScript styleBall = gc.GetState() == EGameState.Title ? grid.introBallRoot.GetComponentInChildren<BallScript>()
			: gc.GetState() == EGameState.Ingame ? grid.entityPools[(int)GridEntityScript.EType.Ball].GetAllActiveObjectsList().Select(o => o.GetComponent<BallScript>()).FirstOrDefault(b => b.state != BallScript.EState.Pickup)
			: null;
		// Nothing is written outside the title and play.
		s.AppendLine(styleBall ? " | ball " + styleBall.type : "");
		// The shop's items: owned ones, the active one (item 1 when none is set) and the prices of the rest.
		ShopPanelScript shop = gc.shopPanelScript;
		if (shop.GetPanelState() != PanelScript.EState.Closed)
		{
			// Item numbers run from 1 to the number of prices.
			int[] items = Enumerable.Range(1, shop.itemPrices.Length).ToArray();
			// Active item names start with "shopitem", so Substring(8) leaves the number:
			// "shopitem1" gives "1".
			s.AppendLine($"shop: tokens {SaveDataScript.instance.GetTokens()} | owned {string.Join(" ", items.Where(shop.IsOwned))} | active {(SaveDataScript.instance.GetActiveItem() ?? "shopitem1").Substring(8)}"
				+ $" | for sale {string.Join(" ", items.Where(n => !shop.IsOwned(n)).Select(n => n + ":" + shop.itemPrices[n - 1]))}");
		}
		if (gc.IsTutorialDisplayed())
		{
			s.AppendLine("TUTORIAL");
		}
		foreach (GameItemScript item in gc.dramemexGamesPanelScript.GetComponentsInChildren<GameItemScript>())
		{
			s.Append("game item: ").Append(item.itemNameLabel.gameObject.activeSelf ? item.itemNameLabel.text : "");
			s.Append(item.itemSprite.mainTexture ? $" banner {item.itemSprite.mainTexture.width}x{item.itemSprite.mainTexture.height}" : "");
			s.Append(item.tokenDisplay.activeSelf ? " | token badge" : "").Append(item.notificationDisplay.activeSelf ? " | badge" : "");
			s.Append(item.infoTextLabel.gameObject.activeSelf ? " | " + item.infoTextLabel.text : "");
			s.AppendLine(item.installedIcon.activeSelf ? " | installed" : "");
		}
		// The board, the feedback texts and the cells appear only in play.
		if (gc.GetState() != EGameState.Ingame)
		{
			return s.ToString();
		}
		if (grid.wipeoutEffect.IsPlaying())
		{
			s.AppendLine("WIPEOUT");
		}
		if (grid.awesomeEffect.IsPlaying())
		{
			s.AppendLine("AWESOME");
		}
		// Cells: tile health (m magnet, f fan, d diamond, s seed bomb), B pickup ball, T token,
		// S special with its type's initial (Death, Cannon, Splitter, Through, Laser), P paddle,
		// o a moving ball.
		GridScript g = grid.grid;
		string[,] cells = new string[g.numCells.x, g.numCells.y];
		// The paddle is placed first; a moving ball never replaces it, but a tile or pickup in the
		// same cell does.
		cells[grid.paddlePosition.x, grid.paddlePosition.y] = "P";
		// Moving balls are mapped to cells by their offset from the centre of cell (0, 0).
		Vector3 zero = g.GetCellPosition(new IntVector2(0, 0));
		foreach (GameObject obj in grid.entityPools.SelectMany(p => p.GetAllActiveObjectsList()))
		{
			GridEntityScript e = obj.GetComponent<GridEntityScript>();
			BallScript ball = obj.GetComponent<BallScript>();
			TileScript tile = obj.GetComponent<TileScript>();
			SpecialScript special = obj.GetComponent<SpecialScript>();
			IntVector2 c = e.gridCell;
			// The string is indexed by the type's number: types 0 to 5 give a space, which Trim
			// drops, and 6 to 9 give m, f, d and s. A magnet tile with health 3 therefore shows
			// "3m", and a normal tile just "3".
			string text = tile ? tile.health + "      mfds"[(int)e.type].ToString().Trim()
				: special ? "S" + special.type.ToString()[0]
				: e.type == GridEntityScript.EType.Token ? "T" : "B";
			if (ball && ball.state != BallScript.EState.Pickup)
			{
				Vector3 p = obj.transform.position - zero;
				// Rounding to the nearest cell: an x offset of 2.9 gives 2.9 / 1.2 = 2.42, which
				// rounds to column 2.
				c = new IntVector2(Mathf.RoundToInt(p.x / g.cellSize.x), Mathf.RoundToInt(p.z / g.cellSize.y));
				// A moving ball outside the board or on a cell that is already filled is not
				// drawn; the ball pool comes first, so the ball pools's pickups and moving balls
				// are placed before tokens and tiles.
				if (c.x < 0 || c.y < 0 || c.x >= g.numCells.x || c.y >= g.numCells.y || cells[c.x, c.y] != null)
				{
					continue;
				}
				text = "o";
			}
			// Written without checking, so a later entity overwrites an earlier one in the same
			// cell.
			cells[c.x, c.y] = text;
		}
		// The top row is printed first, so row 0 is at the bottom, with each cell padded to four
		// characters.
		for (int y = g.numCells.y - 1; y >= 0; y--)
		{
			for (int x = 0; x < g.numCells.x; x++)
			{
				s.Append((cells[x, y] ?? ".").PadLeft(4));
			}
			s.AppendLine();
		}
		return s.ToString();
	}
}
