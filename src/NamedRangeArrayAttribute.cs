using UnityEngine;

/// <summary>
/// Labels the entries of an inspector array with the names of an enum and shows each as a
/// slider between min and max. Inspector only.
/// </summary>
public class NamedRangeArrayAttribute : PropertyAttribute
{
	public NamedRangeArrayAttribute(System.Type names, float min, float max)
	{
	}
}
