using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using EType = GridEntityScript.EType;
using EBall = BallScript.EBall;
using SType = SpecialScript.EType;

public class BoardTests
{
	static GridControllerScript Grid => Play.Grid;

	static void Start()
	{
		Play.Boot();
		Play.StartRound();
	}

	// Pulls back straight down the screen: the balls go up column 3 from the paddle at (3, 7).
	static void Fire()
	{
		Scenes.Drag(0.5f, 0.5f, 0.5f, 0.4f);
	}

	static T Place<T>(EType type, int x, int y, int health = 1, SType special = SType.Death, int axis = 0) where T : Component
	{
		ObjectPoolScript pool = Grid.entityPools[(int)type];
		GameObject go = pool.GetFreeObject(false);
		GridEntityScript e = go.GetComponent<GridEntityScript>();
		if (type == EType.Ball)
		{
			BallScript ball = go.GetComponent<BallScript>();
			ball.Reset(Grid, pool);
			ball.transform.SetParent(Grid.grid.transform);
			ball.MakePickup();
		}
		else if (type == EType.Special)
		{
			go.GetComponent<SpecialScript>().Reset(Grid, pool, special, axis);
		}
		else if (type == EType.Token)
		{
			e.Reset(Grid, pool);
		}
		else
		{
			go.GetComponent<TileScript>().Reset(Grid, pool, health, axis, false);
		}
		e.SetGridCell(new IntVector2(x, y), Vector3.back);
		return go.GetComponent<T>();
	}

	static List<BallScript> Moving()
	{
		return Play.Active(EType.Ball).Select(g => g.GetComponent<BallScript>()).Where(b => b.state == BallScript.EState.Moving).ToList();
	}

	static void NextAim()
	{
		Play.Until(() => Grid.GetState() == GridControllerScript.EState.Launch, 15);
	}

	/// <summary>A pickup ball hit by a ball flies off and adds a ball; a token pays 1 × the config multiplier.</summary>
	[Fact]
	public void PickupBallAddsBallAndTokenPaysMultiplier()
	{
		Start();
		BallScript pickup = Place<BallScript>(EType.Ball, 3, 9);
		GameObject token = Place<CollectibleTokenScript>(EType.Token, 3, 11).gameObject;
		Fire();
		Play.Until(() => pickup.state == BallScript.EState.Moving && !token.activeSelf, 1);
		Assert.Equal(2, SaveDataScript.instance.GetTokens());
		NextAim();
		Assert.Equal("2", Grid.paddle.ballCountLabel.text);
	}

	/// <summary>Death releases the ball; a used special goes when the next row comes, an unused one stays.</summary>
	[Fact]
	public void DeathEndsBallAndUsedSpecialsGoAtNextRow()
	{
		Start();
		SpecialScript death = Place<SpecialScript>(EType.Special, 3, 9);
		SpecialScript unused = Place<SpecialScript>(EType.Special, 0, 11, special: SType.Splitter);
		Fire();
		Play.Until(() => death.hitLastRound && Moving().Count == 0, 1);
		NextAim();
		Assert.DoesNotContain(death.gameObject, Play.Active(EType.Special));
		Assert.Contains(unused.gameObject, Play.Active(EType.Special));
	}

	/// <summary>A Splitter splits a regular ball into two moving balls 60° apart.</summary>
	[Fact]
	public void SplitterSplitsBall()
	{
		Start();
		Place<SpecialScript>(EType.Special, 3, 9, special: SType.Splitter);
		Fire();
		Play.Until(() => Moving().Count == 2, 1);
		List<BallScript> balls = Moving();
		Assert.Equal(new[] { EBall.Standard, EBall.Splitter }, balls.Select(b => b.type));
		Assert.Equal(60, Vector3.Angle(balls[0].rBody.velocity, balls[1].rBody.velocity), 1);
	}

