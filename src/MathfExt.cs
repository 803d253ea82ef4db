using UnityEngine;

public static class MathfExt
{
	/// <summary>
	/// Mathf.Lerp per element of two arrays of the same length.
	/// </summary>
	public static float[] ArrayLerp(int[] a, int[] b, float t)
	{
		float[] result = new float[a.Length];
		for (int i = 0; i < a.Length; i++)
		{
			result[i] = Mathf.Lerp(a[i], b[i], t);
		}
		return result;
	}

	public static float[] ArrayLerp(float[] a, float[] b, float t)
	{
		float[] result = new float[a.Length];
		for (int i = 0; i < a.Length; i++)
		{
			result[i] = Mathf.Lerp(a[i], b[i], t);
		}
		return result;
	}
}
