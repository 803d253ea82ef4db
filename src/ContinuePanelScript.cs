using UnityEngine;

public class ContinuePanelScript : PanelScript
{
	public int tokenCost = 20;

	/// <summary>
	/// A video ad offer (which restarts the video interval) or enough tokens to pay.
	/// </summary>
	public bool AnyValidOptions()
	{
		if(GameControllerScript.instance.ShouldVideoAdOptionAppear())
		{
			GameControllerScript.instance.OfferedVideoOption();
			return true;
		}
		return SaveDataScript.instance.GetTokens() >= tokenCost;
	}

	public void OnContinuePressed()
	{
		SaveDataScript.instance.SetTokens(SaveDataScript.instance.GetTokens() - tokenCost);
		GameControllerScript.instance.ModifyTokensBeforePlay(-tokenCost);
		GameControllerScript.instance.ContinueGame();
	}

	public void OnDeclinePressed()
	{
		GameControllerScript.instance.EndGame();
	}
}
