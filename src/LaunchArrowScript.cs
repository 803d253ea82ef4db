using UnityEngine;

/// <summary>
/// The aiming arrow: points along a flat direction, its local z scale easing toward the length.
/// </summary>
public class LaunchArrowScript : MonoBehaviour {

	/// <summary>
	/// How quickly the shown length eases toward the set length.
	/// </summary>
	public float easeSpeed = 15f;

	private Vector3 direction = Vector3.forward;
	private float length;
	private float targetLength;

	void Update () {
		length = Mathf.Lerp(length, targetLength, Mathf.Min(1, easeSpeed * Time.deltaTime));
		Apply();
	}

	public void SetArrow(Vector3 newDirection, float newLength, bool immediate = false)
	{
		newDirection.y = 0;
		direction = newDirection.normalized;
		targetLength = newLength;
		if (immediate)
			length = newLength;
		Apply();
	}

	void Apply()
	{
		transform.rotation = Quaternion.LookRotation(direction);
		Vector3 scale = transform.localScale;
		scale.z = length;
		transform.localScale = scale;
	}

	public Vector3 GetArrowDirection()
	{
		return direction;
	}

	public void SetPosition(Vector3 localPosition)
	{
		transform.localPosition = localPosition;
	}
}
