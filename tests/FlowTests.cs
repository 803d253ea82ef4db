using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using EGrid = GridControllerScript.EState;
using EScene = GameSceneBaseScript.EState;

/// <summary>
/// The game's main flow, played through the host's scenes.
/// </summary>
public class FlowTests
{
	static GameSceneScript Scene => GameSceneScript.instance;

	// Boots with the given starting ball count (read by the grid's Reset on the title).
	static void Boot(int balls)
	{
		Scenes.Boot(new Options { save = Directory.CreateTempSubdirectory("game-test").FullName, seed = 1 });
		Play.Grid.startNumBalls = balls;
		Scenes.Run(2);
	}

	// Drags down the screen (aims at the top wall, so the ball comes back to the paddle) at each aim
	// until the game leaves play: a tile has reached the paddle's cell.
	static void Lose()
	{
		for (int i = 0; i < 30 && Play.Game.GetState() == EGameState.Ingame; i++)
		{
			Scenes.Drag(0.5f, 0.5f, 0.5f, 0.4f);
			Play.Until(() => Play.Grid.GetState() == EGrid.Launch || Play.Game.GetState() != EGameState.Ingame, 20);
		}
		Assert.Equal(EGameState.LevelEnd, Play.Game.GetState());
	}

	static List<GridEntityScript> Pieces()
	{
		return Play.Grid.entityPools.Skip(1).SelectMany(p => p.GetAllActiveObjectsList()).Select(o => o.GetComponent<GridEntityScript>()).ToList();
	}

	static int Reach(IntVector2 cell)
	{
		IntVector2 d = Play.Grid.paddlePosition - cell;
		return Mathf.Max(Mathf.Abs(d.x), Mathf.Abs(d.y));
	}

	static void Same(Vector3 expected, Vector3 actual)
	{
		Assert.True((expected - actual).magnitude < 1e-3f, $"{expected} != {actual}");
	}

	static bool Open(PanelScript panel)
	{
		return panel.GetPanelState() == PanelScript.EState.Open;
	}

	/// <summary>Loading covers the screen, then the title opens with the stored best and the intro ball.</summary>
	[Fact]
	public void BootShowsTitle()
	{
		Scenes.Boot(new Options { save = Directory.CreateTempSubdirectory("game-test").FullName, seed = 1 });
		SaveDataScript.instance.SetScore(7);
		Engine.Step(1f / 60);
		Assert.Equal(EGameState.Title, Play.Game.GetState());
		Assert.Equal(FadePanelScript.EState.On, FadePanelScript.instance.state);
		Scenes.Run(2);
		Assert.True(Open(Play.Game.titlescreenPanelScript));
		Assert.Equal(FadePanelScript.EState.Off, FadePanelScript.instance.state);
		Assert.Equal("BEST 7", Play.Game.titleBestLabel.text);
		Assert.Equal(EScene.IntroOnStart, Scene.GetState());
		Assert.True(Play.Grid.introBallRoot.activeSelf);
		Assert.True(Play.Grid.introBallRoot.GetComponent<RotateScript>().enabled);
	}

	/// <summary>Play shows the tutorial, holds the countdown until it is hidden, drops a row and aims.</summary>
	[Fact]
	public void PlayStartsRound()
	{
		Play.Boot();
		Scenes.Do("play");
		Assert.Equal(EGameState.Ingame, Play.Game.GetState());
		Assert.True(Play.Game.IsTutorialDisplayed());
		UIBarSliderScript bar = Play.Game.globalPanelScript.tutorialBar;
		Assert.Equal(bar.onscreenPosition, bar.transform.localPosition);
		Scenes.Run(1);
		Assert.Equal(EScene.Start, Scene.GetState());
		Scenes.Drag(0.5f, 0.5f, 0.5f, 0.4f);
		Assert.Equal(EGrid.Launch, Play.Grid.GetState());
		Scenes.Do("tutorial");
		Assert.False(Play.Game.IsTutorialDisplayed());
		Assert.Equal(bar.offscreenPosition, bar.transform.localPosition);
		Assert.Equal(EScene.Normal, Scene.GetState());
		Assert.Equal(EGrid.Launch, Play.Grid.GetState());
		Assert.True(Play.Grid.launchArrow.gameObject.activeSelf);
		List<GridEntityScript> row = Pieces();
		Assert.NotEmpty(row);
		Assert.All(row, p => Assert.Contains(p.gridCell.y, new[] { 1, Play.Grid.grid.numCells.y - 2 }));
		Assert.All(row, p => Assert.Equal(1, p.GetComponent<TileScript>().health));
	}

