/*
 * Shows a token while the shop panel reports something affordable, and an arrow for two seconds of
 * unscaled time after that starts or after the object is enabled while affordable.
 */
using UnityEngine;

public class ShopAlertButtonScript : MonoBehaviour {
	public GameObject token;
	public GameObject arrow;
	private float arrowTime;
	private float arrowDisplayTime = 2.0f;
	
	void Start () {
		token.SetActive( false );
		arrow.SetActive( false );
	}
	
	void OnEnable()
	{
		bool canIAffordToBuySomething = (ShopPanelScript.instance && ShopPanelScript.instance.CanIAffordToBuySomething());
		if( canIAffordToBuySomething )
		{
			arrowTime = arrowDisplayTime;
		}
	}
	
	void Update () {
		bool hadTokenAlready = token.activeSelf;
		bool canIAffordToBuySomething = (ShopPanelScript.instance && ShopPanelScript.instance.CanIAffordToBuySomething());
		token.SetActive( canIAffordToBuySomething );
		
		// Restarts the arrow countdown only on the frame the token switches on.
		if( !hadTokenAlready && canIAffordToBuySomething )
		{
			arrowTime = arrowDisplayTime;
		}
		
		arrow.SetActive( arrowTime > 0 && canIAffordToBuySomething );
		if( arrowTime > 0 )
		{
			arrowTime -= Time.unscaledDeltaTime;
		}
	}
}