	/// <summary>A Cannon fires two Cannon balls in opposite directions.</summary>
	[Fact]
	public void CannonFiresBothWays()
	{
		Start();
		Place<SpecialScript>(EType.Special, 3, 9, special: SType.Cannon, axis: 1);
		Fire();
		Play.Until(() => Moving().Count == 3, 1);
		BallScript[] cannon = Moving().Where(b => b.type == EBall.Cannon).ToArray();
		Assert.Equal(2, cannon.Length);
		Assert.Equal(180, Vector3.Angle(cannon[0].rBody.velocity, cannon[1].rBody.velocity), 1);
	}

	/// <summary>Through makes a regular ball pass the paddle once, then it is a normal ball again.</summary>
	[Fact]
	public void ThroughBallPassesPaddleOnce()
	{
		Start();
		Place<SpecialScript>(EType.Special, 3, 11, special: SType.Through);
		Fire();
		Play.Until(() => Moving().Count == 1 && Moving()[0].ignorePaddle, 1);
		BallScript ball = Moving()[0];
		Assert.Equal(LayerMask.NameToLayer("IgnorePaddle"), ball.gameObject.layer);
		float below = Grid.paddle.transform.position.z - 3.5f;
		Play.Until(() => ball.transform.position.z < below || !ball.gameObject.activeSelf, 3);
		Assert.True(ball.gameObject.activeSelf);
		Assert.False(ball.ignorePaddle);
		Assert.Equal(LayerMask.NameToLayer("Ball"), ball.gameObject.layer);
	}

	/// <summary>A Laser hits every tile in its row (axis 1, 3) or its column (axis 0, 2).</summary>
	[Theory]
	[InlineData(1)]
	[InlineData(2)]
	public void LaserHitsItsRowOrColumn(int axis)
	{
		Start();
		SpecialScript laser = Place<SpecialScript>(EType.Special, 3, 9, special: SType.Laser, axis: axis);
		TileScript row = Place<TileScript>(EType.NormalTile, 0, 9, 5);
		TileScript column = Place<TileScript>(EType.NormalTile, 3, 12, 5);
		Fire();
		Play.Until(() => laser.hitLastRound, 1);
		Assert.Equal(axis % 2 == 1 ? 4 : 5, row.health);
		Assert.Equal(axis % 2 == 1 ? 5 : 4, column.health);
	}

	/// <summary>During play a magnet tile pulls a passing ball toward it, a fan pushes it away.</summary>
	[Theory]
	[InlineData(EType.MagnetTile, 1)]
	[InlineData(EType.FanTile, -1)]
	public void MagnetPullsAndFanPushes(EType type, int side)
	{
		Start();
		Place<TileScript>(type, 5, 10, 50);
		Fire();
		float z = Grid.grid.GetCellPosition(new IntVector2(3, 10)).z;
		Play.Until(() => Moving().Count == 1 && Moving()[0].transform.localPosition.z > z, 1);
		Assert.Equal(side, System.Math.Sign(Moving()[0].rBody.velocity.x));
	}

	/// <summary>The paddle's own pull reaches a ball that has left the start zone once a physics step, not once a gravity pool.</summary>
	[Fact]
	public void PaddlePullsEachBallOnce()
	{
		Start();
		Fire();
		Play.Until(() => Moving().Count == 1 && Moving()[0].leftStartZone, 1);
		BallScript ball = Moving()[0];
		Vector3 paddle = Grid.paddle.transform.position;
		ball.rBody.position = new Vector3(paddle.x + 1.5f, ball.rBody.position.y, paddle.z);
		Vector3 v = ball.rBody.velocity, force;
		Grid.paddle.GetComponent<GravitySourceScript>().CalculateInfluence(ball.rBody.position, out force);
		Engine.Step(Time.fixedDeltaTime);
		Vector3 pulled = v + force * Time.fixedDeltaTime;
		pulled.y = v.y = 0;
		Assert.Equal((pulled.normalized * v.magnitude).x, ball.rBody.velocity.x, 3);
	}

