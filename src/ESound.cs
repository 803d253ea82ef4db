/// <summary>
/// Sound effects, indexing SFXControllerScript.sounds.
/// </summary>
public enum ESound
{
	Click,
	CollectToken,
}
