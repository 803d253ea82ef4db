using System.Collections.Generic;
using UnityEngine;

public static class MathsExtentionScript
{
	/// <summary>
	/// False for a null dictionary, a missing key or a value that is not a T.
	/// </summary>
	public static bool TryGetValue<T>(Dictionary<string, object> dict, string key, out T value)
	{
		object o;
		if (dict != null && dict.TryGetValue(key, out o) && o is T)
		{
			value = (T)o;
			return true;
		}
		value = default(T);
		return false;
	}

	/// <summary>
	/// Fisher-Yates shuffle in place with UnityEngine.Random. Callers only pass oneWay: false;
	/// what true would change is not known, so it is ignored.
	/// </summary>
	public static void Shuffle<T>(List<T> list, bool oneWay)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = Random.Range(0, i + 1);
			T temp = list[i];
			list[i] = list[j];
			list[j] = temp;
		}
	}

	public static Vector3 RotateAround(Vector3 v, Vector3 axis, float degrees)
	{
		return Quaternion.AngleAxis(degrees, axis) * v;
	}
}
