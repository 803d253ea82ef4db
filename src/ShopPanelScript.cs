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

	/// <summary>
	/// The tap on item number (1..24, GameSceneScript.EShopItem): an owned item becomes the active
	/// one; another is bought first when the tokens cover its price, else nothing changes. The
	/// title's ShopItemActive then gives the balls its style.
	/// </summary>
	public void SelectItem(int number)
	{
		SaveDataScript save = SaveDataScript.instance;
		string item = "shopitem" + number;
		if(!IsOwned(number))
		{
			if(save.GetTokens() < itemPrices[number - 1])
			{
				return;
			}
			save.SetTokens(save.GetTokens() - itemPrices[number - 1]);
			save.AddOwnedItem(item);
			GameControllerScript.instance.UpdateTokenDisplay();
		}
		save.SetActiveItem(item);
	}

	/// <summary>
	/// Item 1, the standard ball, is owned from the start.
	/// </summary>
	public bool IsOwned(int number)
	{
		return number == 1 || SaveDataScript.instance.IsItemOwned("shopitem" + number);
	}

	/// <summary>
	/// The tokens cover an item not yet owned.
	/// </summary>
	public bool CanIAffordToBuySomething()
	{
		int tokens = SaveDataScript.instance.GetTokens();
		return Enumerable.Range(1, itemPrices.Length).Any(n => !IsOwned(n) && tokens >= itemPrices[n - 1]);
	}
}
