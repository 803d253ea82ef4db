/*
 * Checks the grid's rules on a booted game by clearing the board, placing pieces on chosen cells,
 * then playing rounds and inspecting the grid's state. Pieces gathers the active pooled entities
 * that sit on the board, Clear releases them, and Place puts one back on a cell. Round aims,
 * releases the moving balls so the round ends, and waits for the next row; RoundEnd then waits
 * until the grid is either aiming again or in Death. Each test boots its own game through Play and
 * starts a round before it changes the board.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using EType = GridEntityScript.EType;
using GState = GridControllerScript.EState;

public class GridRuleTests
{
	static GridControllerScript Grid => Play.Grid;

	static bool Ball(GameObject o, BallScript.EState state)
	{
		return o.GetComponent<BallScript>().state == state;
	}

	static bool Moving(GameObject o)
	{
		return Ball(o, BallScript.EState.Moving);
	}

	// Every piece on the board: all but balls that are not pickups.
	static List<GridEntityScript> Pieces()
	{
		// Unlike FlowTests, every pool is read here; a ball counts only in the Pickup state, so
		// balls in any other state are left out.
		return Grid.entityPools.SelectMany(p => p.GetAllActiveObjectsList()).Where(o => !o.GetComponent<BallScript>() || Ball(o, BallScript.EState.Pickup)).Select(o => o.GetComponent<GridEntityScript>()).ToList();
	}

	static void Clear()
	{
		Pieces().ForEach(e => e.Release());
	}

	// As GridControllerScript.CreateEntity does, snapped onto the cell.
	static GridEntityScript Place(EType type, int x, int y)
	{
		ObjectPoolScript pool = Grid.entityPools[(int)type];
		GameObject obj = pool.GetFreeObject(false);
		GridEntityScript e = obj.GetComponent<GridEntityScript>();
		// Balls are made pickups so Pieces will count them; tiles and specials (a Death special
		// here) go through their own Reset, and any other type uses the base Reset.
		if (type == EType.Ball)
		{
			obj.GetComponent<BallScript>().Reset(Grid, pool);
			obj.GetComponent<BallScript>().MakePickup();
		}
		else if (obj.GetComponent<TileScript>())
		{
			obj.GetComponent<TileScript>().Reset(Grid, pool, 5, -1, false);
		}
		else if (obj.GetComponent<SpecialScript>())
		{
			obj.GetComponent<SpecialScript>().Reset(Grid, pool, SpecialScript.EType.Death);
		}
		else
		{
			e.Reset(Grid, pool);
		}
		e.SetGridCell(new IntVector2(x, y), Vector3.forward);
		return e;
	}

	// Aims and fires; the ball is caught at once, so the round ends and the next row is created.
	static void Round()
	{
		// Releasing every moving ball counts as catching it, so no tile is hit before the drop;
		// the one-second waits fail the test if firing or row creation stalls.
		Scenes.Drag(0.5f, 0.5f, 0.5f, 0.3f);
		Play.Until(() => Play.Active(EType.Ball).Any(Moving), 1);
		Play.Active(EType.Ball).Where(Moving).ToList().ForEach(b => b.GetComponent<GridEntityScript>().Release());
		Play.Until(() => Grid.GetState() == GState.CreateEntities, 1);
	}

	static GState RoundEnd()
	{
		Round();
		// Both Launch and Death end the drop phase; callers check which one was reached.
		Play.Until(() => Grid.GetState() == GState.Launch || Grid.GetState() == GState.Death, 5);
		return Grid.GetState();
	}

	/// <summary>CreateNewEntities: unlock levels, per-row maxima, row health, all special types, edge cells, seed bomb cells.</summary>
	[Fact]
	public void RowsSpawnByTheRules()
	{
		Play.Boot();
		int fan = (int)EType.FanTile, special = (int)EType.Special;
		// Indexed by entity type: the row health a type needs before it may spawn; the loop below
		// checks each fresh piece against it.
		Grid.entityTypeAvailableFrom = new[] { 2, 1, 1, 1, 1, 1, 1, 6, 1, 1, 1 };
		// All weight sits on the last entry, so every row draws the same count in both the easy
		// and hard tables.
		Grid.easyNumberOfEntitiesPerRowWeights = Grid.hardNumberOfEntitiesPerRowWeights = new[] { 0, 0, 0, 0, 0, 0, 0, 1f };
		foreach (int[] max in new[] { Grid.easyEntityTypePerRowMax, Grid.hardEntityTypePerRowMax })
		{
			// Capping specials at 2 at both ends makes the interpolated limit for them 2 at any
			// difficulty.
			max[special] = 2;
		}
		foreach (float[] w in new[] { Grid.easyEntityTypeWeight, Grid.hardEntityTypeWeight })
		{
			// Raised weights make these types likely enough to appear within the ten rows checked
			// at the end.
			w[fan] = w[special] = 3;
			w[(int)EType.DiamondTile] = w[(int)EType.SeedBombTile] = 1;
		}
		Play.StartRound();
		var seen = new HashSet<EType>();
		var specials = new HashSet<SpecialScript.EType>();
		IntVector2 paddle = Grid.paddlePosition;
		int top = Grid.grid.numCells.y - 1;
		for (int row = 0; row < 10; row++)
		{
			Clear();
			// One blocker on the bottom row and one on the top row; fresh pieces must never share
			// their cells.
			var blocked = new[] { Place(EType.NormalTile, 1, 0), Place(EType.NormalTile, 5, top) };
			Round();
			// By now newTileHealth has already moved on, so the row just made used one less: in
			// FlowTests it reads 3 while new tiles have 2.
			int health = Grid.newTileHealth - 1;
			float d = GameSceneScript.instance.Difficulty();
			List<GridEntityScript> fresh = Pieces().Except(blocked).ToList();
			Assert.NotEmpty(fresh);
			var cells = fresh.Select(e => e.gridCell).ToList();
			Assert.Equal(cells.Count, cells.Distinct().Count());
			Assert.DoesNotContain(blocked[0].gridCell, cells);
			Assert.DoesNotContain(blocked[1].gridCell, cells);
			foreach (GridEntityScript e in fresh)
			{
				int t = (int)e.type;
				seen.Add(e.type);
				Assert.True(Grid.entityTypeAvailableFrom[t] <= health, e.type + " at health " + health);
				// The per-type limit is interpolated by difficulty and rounded: easy 1, hard 3 at
				// d 0.5 gives 2.
				Assert.True(fresh.Count(o => o.type == e.type) <= Mathf.RoundToInt(Mathf.Lerp(Grid.easyEntityTypePerRowMax[t], Grid.hardEntityTypePerRowMax[t], d)), e.type + " over its max");
				IntVector2 c = e.gridCell;
				if (e.type == EType.SeedBombTile)
				{
					// Seed bombs stay off both edge rows and more than one column and one row away
					// from the paddle.
					Assert.True(c.y != 0 && c.y != top && Mathf.Abs(c.x - paddle.x) > 1 && Mathf.Abs(c.y - paddle.y) > 1, "seed bomb at " + c.x + "," + c.y);
				}
				else
				{
					Assert.True(c.y == 0 || c.y == top, e.type + " at row " + c.y);
				}
				TileScript tile = e.GetComponent<TileScript>();
				if (tile)
				{
					// Tile health is row health times its multiplier, rounded: health 4 with
					// multiplier 1.5 gives 6.
					Assert.Equal(Mathf.RoundToInt(health * tile.healthMultiplier), tile.health);
				}
				if (e.GetComponent<SpecialScript>())
				{
					specials.Add(e.GetComponent<SpecialScript>().type);
				}
			}
			Play.Until(() => Grid.GetState() == GState.Launch, 5);
		}
		Assert.True(specials.Count > 1, "specials spawned: " + string.Join(",", specials));
		Assert.Contains(EType.FanTile, seen);
		Assert.Contains(EType.DiamondTile, seen);
		Assert.Contains(EType.SeedBombTile, seen);
	}

	/// <summary>MoveToDestination: one step toward the paddle on the wider gap (vertical on a tie), the other axis when blocked, else stay (never off the paddle's column or row); cellsOccupied follows.</summary>
	[Fact]
	public void PiecesHopOneCellTowardThePaddle()
	{
		Play.Boot();
		Play.StartRound();
		Clear();
		// These five tiles are blockers that force the hops below onto the other axis or keep them
		// in place.
		Place(EType.NormalTile, 5, 3);
		Place(EType.NormalTile, 5, 6);
		Place(EType.NormalTile, 0, 1);
		Place(EType.NormalTile, 1, 0);
		Place(EType.NormalTile, 3, 5);
		// Example: (5,2) prefers the vertical step to (5,3), which is taken, so it moves sideways
		// to (4,2); (0,0) finds both (0,1) and (1,0) taken and stays.
		var hops = new (GridEntityScript e, IntVector2 from, IntVector2 to)[]
		{
			(Place(EType.NormalTile, 3, 12), new IntVector2(3, 12), new IntVector2(3, 11)),
			(Place(EType.Token, 0, 8), new IntVector2(0, 8), new IntVector2(1, 8)),
			(Place(EType.Special, 1, 5), new IntVector2(1, 5), new IntVector2(1, 6)),
			(Place(EType.NormalTile, 5, 2), new IntVector2(5, 2), new IntVector2(4, 2)),
			(Place(EType.Ball, 6, 6), new IntVector2(6, 6), new IntVector2(6, 7)),
			(Place(EType.NormalTile, 0, 0), new IntVector2(0, 0), new IntVector2(0, 0)),
			(Place(EType.NormalTile, 3, 4), new IntVector2(3, 4), new IntVector2(3, 4)),
		};
		foreach (var h in hops)
		{
			// Occupancy changes at once, before any movement: the destination is marked and the
			// source freed unless the piece stays.
			h.e.MoveToDestination(Grid.paddlePosition, 0);
			Assert.Equal(h.to, h.e.destCell);
			Assert.True(Grid.cellsOccupied[h.to.x, h.to.y]);
			Assert.Equal(h.from.Equals(h.to), Grid.cellsOccupied[h.from.x, h.from.y]);
		}
		// Once all movement stops, each gridCell must equal its destination and cellsOccupied must
		// match the pieces exactly.
		Play.Until(() => !Pieces().Any(e => e.GetComponent<MovementScript>().moving), 1);
		Assert.All(hops, h => Assert.Equal(h.to, h.e.gridCell));
		List<IntVector2> cells = Pieces().Select(e => e.gridCell).ToList();
		for (int x = 0; x < Grid.grid.numCells.x; x++)
		{
			for (int y = 0; y < Grid.grid.numCells.y; y++)
			{
				Assert.Equal(cells.Contains(new IntVector2(x, y)), Grid.cellsOccupied[x, y]);
			}
		}
	}

	/// <summary>CheckForGameOver after DropTiles: a tile hopping beside the paddle plays on; one landing on its cell tiles the paddle and ends the game.</summary>
	[Fact]
	public void TileOnThePaddleEndsTheGame()
	{
		Play.Boot();
		Play.StartRound();
		Clear();
		// The first drop leaves this tile beside the paddle so play goes on; the second lands it
		// on the paddle's cell, which tiles the paddle before Death.
		Place(EType.NormalTile, 3, 9);
		Assert.Equal(GState.Launch, RoundEnd());
		Round();
		Play.Until(() => Grid.paddle.state == PaddleScript.EState.Tiled, 1);
		Play.Until(() => Grid.GetState() == GState.Death, 5);
	}

	/// <summary>CullPickups before each drop: a token, special or pickup ball beside the paddle goes (the ball counted as caught) instead of ending the game; one a cell further stays.</summary>
	[Fact]
	public void PickupsBesideThePaddleAreCulled()
	{
		Play.Boot();
		Play.StartRound();
		Clear();
		// These three sit beside the paddle; the far token is one cell further and must survive
		// the cull.
		var near = new[] { Place(EType.Token, 4, 8), Place(EType.Special, 2, 7), Place(EType.Ball, 3, 6) };
		GridEntityScript far = Place(EType.Token, 5, 7);
		Assert.Equal(GState.Launch, RoundEnd());
		Assert.All(near, e => Assert.False(e.gameObject.activeSelf));
		Assert.True(far.gameObject.activeSelf);
		// The culled pickup ball counts as caught, so the paddle's count becomes 2; the short run
		// lets the label update.
		Scenes.Run(0.1f);
		Assert.Equal("2", Grid.paddle.ballCountLabel.text);
	}

	/// <summary>ContinueGame (paying on the continue panel): pieces within rowsToClearOnContinue of the paddle go, those beyond stay.</summary>
	[Fact]
	public void ContinueClearsRoundThePaddle()
	{
		Play.Boot();
		SaveDataScript.instance.SetTokens(100);
		Play.StartRound();
		Clear();
		// A tile beside the paddle lands on it in the first drop, and with 100 tokens the continue
		// panel opens.
		Place(EType.NormalTile, 3, 8);
		Assert.Equal(GState.Death, RoundEnd());
		Play.Until(() => Play.Game.continuePanelScript.GetPanelState() == PanelScript.EState.Open, 10);
		// The board is rebuilt while the panel is open so the clearing acts on known cells.
		Clear();
		var near = new[] { Place(EType.NormalTile, 0, 4), Place(EType.Token, 6, 10), Place(EType.Special, 2, 8) };
		var far = new[] { Place(EType.NormalTile, 3, 11), Place(EType.Token, 0, 3), Place(EType.Special, 6, 14) };
		Scenes.Do("continue");
		Assert.Equal(GState.Launch, Grid.GetState());
		Assert.All(near, e => Assert.False(e.gameObject.activeSelf));
		Assert.All(far, e => Assert.True(e.gameObject.activeSelf));
	}
}