	/// <summary>A drag turns arrow and paddle against the drag; release fires numBalls balls launchInterval apart.</summary>
	[Fact]
	public void DragAimsAndReleaseFires()
	{
		Boot(5);
		Play.StartRound();
		Assert.Equal("5", Play.Grid.paddle.ballCountLabel.text);
		Scenes.Drag(0.5f, 0.5f, 0.6f, 0.5f);
		Same(Vector3.left, Play.Grid.launchArrow.GetArrowDirection());
		Same(Vector3.left, Play.Grid.paddle.character.transform.forward);
		Assert.Equal(EGrid.Play, Play.Grid.GetState());
		HashSet<GameObject> seen = new HashSet<GameObject>();
		List<float> times = new List<float>();
		for (int i = 0; i < 60; i++)
		{
			Engine.Step(1f / 60);
			foreach (GameObject go in Play.Active(GridEntityScript.EType.Ball))
			{
				BallScript ball = go.GetComponent<BallScript>();
				if (ball.state == BallScript.EState.Moving && seen.Add(go))
				{
					times.Add(Time.time);
					Same(Vector3.left, ball.rBody.velocity.normalized);
				}
			}
		}
		Assert.Equal(5, times.Count);
		for (int i = 1; i < times.Count; i++)
		{
			Assert.InRange(times[i] - times[i - 1], Play.Grid.launchInterval - 1e-3f, Play.Grid.launchInterval + 2f / 60 + 1e-3f);
		}
	}

	/// <summary>Hits take one point each, broken tiles leave an effect, AWESOME and WIPEOUT (with tokens) show, the score rises.</summary>
	[Fact]
	public void BallsBreakTiles()
	{
		Boot(5);
		GridControllerScript grid = Play.Grid;
		grid.launchInterval = 1;
		grid.tilesForAwesome = 2;
		Play.StartRound();
		Assert.Equal("1", Play.Game.scoreLabel.text);
		foreach (GridEntityScript piece in Pieces())
		{
			piece.Release();
		}
		ObjectPoolScript pool = grid.entityPools[(int)GridEntityScript.EType.NormalTile];
		TileScript[] tiles = new[] { (5, 1), (4, 1), (2, 2) }.Select(c =>
		{
			TileScript tile = pool.GetFreeObject().GetComponent<TileScript>();
			tile.Reset(grid, pool, c.Item2, 0, false);
			tile.GetComponent<GridEntityScript>().SetGridCell(new IntVector2(3, c.Item1), Vector3.forward);
			return tile;
		}).ToArray();
		Scenes.Drag(0.5f, 0.5f, 0.5f, 0.6f);
		List<int> health = new List<int> { 2 };
		int awesomeWith = -1;
		bool effect = false;
		for (int i = 0; i < 600 && !grid.wipeoutEffect.IsPlaying(); i++)
		{
			Assert.Equal(EGrid.Play, grid.GetState());
			Engine.Step(1f / 60);
			if (tiles[2].health != health.Last())
			{
				health.Add(tiles[2].health);
			}
			effect |= tiles[0].GetState() == TileScript.EState.Dying && pool.GetAllActiveObjectsList().Count == 3 && grid.destructionEffectPool.GetAllActiveObjectsList().Count == 1;
			if (awesomeWith < 0 && grid.awesomeEffect.IsPlaying())
			{
				awesomeWith = pool.GetAllActiveObjectsList().Count;
			}
		}
		Assert.True(grid.wipeoutEffect.IsPlaying());
		Assert.Equal(new[] { 2, 1, 0 }, health);
		Assert.True(effect);
		Assert.Equal(1, awesomeWith);
		Assert.Equal(grid.tokensForWipeout, Play.Active(GridEntityScript.EType.Token).Count);
		Play.Until(() => grid.GetState() == EGrid.Launch, 10);
		Assert.Equal("2", Play.Game.scoreLabel.text);
	}