	/// <summary>A seed bomb tile breaking throws four Seed balls that burst after their life.</summary>
	[Fact]
	public void SeedBombThrowsSeedsThatBurst()
	{
		Start();
		Place<TileScript>(EType.SeedBombTile, 3, 10);
		Fire();
		System.Func<int> seeds = () => Moving().Count(b => b.type == EBall.Seed);
		Play.Until(() => seeds() == 4, 1);
		Play.Until(() => seeds() == 0, 3);
	}

	/// <summary>A spawned tile's health is multiplied (diamond × 3); a loaded one keeps the saved value.</summary>
	[Fact]
	public void TileHealthMultipliedUnlessLoaded()
	{
		Play.Boot();
		ObjectPoolScript pool = Grid.entityPools[(int)EType.DiamondTile];
		TileScript tile = pool.GetFreeObject(false).GetComponent<TileScript>();
		tile.Reset(Grid, pool, 4, -1, false);
		Assert.Equal(12, tile.health);
		tile.Reset(Grid, pool, 4, -1, true);
		Assert.Equal(4, tile.health);
	}

	// The pieces on the board (type, cell, tile health), without the ball waiting at the paddle.
	static string Board()
	{
		return string.Join(" ", Grid.entityPools.SelectMany(p => p.GetAllActiveObjectsList())
			.Where(g => g.GetComponent<BallScript>()?.state != BallScript.EState.Static)
			.Select(g => (e: g.GetComponent<GridEntityScript>(), t: g.GetComponent<TileScript>()))
			.Select(p => $"{p.e.type}{p.e.gridCell.x},{p.e.gridCell.y}:{p.t?.health}").OrderBy(s => s));
	}

	/// <summary>Pausing in play saves the board of the last aim; the next start restores it and the ball count.</summary>
	[Fact]
	public void PauseSavesBoardOfLastAimAndNextStartRestoresIt()
	{
		Start();
		Grid.CollectedBall();
		Place<TileScript>(EType.NormalTile, 3, 11, 9);
		Fire();
		NextAim();
		string board = Board();
		Assert.Contains("NormalTile3,10:7", board);
		Fire();
		Scenes.Run(0.5f);
		Scenes.Do("pause");
		string save = Application.persistentDataPath;
		Assert.True(File.Exists(Path.Combine(save, "gamesave.dat")));
		Play.Boot(save);
		Play.StartRound();
		Assert.Equal(board, Board());
		Assert.Equal("2", Grid.paddle.ballCountLabel.text);
	}

	/// <summary>After a lost game pausing deletes the save.</summary>
	[Fact]
	public void LostGameDropsTheSave()
	{
		Start();
		Fire();
		NextAim();
		Scenes.Do("pause");
		string file = Path.Combine(Application.persistentDataPath, "gamesave.dat");
		Assert.True(File.Exists(file));
		Place<TileScript>(EType.NormalTile, 2, 7, 50);
		Fire();
		Play.Until(() => Grid.GetState() == GridControllerScript.EState.Death, 10);
		Scenes.Do("pause");
		Assert.False(File.Exists(file));
	}

	/// <summary>A save is restored only when its version is 1 and it holds balls (GridControllerScript.Reset).</summary>
	[Theory]
	[InlineData(1, 3, true)]
	[InlineData(2, 3, false)]
	[InlineData(1, 0, false)]
	public void SaveRestoredOnlyWhenValid(int version, int balls, bool restored)
	{
		string save = Play.Boot();
		BoardItem tile = new BoardItem { position = new IntVector2(3, 10), health = 9, type = EType.NormalTile };
		SerializeDataScript.SerializeData("gamesave.dat", new GameSave { version = version, newTileHealth = 5, numBalls = balls, items = new List<BoardItem> { tile } });
		Play.Boot(save);
		Play.StartRound();
		Assert.Equal(restored, Board().Contains("NormalTile3,10:9"));
		Assert.Equal(restored ? "3" : "1", Grid.paddle.ballCountLabel.text);
	}

