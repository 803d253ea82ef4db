using UnityEngine;

/// <summary>
/// Labels the entries of an inspector array with the names of an enum. Inspector only.
/// </summary>
public class NamedArrayAttribute : PropertyAttribute
{
	public readonly System.Type names;

	public NamedArrayAttribute(System.Type names)
	{
		this.names = names;
	}
}