	/// <summary>Caught balls end the round, a stronger row comes, pieces hop; a tile on the paddle's cell ends the game in slow motion with the result, and the level end counts the game's tokens once.</summary>
	[Theory]
	[InlineData(0, "NEW RECORD", 9)]
	[InlineData(20, "BEST 20", 20)]
	public void GameEndsWhenPieceReachesPaddle(int best, string result, int stored)
	{
		Play.Boot();
		SaveDataScript.instance.SetScore(best);
		Play.StartRound();
		Play.Game.AwardTokens(1, "BONUS");
		Dictionary<GridEntityScript, IntVector2> before = Pieces().ToDictionary(p => p, p => p.gridCell);
		Scenes.Drag(0.5f, 0.5f, 0.5f, 0.4f);
		Vector3 last = Vector3.one * 100;
		for (int i = 0; i < 600 && Play.Grid.GetState() == EGrid.Play; i++)
		{
			Engine.Step(1f / 60);
			foreach (GameObject go in Play.Active(GridEntityScript.EType.Ball).Where(b => b.GetComponent<BallScript>().state == BallScript.EState.Moving))
			{
				last = go.transform.position;
			}
		}
		Assert.InRange((last - Play.Grid.paddle.transform.position).magnitude, 0, 1);
		Play.Until(() => Play.Grid.GetState() == EGrid.Launch, 10);
		Assert.Equal(3, Play.Grid.newTileHealth);
		foreach (GridEntityScript piece in Pieces())
		{
			if (before.TryGetValue(piece, out IntVector2 from))
			{
				IntVector2 step = piece.gridCell - from, d = Play.Grid.paddlePosition - from;
				Assert.Equal(1, Mathf.Abs(step.x) + Mathf.Abs(step.y));
				Assert.True(step.x * d.x + step.y * d.y > 0);
			}
			else
			{
				Assert.Equal(2, piece.GetComponent<TileScript>()?.health ?? 2);
			}
		}
		Lose();
		Assert.Contains(Pieces(), p => p.GetComponent<TileScript>() && Reach(p.gridCell) == 0);
		Assert.Equal(EScene.End, Scene.GetState());
		Assert.Equal(0.1f, Time.timeScale);
		Play.Until(() => Open(Play.Game.levelEndPanelScript), 2);
		Assert.Equal(result, Play.Game.resultLabel.text);
		Assert.Equal(stored, SaveDataScript.instance.GetScore());
		Assert.Equal(Scene.Score(), SocialControllerScript.instance.latestScore);
		Assert.Equal(result == "NEW RECORD" ? Scene.Score() : 0, SocialControllerScript.instance.bestScore);
		ValueAndChangeDisplayScript tokens = Play.Game.tokenDisplay;
		Assert.Equal("+2 NEW", tokens.changeLabel.text);
		Scenes.Run(3);
		Assert.Equal(("2", ""), (tokens.valueLabel.text, tokens.changeLabel.text));
	}

	/// <summary>With tokens a loss offers one paid continue that clears round the paddle; a second loss and a decline go to the level end.</summary>
	[Fact]
	public void ContinueOfferedOncePerGame()
	{
		Play.Boot();
		GameControllerScript game = Play.Game;
		SaveDataScript.instance.SetTokens(50);
		Play.StartRound();
		Lose();
		Play.Until(() => Open(game.continuePanelScript), 2);
		Assert.Equal(0, SocialControllerScript.instance.latestScore);
		List<GridEntityScript> pieces = Pieces();
		Assert.Contains(pieces, p => Reach(p.gridCell) <= Play.Grid.rowsToClearOnContinue);
		Assert.Contains(pieces, p => Reach(p.gridCell) > Play.Grid.rowsToClearOnContinue);
		Scenes.Do("continue");
		Assert.Equal(30, SaveDataScript.instance.GetTokens());
		Assert.Equal(EGameState.Ingame, game.GetState());
		Assert.Equal(EGrid.Launch, Play.Grid.GetState());
		Assert.Equal(pieces.Where(p => Reach(p.gridCell) > Play.Grid.rowsToClearOnContinue), Pieces());
		Lose();
		Play.Until(() => Open(game.levelEndPanelScript), 2);
		Assert.Equal(PanelScript.EState.Closed, game.continuePanelScript.GetPanelState());
		Scenes.Do("title");
		Scenes.Do("play");
		Play.Until(() => Play.Grid.GetState() == EGrid.Launch, 5);
		Lose();
		Play.Until(() => Open(game.continuePanelScript), 2);
		Assert.NotEqual(Scene.Score(), SocialControllerScript.instance.latestScore);
		Scenes.Do("decline");
		Play.Until(() => Open(game.levelEndPanelScript), 2);
		Assert.Equal(30, SaveDataScript.instance.GetTokens());
		Assert.Equal(Scene.Score(), SocialControllerScript.instance.latestScore);
	}

	/// <summary>Back to the title with the new best, and a new game starts from a fresh score.</summary>
	[Fact]
	public void TitleThenPlayAgain()
	{
		Play.Boot();
		Play.StartRound();
		Lose();
		Play.Until(() => Open(Play.Game.levelEndPanelScript), 2);
		int score = Scene.Score();
		Assert.True(score > 1);
		Scenes.Do("title");
		Assert.Equal(EGameState.Title, Play.Game.GetState());
		Assert.True(Open(Play.Game.titlescreenPanelScript));
		Assert.Equal("BEST " + score, Play.Game.titleBestLabel.text);
		// The session's play count is kept: later title visits use Intro, not IntroOnStart. The
		// interstitial countdown (private, and the ad stand-in keeps no record) cannot be seen.
		Assert.Equal(EScene.Intro, Scene.GetState());
		Scenes.Do("play");
		Assert.Equal(EGameState.Ingame, Play.Game.GetState());
		Assert.False(Play.Game.IsTutorialDisplayed());
		Play.Until(() => Play.Grid.GetState() == EGrid.Launch, 5);
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal(1, Scene.Score());
		Assert.All(Pieces(), p => Assert.Equal(1, p.GetComponent<TileScript>().health));
	}
}
