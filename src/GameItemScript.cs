/*
 * Shows one entry in the games panel, filled from a product dictionary. Setup sets the name,
 * token, info and installed indicators. Update swaps in a banner image once the background loader
 * has the file, and refreshes the installed icon every frame. Selecting the entry passes the
 * product to the parent panel, but only while that panel is open.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GameItemScript : MonoBehaviour
{
	public UITexture itemSprite;
	public UILabel itemNameLabel;
	public GameObject tokenDisplay;
	public GameObject notificationDisplay;
	public UILabel infoTextLabel;
	public GameObject installedIcon;

	DramemexGamesPanelScript gamesPanel;
	
	Dictionary<string,object> product = null;
	bool setupBanner = false;

	const string bannerImageKey = "bannerimage";
	const string bannerNameKey = "bannername";


	// Use this for initialization
	void Start ()
	{
		// Hooks the item into the parent scroll view so dragging on it scrolls the list.
		GetComponent<UIDragScrollView>().scrollView = GetComponentInParent<UIScrollView>();
		gamesPanel = GetComponentInParent<DramemexGamesPanelScript>();
	}
	
	// Update is called once per frame
	void Update () {
		
		// Polls every frame until the banner file has loaded, then stops.
		if(!setupBanner)
		{
			string bannerFilename;
			if(MathsExtentionScript.TryGetValue<string>(product,bannerImageKey,out bannerFilename))
			{
			
				DateTime fileDate;
				WWW bannerFile = BackgroundLoadManagerScript.instance.GetFileData(bannerFilename,out fileDate);
				if(bannerFile!=null)
				{
					Texture2D tex = bannerFile.texture;
					// A texture narrower than 32 pixels is ignored and the name label stays.
					// setupBanner is still set, so it is not fetched again.
					if(tex.width>=32)
					{
						itemSprite.mainTexture = tex;
						itemSprite.color = Color.white;
						itemNameLabel.gameObject.SetActive(false);
					}
					setupBanner = true;
				}
			}
		}
		
		// Re-read every frame because the product's installed flag may change while the panel is
		// shown.
		if(product!=null)
		{
			bool installed = false;
			MathsExtentionScript.TryGetValue<bool>(product,"installed",out installed);
			installedIcon.SetActive(installed);
		}
	
	}

	public void Setup(Dictionary<string,object> productIn)
	{
		product = productIn;

		string bannerName;
		if(MathsExtentionScript.TryGetValue<string>(product,bannerNameKey,out bannerName))
		{
			itemNameLabel.text = bannerName;
			itemNameLabel.gameObject.SetActive(true);
		}
		else
		{
			itemNameLabel.gameObject.SetActive(false);
		}

		object tokenModObj;
		// The token and info extras appear only while the config file is in date.
		if(DramemexConfigControllerScript.instance.IsConfigFileInDate()&&productIn.TryGetValue("tokenmultiplier",out tokenModObj))
		{
			tokenDisplay.SetActive(true);
		}
		else
		{
			tokenDisplay.SetActive(false);
		}
		
		string infoText;
		if(DramemexConfigControllerScript.instance.IsConfigFileInDate()&&MathsExtentionScript.TryGetValue<string>(productIn,"bannerinfotext",out infoText))
		{
			infoTextLabel.text = infoText;
			infoTextLabel.gameObject.SetActive(true);
			// The notification badge shows only when there is info text and no token badge.
			notificationDisplay.SetActive(!tokenDisplay.activeSelf);
		}
		else
		{
			infoTextLabel.gameObject.SetActive(false);
			notificationDisplay.SetActive(false);
		}
		
		bool installed = false;
		MathsExtentionScript.TryGetValue<bool>(product,"installed",out installed);
		installedIcon.SetActive(installed);
	}
	
	public void OnItemSelected()
	{
		if(gamesPanel.GetPanelState()!=PanelScript.EState.Open)
		{
			return;
		}
	
		SFXControllerScript.instance.PlaySound(ESound.Click);
		gamesPanel.SelectItem(product);
	}
}
