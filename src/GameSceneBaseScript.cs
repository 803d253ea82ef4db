using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Base for game scenes, holding the scene state and no-op defaults for scoring, game over and shop
/// hooks that a scene can override.
/// </summary>
public class GameSceneBaseScript : MonoBehaviour
{
	public enum EState
	{
		Invalid,
		Setup,
		IntroOnStart,
		Intro,
		Start,
		Normal,
		End
	}
	
	protected EState state;
	
	// Use this for initialization
	void Start(){}
	
	// Update is called once per frame
	void Update(){}

	
	public virtual void SetState(EState newState){}

	public EState GetState(){return state;}

	public virtual int Score(){return 0;}
	
	public virtual bool IsGameOver(){return false;}

	public virtual bool IsClearingUp(){return false;}

	public virtual void ShopItemActive(string itemID){}

	public virtual void GamePrematureEnd()
	{
		// Switches to End only once, so calling this on every frame has no further effect.
		if(state!=EState.End)
		{
			SetState(EState.End);
		}
	}

	public virtual void SetSkillzParams(Dictionary<string, string> parameters)
	{
	}

}
