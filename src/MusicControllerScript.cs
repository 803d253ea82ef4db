using UnityEngine;

/// <summary>
/// Plays one music clip at a time through the AudioSource on its own object (the host adds one):
/// the startup clip plays once, the others loop.
/// </summary>
public class MusicControllerScript : MonoBehaviour
{
	[NamedArray(typeof(EMusic))]
	public AudioClip[] music;

	AudioSource source;

	public static MusicControllerScript instance { get; private set; }

	public EMusic currentMusic { get; private set; }

	void Awake()
	{
		instance = this;
		source = GetComponent<AudioSource>();
	}

	public void PlayMusic(EMusic newMusic)
	{
		currentMusic = newMusic;
		source.Stop();
		source.clip = ClipForMusic(newMusic);
		source.loop = newMusic != EMusic.StartupMusic;
		source.Play();
	}

	public AudioClip ClipForMusic(EMusic forMusic)
	{
		return music[(int)forMusic];
	}

	public bool IsMusicPlaying()
	{
		return source.isPlaying;
	}
}
