using UnityEngine;

/// <summary>
/// A short colour flash: its renderer turns flashColour and fades back to rest over duration.
/// </summary>
public class ColourAnimatorScript : MonoBehaviour {

	public float duration = 0.2f;
	public Color flashColour = Color.white;

	private Material material;
	private Color restColour;
	private float timer;

	void Awake () {
		material = GetComponentInChildren<Renderer>(true).material;
		restColour = material.color;
	}

	void Update () {
		if (timer <= 0)
			return;
		if ((timer -= Time.deltaTime) <= 0)
			Stop();
		else
			material.color = Color.Lerp(restColour, flashColour, timer / duration);
	}

	public void Play()
	{
		timer = duration;
	}

	public void Stop()
	{
		timer = 0;
		material.color = restColour;
	}
}
