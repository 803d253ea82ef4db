using UnityEngine;

/// <summary>
/// Labels the entries of an inspector array with the names of an enum. Inspector only.
/// </summary>
public class NamedArrayAttribute : PropertyAttribute
{
	public NamedArrayAttribute(System.Type names)
	{
	}
}
