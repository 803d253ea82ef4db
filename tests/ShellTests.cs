using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

public class ShellTests
{
	static GameControllerScript Game => Play.Game;

	// A config like the shipped one, expiring days from today, with the banners beside it.
	static string Config(int days)
	{
		string dir = Directory.CreateTempSubdirectory("game-config").FullName;
		Directory.CreateDirectory(Path.Combine(dir, "banners"));
		File.Copy(Path.Combine(AppContext.BaseDirectory, "Config", "banners", "banner1.png"), Path.Combine(dir, "banners", "banner1.png"));
		string path = Path.Combine(dir, "config.json");
		File.WriteAllText(path, "{\"adInterval\":3,\"tokenMultiplier\":2,\"bannersOnFirstPlay\":false,\"expires\":\"" + DateTime.Today.AddDays(days).ToString("yyyy-MM-dd")
			+ "\",\"products\":[{\"bannername\":\"One\",\"bannerimage\":\"banner1.png\",\"installed\":true,\"tokenmultiplier\":2,\"link\":\"https://example.com/one\"},"
			+ "{\"bannername\":\"Two\",\"bannerimage\":\"banner1.png\",\"installed\":false,\"bannerinfotext\":\"NEW\",\"link\":\"https://example.com/two\"}]}");
		return path;
	}

