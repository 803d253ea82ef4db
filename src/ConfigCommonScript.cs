using UnityEngine;

/// <summary>
/// Per-build settings, living in the scene "ConfigScene".
/// </summary>
public class ConfigCommonScript : MonoBehaviour
{
	public enum ESkillzSupport
	{
		None,
		Exclusive
	}

	public bool enableDefaultBackgrounds = true;
	public Sprite[] backgroundTextures;
	// A zero vector means no override.
	public Vector3 scorePositionOverride;
	public Vector3 bestPositionOverride;
	public Sprite dramemexButtonOverride;
	public Font customFont;
	public Font ingameFont;
	public Font continueFont;
	public bool useGameSceneAmbient;
	public ESkillzSupport skillzSupport = ESkillzSupport.None;

	public static ConfigCommonScript instance { get; private set; }

	void Awake()
	{
		instance = this;
	}
}
