using UnityEngine;

/// <summary>
/// A feedback text (WIPEOUT, AWESOME): Play shows its children for duration seconds.
/// </summary>
public class EffectControllerScript : MonoBehaviour {

	public float duration = 1.5f;

	private float timer;
	private bool playing;

	void Awake () {
		ShowChildren(false);
	}

	void Update () {
		if (playing && (timer -= Time.deltaTime) <= 0)
			Stop();
	}

	public void Play()
	{
		timer = duration;
		playing = true;
		ShowChildren(true);
	}

	public void Stop()
	{
		playing = false;
		ShowChildren(false);
	}

	public bool IsPlaying()
	{
		return playing;
	}

	void ShowChildren(bool show)
	{
		for (int i = 0; i < transform.childCount; i++)
			transform.GetChild(i).gameObject.SetActive(show);
	}
}
