using UnityEngine;

/// <summary>
/// Shows one child of its object and hides the rest.
/// </summary>
public class ChildNodeEnablerScript : MonoBehaviour {

	public void EnableChild(int index)
	{
		for (int i = 0; i < transform.childCount; i++)
			transform.GetChild(i).gameObject.SetActive(i == index);
	}
}
