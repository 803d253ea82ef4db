using UnityEngine;

/// <summary>
/// An NGUI panel that opens and closes over transitionTime of unscaled time (the shop and the
/// games menu run at timeScale 0). Its object is active unless the panel is Closed.
/// </summary>
public class PanelScript : MonoBehaviour
{
	public enum EState
	{
		Closed,
		Opening,
		Open,
		Closing
	}

	public float transitionTime = 0.25f;

	// Closed before Awake, so a panel built inactive reports Closed before it ever woke.
	EState state = EState.Closed;
	float timer;

	/// <summary>
	/// A panel built active hides itself here; one built inactive wakes in Open, already Opening.
	/// </summary>
	protected virtual void Awake()
	{
		if(state == EState.Closed)
		{
			gameObject.SetActive(false);
		}
	}

	void Update()
	{
		if(state == EState.Opening || state == EState.Closing)
		{
			timer += Time.unscaledDeltaTime;
			if(timer >= transitionTime)
			{
				if(state == EState.Opening)
				{
					state = EState.Open;
				}
				else
				{
					state = EState.Closed;
					gameObject.SetActive(false);
				}
			}
		}
	}

	/// <summary>
	/// The object is activated here, since a closed panel's own Update does not run.
	/// </summary>
	public virtual void Open()
	{
		state = EState.Opening;
		timer = 0f;
		gameObject.SetActive(true);
	}

	public void Close()
	{
		state = EState.Closing;
		timer = 0f;
	}

	public EState GetPanelState()
	{
		return state;
	}
}
