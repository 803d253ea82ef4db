using UnityEngine;

public class LevelEndPanelScript : PanelScript
{
	bool roundFinished = false;

	public void GameOverPreLevelEnd()
	{
		roundFinished = true;
	}

	/// <summary>
	/// The new best is saved once the panel opens, after GameControllerScript has compared the
	/// score with the stored best, so NEW RECORD still shows.
	/// </summary>
	public override void Open()
	{
		base.Open();
		if(roundFinished)
		{
			roundFinished = false;
			int score = GameSceneScript.instance.Score();
			if(score > SaveDataScript.instance.GetScore())
			{
				SaveDataScript.instance.SetScore(score);
			}
		}
	}
}
