using UnityEngine;

/// <summary>
/// The always-on HUD: the games button and the tutorial bar.
/// </summary>
public class GlobalPanelScript : MonoBehaviour
{
	public GameObject dramemexButton;
	public UIBarSliderScript tutorialBar;
	public GameObject notificationBadge;

	bool dramemexPressed = false;

	public void SetDramemexButtonTexture(Texture texture)
	{
		dramemexButton.GetComponent<UITexture>().mainTexture = texture;
	}

	public void OnOpenedGamesMenu()
	{
		notificationBadge.SetActive(false);
	}

	// NGUI's press event of the games button: true while it is held.
	public void OnPress(bool isPressed)
	{
		dramemexPressed = isPressed;
	}

	public bool IsDramemexPressed()
	{
		return dramemexPressed;
	}
}
