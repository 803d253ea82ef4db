using UnityEngine;

/// <summary>
/// A pooled effect that plays once for duration seconds and then returns itself to fromPool.
/// </summary>
public class OneShotEffectScript : MonoBehaviour {

	public float duration = 0.5f;
	public ObjectPoolScript fromPool;

	private float timer;
	private bool playing;

	void Update () {
		if (playing && (timer -= Time.deltaTime) <= 0)
		{
			playing = false;
			fromPool.ReleaseObject(gameObject);
		}
	}

	public void Play()
	{
		timer = duration;
		playing = true;
	}

	public Material GetControlledMaterial()
	{
		return GetComponentInChildren<Renderer>(true).material;
	}
}
