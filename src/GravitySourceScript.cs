using UnityEngine;

/// <summary>
/// Pulls balls toward itself on the board's plane (pushes them away when strength is negative),
/// weakening linearly to nothing at radius.
/// </summary>
public class GravitySourceScript : MonoBehaviour {

	public float radius;
	public float strength;

	/// <summary>
	/// Returns 1 - distance / radius inside the radius (0 outside) and the flat force for it.
	/// </summary>
	public float CalculateInfluence(Vector3 position, out Vector3 force)
	{
		Vector3 toSource = transform.position - position;
		toSource.y = 0;
		float distance = toSource.magnitude;
		force = Vector3.zero;
		if (distance >= radius)
			return 0;

		float influence = 1 - distance / radius;
		force = toSource.normalized * strength * influence;
		return influence;
	}

	public bool ApplyForce(Rigidbody body)
	{
		Vector3 force;
		if (CalculateInfluence(body.position, out force) <= 0)
			return false;
		body.AddForce(force, ForceMode.Acceleration);
		return true;
	}
}
