using UnityEngine;

/// <summary>
/// A short scale pulse: grows to pulseScale times its rest scale and back over duration.
/// </summary>
public class ScaleAnimatorScript : MonoBehaviour {

	public float duration = 0.2f;
	public float pulseScale = 1.3f;

	private Vector3 restScale;
	private float timer;

	void Awake () {
		restScale = transform.localScale;
	}

	void Update () {
		if (timer <= 0)
			return;
		if ((timer -= Time.deltaTime) <= 0)
			Stop();
		else
			transform.localScale = restScale * Mathf.Lerp(1, pulseScale, Mathf.Sin(timer / duration * Mathf.PI));
	}

	public void Play()
	{
		timer = duration;
	}

	public void Stop()
	{
		timer = 0;
		transform.localScale = restScale;
	}
}
