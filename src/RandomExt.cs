using UnityEngine;

/// <summary>
/// Random draws from UnityEngine.Random (so Random.InitState makes them repeatable). The bool
/// "flag" parameters are passed by callers but what they meant is not known; they are ignored.
/// </summary>
public static class RandomExt
{
	/// <summary>
	/// Range excludes the upper bound.
	/// </summary>
	public static int Range(int min, int max, bool flag = false)
	{
		return Random.Range(min, max);
	}

	public static float Range(float min, float max, bool flag = false)
	{
		return Random.Range(min, max);
	}

	/// <summary>
	/// An index drawn with probability weight / sum. When every weight is 0: -1 with allowNone,
	/// else 0.
	/// </summary>
	public static int WeightedRange(float[] weights, bool flag = false, bool allowNone = false)
	{
		float sum = 0;
		foreach (float w in weights)
		{
			sum += w;
		}
		if (sum <= 0)
		{
			return allowNone ? -1 : 0;
		}

		float r = Random.value * sum;
		int last = 0;
		for (int i = 0; i < weights.Length; i++)
		{
			if (weights[i] <= 0)
				continue;
			last = i;
			r -= weights[i];
			if (r < 0)
				return i;
		}
		// Random.value can be exactly 1: that falls on the last weighted index.
		return last;
	}
}
