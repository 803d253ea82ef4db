using UnityEngine;

/// <summary>
/// The full-screen cover: On covers at once, FadeOff fades out over fadeTime of unscaled time and
/// ends Off. Its object stays active.
/// </summary>
public class FadePanelScript : MonoBehaviour
{
	public enum EState
	{
		Off,
		On,
		FadeOff
	}

	public float fadeTime = 0.5f;

	float timer;

	public static FadePanelScript instance { get; private set; }

	public EState state { get; private set; }

	void Awake()
	{
		instance = this;
	}

	void Update()
	{
		if(state == EState.FadeOff)
		{
			timer += Time.unscaledDeltaTime;
			if(timer >= fadeTime)
			{
				state = EState.Off;
			}
		}
	}

	public void SetState(EState newState)
	{
		timer = 0f;
		state = newState;
	}
}
