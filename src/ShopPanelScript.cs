using UnityEngine;
using System.Linq;

/// <summary>
/// The host builds this panel active so that Awake sets instance (ShopAlertButtonScript reads it
/// before the shop is first opened); PanelScript.Awake then hides it.
/// </summary>
public class ShopPanelScript : PanelScript
{
	public int[] itemPrices;

	public static ShopPanelScript instance { get; private set; }

	protected override void Awake()
	{
		instance = this;
		base.Awake();
	}

	public bool CanIAffordToBuySomething()
	{
		return SaveDataScript.instance.GetTokens() >= itemPrices.Min();
	}
}
