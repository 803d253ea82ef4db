using UnityEngine;

/// <summary>
/// Labels the entries of an inspector array with the names of an enum and shows each as a
/// slider between min and max. Inspector only.
/// </summary>
public class NamedRangeArrayAttribute : PropertyAttribute
{
	public readonly System.Type names;
	public readonly float min;
	public readonly float max;

	public NamedRangeArrayAttribute(System.Type names, float min, float max)
	{
		this.names = names;
		this.min = min;
		this.max = max;
	}
}
