// Stand-in for the Unity engine's assets and media components: they only hold values; nothing is drawn or heard. Not Unity; only what this game calls.
using System.Collections.Generic;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; }

		public AudioClip(string name, float length)
		{
			this.name = name;
			this.length = length;
		}
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1;
		public bool loop;
		bool playing;
		float startTime;

		/// <summary>
		/// True from Play until the clip's length has passed in unscaled time, or until Stop when it loops.
		/// </summary>
		public bool isPlaying => playing && clip != null && (loop || Time.unscaledTime - startTime < clip.length);

		public void Play()
		{
			playing = true;
			startTime = Time.unscaledTime;
		}

		public void Stop() => playing = false;
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
	}

	public enum FontStyle
	{
		Normal
	}

	public class Font : Object
	{
		// Nothing rebuilds a font texture here.
		public static event System.Action<Font> textureRebuilt;

		public void RequestCharactersInTexture(string characters, int size, FontStyle style) { }
	}

	public class Texture : Object
	{
		public int width, height;
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; }

		public Sprite(Texture2D texture) => this.texture = texture;
	}

	public class Material : Object
	{
		internal Renderer owner;
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

		public Material(Material source)
		{
			if (source != null)
			{
				name = source.name;
				colors = new Dictionary<string, Color>(source.colors);
			}
		}

		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public void SetColor(string name, Color value) => colors[name] = value;

		public Color GetColor(string name)
		{
			colors.TryGetValue(name, out Color c);
			return c;
		}
	}

	public class Renderer : Component
	{
		public Material sharedMaterial;
		public bool enabled = true;

		/// <summary>
		/// This renderer's own copy of sharedMaterial, made on first use.
		/// </summary>
		public Material material
		{
			get
			{
				if (sharedMaterial == null || sharedMaterial.owner != this)
					sharedMaterial = new Material(sharedMaterial) { owner = this };
				return sharedMaterial;
			}
		}
	}

	public class TrailRenderer : Renderer
	{
		public void Clear() { }
	}

	public class Animator : Behaviour
	{
		/// <summary>
		/// False: there is no animation controller.
		/// </summary>
		public bool isInitialized => false;
		public void SetTrigger(string name) { }
		public void ResetTrigger(string name) { }
	}

	/// <summary>
	/// A finished download that holds a texture.
	/// </summary>
	public class WWW
	{
		public Texture2D texture { get; }

		public WWW(Texture2D texture) => this.texture = texture;
	}
}
