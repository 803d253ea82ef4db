using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps inactive copies of a prefab under its own transform and hands them out active.
/// </summary>
public class ObjectPoolScript : MonoBehaviour
{
	public GameObject prefab;
	public int size;

	List<GameObject> all = new List<GameObject>();
	List<GameObject> active = new List<GameObject>();
	List<GameObject> free = new List<GameObject>();

	void Awake()
	{
		for (int i = 0; i < size; i++)
		{
			free.Add(CreateObject());
		}
	}

	GameObject CreateObject()
	{
		GameObject go = Instantiate(prefab, transform);
		go.SetActive(false);
		all.Add(go);
		return go;
	}

	/// <summary>
	/// Activates and returns a free copy; when none is free, a new copy with grow, else null.
	/// </summary>
	public GameObject GetFreeObject(bool grow = true)
	{
		GameObject go;
		if (free.Count > 0)
		{
			go = free[0];
			free.RemoveAt(0);
		}
		else if (grow)
		{
			go = CreateObject();
		}
		else
		{
			return null;
		}
		active.Add(go);
		go.SetActive(true);
		return go;
	}

	/// <summary>
	/// Deactivates the copy and puts it back under the pool; a copy not handed out is left alone.
	/// </summary>
	public void ReleaseObject(GameObject go)
	{
		if (!active.Remove(go))
			return;
		go.SetActive(false);
		go.transform.SetParent(transform, false);
		free.Add(go);
	}

	public void ReleaseAllObjects()
	{
		for (int i = active.Count - 1; i >= 0; i--)
		{
			ReleaseObject(active[i]);
		}
	}

	/// <summary>
	/// The live list of copies handed out; walk it backwards when releasing.
	/// </summary>
	public List<GameObject> GetAllActiveObjectsList()
	{
		return active;
	}

	public List<GameObject> GetAllObjects()
	{
		return all;
	}
}
