using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The more-games menu: one item per configured product, built on first opening.
/// </summary>
public class DramemexGamesPanelScript : PanelScript
{
	public GameObject itemPrefab;	// carries GameItemScript and UIDragScrollView
	public UIScrollView scrollView;

	bool itemsCreated = false;

	public override void Open()
	{
		base.Open();
		if(!itemsCreated)
		{
			itemsCreated = true;
			foreach(Dictionary<string, object> product in DramemexConfigControllerScript.instance.GetProducts())
			{
				GameObject item = Instantiate(itemPrefab, scrollView.transform);
				item.SetActive(true);
				item.GetComponent<GameItemScript>().Setup(product);
			}
		}
	}

	public void SelectItem(Dictionary<string, object> product)
	{
		string link;
		if(MathsExtentionScript.TryGetValue<string>(product, "link", out link))
		{
			Application.OpenURL(link);
		}
	}
}