	static int Counter(string name)
	{
		return (int)typeof(GameControllerScript).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game);
	}

	/// <summary>The games button freezes play and lists the products (badges only from an in-date config); select opens the link; again returns.</summary>
	[Theory]
	[InlineData(1)]
	[InlineData(-1)]
	public void GamesMenuListsProductsAndReturns(int days)
	{
		Scenes.Boot(new Options { save = Directory.CreateTempSubdirectory("game-test").FullName, seed = 1, config = Config(days) });
		Scenes.Run(2);
		Scenes.Do("play");
		Assert.True(Game.globalPanelScript.notificationBadge.activeSelf);
		Scenes.Do("games");
		Assert.Equal(EGameState.DramemexGames, Game.GetState());
		Assert.Equal(PanelScript.EState.Open, Game.dramemexGamesPanelScript.GetPanelState());
		Assert.Equal(0f, Time.timeScale);
		Assert.False(Game.globalPanelScript.notificationBadge.activeSelf);
		GameItemScript[] items = Game.dramemexGamesPanelScript.GetComponentsInChildren<GameItemScript>();
		Assert.Equal(2, items.Length);
		bool inDate = days > 0;
		foreach (GameItemScript item in items)
		{
			Assert.Equal(64, item.itemSprite.mainTexture.width);
			Assert.Equal(32, item.itemSprite.mainTexture.height);
		}
		Assert.Equal(new[] { inDate, true, false, false }, new[] { items[0].tokenDisplay.activeSelf, items[0].installedIcon.activeSelf, items[0].notificationDisplay.activeSelf, items[0].infoTextLabel.gameObject.activeSelf });
		Assert.Equal(new[] { false, false, inDate, inDate }, new[] { items[1].tokenDisplay.activeSelf, items[1].installedIcon.activeSelf, items[1].notificationDisplay.activeSelf, items[1].infoTextLabel.gameObject.activeSelf });
		Scenes.Do("select");
		Assert.Equal("https://example.com/one", Application.lastOpenedURL);
		Scenes.Do("games");
		Assert.Equal(EGameState.Ingame, Game.GetState());
		Assert.Equal(1f, Time.timeScale);
	}

	/// <summary>The shop opens over the title frozen and goes back; its button's token and arrow follow what the tokens afford.</summary>
	[Fact]
	public void ShopOpensFrozenAndButtonShowsWhenAffordable()
	{
		Play.Boot();
		Scenes.Do("shop");
		Assert.Equal(EGameState.Shop, Game.GetState());
		Assert.Equal(PanelScript.EState.Open, Game.shopPanelScript.GetPanelState());
		Assert.Equal(0f, Time.timeScale);
		Scenes.Do("back");
		Assert.Equal(EGameState.Title, Game.GetState());
		Assert.Equal(PanelScript.EState.Open, Game.titlescreenPanelScript.GetPanelState());
		Assert.Equal(1f, Time.timeScale);
		ShopAlertButtonScript button = Game.titlescreenPanelScript.GetComponentInChildren<ShopAlertButtonScript>();
		Assert.False(button.token.activeSelf);
		SaveDataScript.instance.SetTokens(100);
		Scenes.Run(0.1f);
		Assert.True(button.token.activeSelf && button.arrow.activeSelf);
		SaveDataScript.instance.SetTokens(99);
		Scenes.Run(0.1f);
		Assert.False(button.token.activeSelf || button.arrow.activeSelf);
	}

	/// <summary>A timed match ends when its time is up, with nothing at the paddle.</summary>
	[Fact]
	public void TimedMatchEndsWhenTimeIsUp()
	{
		Play.Boot();
		Scenes.Do("play 2");
		Assert.Equal(EGameState.Ingame, Game.GetState());
		Game.HideTutorial();
		Play.Until(() => Game.GetState() == EGameState.LevelEnd, 1.2f);
		Assert.Equal(GameSceneBaseScript.EState.End, GameSceneScript.instance.GetState());
	}

	/// <summary>Skillz-exclusive: no tokens or continue, score sent as it changes, tournament finished, next match from the level end.</summary>
	[Fact]
	public void SkillzModeReportsScoreAndRunsMatches()
	{
		Play.Boot(skillz: true);
		SaveDataScript.instance.SetTokens(100);
		Game.AwardTokens(5, "NEW");
		Assert.Equal(100, SaveDataScript.instance.GetTokens());
		Play.StartRound();
		Assert.True(GameSceneScript.instance.Score() > 0);
		Assert.Equal(GameSceneScript.instance.Score(), SkillzWrapperScript.instance.playerScore);
		Assert.False(SkillzWrapperScript.instance.tournamentFinished);
		GameSceneScript.instance.SetGameOver();
		Play.Until(() => Game.levelEndPanelScript.GetPanelState() == PanelScript.EState.Open, 3);
		Assert.Equal(PanelScript.EState.Closed, Game.continuePanelScript.GetPanelState());
		Assert.True(SkillzWrapperScript.instance.tournamentFinished);
		Scenes.Do("play");
		Assert.Equal(EGameState.Ingame, Game.GetState());
	}

	/// <summary>The screen aspect (the start's --screen) sets the camera's orthographic size and its rig's tilt.</summary>
	[Fact]
	public void CameraFollowsAspect()
	{
		Scenes.Boot(new Options { save = Directory.CreateTempSubdirectory("game-test").FullName, width = 1440 });
		Scenes.Run(1);
		CameraScript cam = GameSceneScript.instance.gameCamera;
		Assert.Equal(7.4f, cam.GetComponent<Camera>().orthographicSize, 3);
		Assert.True(cam.transform.parent.localRotation == Quaternion.AngleAxis(-30, Vector3.right));
		Screen.width = 1080;
		Engine.Step(1f / 60);
		Assert.Equal(8f, cam.GetComponent<Camera>().orthographicSize, 3);
		Assert.True(cam.transform.parent.localRotation == Quaternion.AngleAxis(-20, Vector3.right));
	}

	/// <summary>Escape quits from the title, not while playing.</summary>
	[Fact]
	public void EscapeQuitsOnlyOnTitle()
	{
		Play.Boot();
		Scenes.Do("play");
		Scenes.Do("escape");
		Assert.False(Application.quitRequested);
		GameSceneScript.instance.GamePrematureEnd();
		Play.Until(() => Game.levelEndPanelScript.GetPanelState() == PanelScript.EState.Open, 2);
		Scenes.Do("title");
		Assert.Equal(PanelScript.EState.Open, Game.titlescreenPanelScript.GetPanelState());
		Scenes.Do("escape");
		Assert.True(Application.quitRequested);
	}

	/// <summary>Ad intervals and continue options: a due video with none ready forces the interstitial and restarts the video count; tokens pay for a continue.</summary>
	[Fact]
	public void AdIntervalsAndContinueOptions()
	{
		Play.Boot();
		Assert.False(Game.ShouldVideoAdOptionAppear());
		Assert.Equal((3, 4), (Counter("playsTillNextVideoAd"), Counter("playsTillNextInterstitialAd")));
		for (int i = 0; i < 3; i++)
		{
			Scenes.Do("play 0.1");
			Scenes.Do("title");
		}
		Assert.Equal((0, 1), (Counter("playsTillNextVideoAd"), Counter("playsTillNextInterstitialAd")));
		Assert.False(Game.continuePanelScript.AnyValidOptions());
		Assert.Equal((3, 0), (Counter("playsTillNextVideoAd"), Counter("playsTillNextInterstitialAd")));
		SaveDataScript.instance.SetTokens(19);
		Assert.False(Game.continuePanelScript.AnyValidOptions());
		SaveDataScript.instance.SetTokens(20);
		Assert.True(Game.continuePanelScript.AnyValidOptions());
		Game.ResetAdIntervalCounters();
		Assert.Equal((3, 4), (Counter("playsTillNextVideoAd"), Counter("playsTillNextInterstitialAd")));
	}

	/// <summary>Awarded tokens are scaled by the config multiplier; shown at once without a display update, counted up with its text in play.</summary>
	[Fact]
	public void AwardTokensScaleAndShow()
	{
		Play.Boot();
		Game.AwardTokens(5, "x", false);
		Assert.Equal(10, SaveDataScript.instance.GetTokens());
		Assert.Equal("10", Game.tokenDisplay.valueLabel.text);
		Scenes.Do("play");
		Game.AwardTokens(3, "WIPEOUT");
		Assert.Equal(16, SaveDataScript.instance.GetTokens());
		Scenes.Run(1);
		Assert.Equal("16", Game.tokenDisplay.valueLabel.text);
		Assert.Equal("+6 WIPEOUT", Game.tokenDisplay.changeLabel.text);
	}

	/// <summary>Play takes input only in a running round: not while the games button is held, frozen or under an alert.</summary>
	[Fact]
	public void GameInteractiveOnlyWhenPlaying()
	{
		Play.Boot();
		Assert.False(Game.IsGameInteractive());
		Play.StartRound();
		Assert.True(Game.IsGameInteractive());
		Game.globalPanelScript.OnPress(true);
		Assert.False(Game.IsGameInteractive());
		Game.globalPanelScript.OnPress(false);
		Game.SetTimeScale(0);
		Assert.False(Game.IsGameInteractive());
		Game.SetTimeScale(1);
		AlertPanelScript.instance.state = AlertPanelScript.EState.On;
		Assert.False(Game.IsGameInteractive());
		AlertPanelScript.instance.state = AlertPanelScript.EState.Off;
		Assert.True(Game.IsGameInteractive());
	}

	/// <summary>Pushed states return through the stack in order; popping an empty stack does nothing.</summary>
	[Fact]
	public void StateStackReturnsInOrder()
	{
		Play.Boot();
		Game.PushState(EGameState.Shop);
		Game.PushState(EGameState.DramemexGames);
		Assert.True(Game.IsStateInStack(EGameState.Title));
		Game.PopState();
		Assert.Equal(EGameState.Shop, Game.GetState());
		Assert.Equal(0f, Time.timeScale);
		Game.PopState();
		Assert.Equal(EGameState.Title, Game.GetState());
		Assert.Equal(1f, Time.timeScale);
		Game.PopState();
		Assert.Equal(EGameState.Title, Game.GetState());
		Assert.False(Game.IsStateInStack(EGameState.Shop));
	}
}
