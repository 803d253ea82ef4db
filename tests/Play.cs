using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// One engine per process: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the game as the host joins it: boots its scenes in a fresh save folder, taps and waits.
/// </summary>
static class Play
{
	public static GameControllerScript Game => GameControllerScript.instance;
	public static GridControllerScript Grid => GameSceneScript.instance.gridController;

	/// <summary>
	/// Boots to the title (2 s of frames) with a fixed seed; returns the save folder.
	/// </summary>
	public static string Boot(string save = null, bool skillz = false)
	{
		save = save ?? Directory.CreateTempSubdirectory("game-test").FullName;
		Scenes.Boot(new Options { save = save, seed = 1, skillz = skillz });
		Scenes.Run(2);
		return save;
	}

	/// <summary>
	/// From the title to the first aim: play, tap the tutorial away, wait for the row to drop.
	/// </summary>
	public static void StartRound()
	{
		Scenes.Do("play");
		Scenes.Do("tutorial");
		Until(() => Grid.GetState() == GridControllerScript.EState.Launch, 10);
	}

	/// <summary>
	/// Runs frames until done() holds, failing after the given seconds.
	/// </summary>
	public static void Until(Func<bool> done, float seconds)
	{
		for (int i = 0; i < seconds * 60 && !done(); i++)
		{
			Engine.Step(1f / 60);
		}
		Assert.True(done());
	}

	public static List<GameObject> Active(GridEntityScript.EType type)
	{
		return Grid.entityPools[(int)type].GetAllActiveObjectsList();
	}
}
