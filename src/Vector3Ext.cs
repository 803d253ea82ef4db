using UnityEngine;

public static class Vector3Ext
{
	/// <summary>
	/// The rotation of a sphere of this radius rolling along the movement: about up x movement,
	/// by distance / radius. Identity when there is no sideways movement.
	/// </summary>
	public static Quaternion CalculateRotationForSphereFromMovement(Vector3 movement, float radius)
	{
		Vector3 axis = Vector3.Cross(Vector3.up, movement);
		if (axis.sqrMagnitude < 1e-12f)
		{
			return Quaternion.identity;
		}
		return Quaternion.AngleAxis(movement.magnitude / radius * Mathf.Rad2Deg, axis);
	}

	/// <summary>
	/// Where the ray meets the plane, or Vector3.zero when it misses.
	/// </summary>
	public static Vector3 GetPointOnPlaneFromRay(Plane plane, Ray ray)
	{
		float enter;
		if (plane.Raycast(ray, out enter))
		{
			return ray.origin + ray.direction * enter;
		}
		return Vector3.zero;
	}
}
