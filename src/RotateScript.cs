using UnityEngine;

/// <summary>
/// Spins its transform about a local axis at speed degrees per second while enabled.
/// </summary>
public class RotateScript : MonoBehaviour {

	public Vector3 axis = Vector3.up;
	public float speed = 90f;

	void Update () {
		transform.localRotation = transform.localRotation * Quaternion.AngleAxis(speed * Time.deltaTime, axis);
	}
}