	/// <summary>An item bought in the shop is paid, owned and active, and after back every ball wears its style; too few tokens buy nothing, owned items are free and no longer count as affordable; all survive a restart.</summary>
	[Fact]
	public void ShopItemBoughtStylesEveryBall()
	{
		string save = Play.Boot();
		SaveDataScript.instance.SetTokens(350);
		Scenes.Do("buy 2");
		Assert.Equal(350, SaveDataScript.instance.GetTokens());
		Scenes.Do("shop");
		Scenes.Do("buy 2");
		Scenes.Do("buy 3");
		Scenes.Do("buy 24");
		Assert.Equal(100, SaveDataScript.instance.GetTokens());
		Assert.False(Play.Game.shopPanelScript.CanIAffordToBuySomething());
		Scenes.Do("back");
		for (int boot = 0; boot < 2; boot++)
		{
			IEnumerable<BallScript> balls = Grid.entityPools[(int)EType.Ball].GetAllObjects().Select(g => g.GetComponent<BallScript>())
				.Append(Grid.introBallRoot.GetComponentInChildren<BallScript>(true));
			foreach (BallScript ball in balls)
			{
				Assert.Equal(new[] { (int)EBall.EyeEye }, Enumerable.Range(0, ball.models.Length).Where(i => ball.models[i].activeSelf));
			}
			Play.Boot(save);
		}
		Scenes.Do("shop");
		Scenes.Do("buy 2");
		Assert.Equal(100, SaveDataScript.instance.GetTokens());
		Assert.Equal("shopitem2", SaveDataScript.instance.GetActiveItem());
	}

	static BallScript Shoot(int x, int y, EBall style)
	{
		ObjectPoolScript pool = Grid.entityPools[(int)EType.Ball];
		BallScript ball = pool.GetFreeObject(false).GetComponent<BallScript>();
		ball.Reset(Grid, pool);
		ball.transform.SetParent(Grid.grid.transform);
		ball.SetLocalPosition(Grid.grid.GetCellPosition(new IntVector2(x, y)));
		ball.Launch(Vector3.forward);
		ball.SetBall(style);
		return ball;
	}

	/// <summary>Rule: SetBall sets layer, paddle passing, destroy on impact and regularity per style; pickups stay on Pickup.</summary>
	[Theory]
	[InlineData(EBall.EyeEye, false, "Ball", false, false, true)]
	[InlineData(EBall.EyeEye, true, "Pickup", false, false, true)]
	[InlineData(EBall.Splitter, false, "Ball", false, false, false)]
	[InlineData(EBall.Seed, false, "IgnorePaddle", true, false, false)]
	[InlineData(EBall.Cannon, false, "IgnorePaddle", true, true, false)]
	[InlineData(EBall.Through, false, "IgnorePaddle", true, false, true)]
	public void SetBallRulesPerStyle(EBall style, bool pickup, string layer, bool ignorePaddle, bool destroy, bool regular)
	{
		Play.Boot();
		BallScript ball = Shoot(3, 3, EBall.Cannon);
		if (pickup)
		{
			ball.MakePickup();
		}
		ball.SetBall(style);
		Assert.Equal(LayerMask.NameToLayer(layer), ball.gameObject.layer);
		Assert.Equal((ignorePaddle, destroy, regular), (ball.ignorePaddle, ball.destroyOnImpact, ball.isRegularBall));
	}

	/// <summary>Rule: Death takes any ball; Cannon ignores cannon balls, Splitter and Through non-regular balls, Through a Through ball.</summary>
	[Theory]
	[InlineData(SType.Death, EBall.Cannon, true)]
	[InlineData(SType.Cannon, EBall.Cannon, false)]
	[InlineData(SType.Splitter, EBall.Seed, false)]
	[InlineData(SType.Through, EBall.Cannon, false)]
	[InlineData(SType.Through, EBall.Through, false)]
	public void SpecialsActOnlyOnTheirBalls(SType type, EBall style, bool acts)
	{
		Play.Boot();
		SpecialScript special = Place<SpecialScript>(EType.Special, 3, 10, special: type);
		Shoot(3, 8, style);
		Scenes.Run(0.4f);
		Assert.Equal(acts, special.hitLastRound);
		Assert.Equal(acts ? new EBall[0] : new[] { style }, Moving().Select(b => b.type));
	}
}
