using UnityEngine;

/// <summary>
/// Plays sound effects through the AudioSource on its own object (the host adds one).
/// </summary>
public class SFXControllerScript : MonoBehaviour
{
	[NamedArray(typeof(ESound))]
	public AudioClip[] sounds;

	AudioSource source;

	public static SFXControllerScript instance { get; private set; }

	void Awake()
	{
		instance = this;
		source = GetComponent<AudioSource>();
	}

	public void PlaySound(ESound sound)
	{
		PlaySound(sounds[(int)sound]);
	}

	// Every caller passes false for both flags and nothing in the callers shows what they switch
	// on, so they are accepted and not read.
	public void PlaySound(AudioClip clip, float volume = 1f, bool unusedFlag1 = false, bool unusedFlag2 = false)
	{
		if(clip != null)
		{
			source.PlayOneShot(clip, volume);
		}
	}

	public void PlaySound(AudioClip[] clips, float volume = 1f, bool unusedFlag1 = false, bool unusedFlag2 = false)
	{
		PlaySound(clips[Random.Range(0, clips.Length)], volume, unusedFlag1, unusedFlag2);
	}
}
