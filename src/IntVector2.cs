using UnityEngine;

/// <summary>
/// A grid cell. A struct so that copies (possibleDest = gridCell) can be changed on their own;
/// Equals compares by value.
/// </summary>
[System.Serializable]
public struct IntVector2
{
	public int x;
	public int y;

	public IntVector2(int x, int y)
	{
		this.x = x;
		this.y = y;
	}

	public static IntVector2 operator -(IntVector2 a, IntVector2 b)
	{
		return new IntVector2(a.x - b.x, a.y - b.y);
	}

	public static explicit operator Vector3(IntVector2 v)
	{
		return new Vector3(v.x, v.y, 0);
	}
}
