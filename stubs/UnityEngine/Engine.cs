// Stand-in for the Unity engine's player loop, Time, Screen, Input, Application, Debug and LayerMask. Not Unity; only what this game calls.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// What Unity's player loop does, run by the host: one Step per frame.
	/// </summary>
	public static class Engine
	{
		internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
		internal static readonly List<Object> pendingDestroy = new List<Object>();
		static readonly Dictionary<(System.Type, string), MethodInfo> methods = new Dictionary<(System.Type, string), MethodInfo>();
		static float fixedTimeLeft;

		/// <summary>
		/// Runs one frame: input edges, Start, fixed steps (FixedUpdate, then physics), Update,
		/// LateUpdate, then the destroys asked for during the frame.
		/// </summary>
		public static void Step(float seconds)
		{
			Input.BeginFrame();
			Time.unscaledDeltaTime = seconds;
			Time.deltaTime = seconds * Time.timeScale;
			Time.unscaledTime += seconds;
			Time.time += Time.deltaTime;
			Run(null);
			fixedTimeLeft += Time.deltaTime;
			// The small margin keeps float sums such as 0.01 + 0.01 from losing a step.
			while (fixedTimeLeft >= Time.fixedDeltaTime - 1e-5f)
			{
				fixedTimeLeft -= Time.fixedDeltaTime;
				float frameDelta = Time.deltaTime;
				Time.deltaTime = Time.fixedDeltaTime;
				Run("FixedUpdate");
				Physics.Simulate(Time.fixedDeltaTime);
				Time.deltaTime = frameDelta;
			}
			Run(null);
			Run("Update");
			Run("LateUpdate");
			while (pendingDestroy.Count > 0)
			{
				Object[] list = pendingDestroy.ToArray();
				pendingDestroy.Clear();
				foreach (Object o in list)
					if (o)
						DestroyNow(o, true);
			}
			GameObject.all.RemoveAll(g => g.destroyed);
			behaviours.RemoveAll(b => b.destroyed);
		}

		// With no method name, gives Start to the live behaviours that have not started; otherwise
		// calls the method on the started live ones.
		static void Run(string method)
		{
			foreach (Behaviour b in behaviours.ToArray())
			{
				if (!b.live || b.started == (method == null))
					continue;
				b.started = true;
				Call(b, method ?? "Start");
			}
		}

		static void DestroyNow(Object o, bool notify)
		{
			if (o is Component c)
			{
				c.gameObject.components.Remove(c);
				Kill(c, notify);
			}
			else if (o is GameObject go)
			{
				go.transform.Link(null);
				Kill(go, notify);
			}
			o.destroyed = true;
		}

		static void Kill(GameObject go, bool notify)
		{
			go.destroyed = true;
			foreach (Component c in go.components.ToArray())
				Kill(c, notify);
			foreach (Transform t in go.transform.children.ToArray())
				Kill(t.gameObject, notify);
		}

		static void Kill(Component c, bool notify)
		{
			c.destroyed = true;
			if (notify && c is Behaviour b)
			{
				b.Refresh();
				if (b.awoken)
					Call(b, "OnDestroy");
			}
		}

		/// <summary>
		/// Destroys every object at once (no OnDisable or OnDestroy) and resets the engine's static
		/// state, so a test can build its scenes again.
		/// </summary>
		public static void Reset()
		{
			foreach (GameObject go in GameObject.all.ToArray())
				if (go.transform.parent == null)
					DestroyNow(go, false);
			GameObject.all.Clear();
			behaviours.Clear();
			pendingDestroy.Clear();
			fixedTimeLeft = 0;
			Time.deltaTime = Time.unscaledDeltaTime = Time.time = Time.unscaledTime = 0;
			Time.timeScale = 1;
			Time.fixedDeltaTime = 0.02f;
			Input.Reset();
			Application.quitRequested = false;
			Application.lastOpenedURL = null;
			LayerMask.SetLayerNames();
			Physics.ResetState();
			SceneManagement.SceneManager.Reset();
		}

		/// <summary>
		/// Calls the method on every MonoBehaviour of every active object (the host sends
		/// OnApplicationPause and OnApplicationQuit this way).
		/// </summary>
		public static void SendToAll(string method, object arg = null)
		{
			foreach (Behaviour b in behaviours.ToArray())
				if (b is MonoBehaviour && !b.destroyed && b.gameObject.activeInHierarchy)
					Call(b, method, arg);
		}

		/// <summary>
		/// Calls a method found by name as Unity does (public or private, inherited), passing arg when
		/// it takes one parameter.
		/// </summary>
		internal static void Call(object target, string name, object arg = null)
		{
			var key = (target.GetType(), name);
			if (!methods.TryGetValue(key, out MethodInfo m))
			{
				for (System.Type t = key.Item1; m == null && t != null; t = t.BaseType)
					m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
				methods[key] = m;
			}
			m?.Invoke(target, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : new[] { arg }, null);
		}
	}

	public static class Time
	{
		public static float deltaTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float time { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static float timeScale { get; set; } = 1;
		public static float fixedDeltaTime { get; set; } = 0.02f;
	}

	public static class Screen
	{
		public static int width { get; set; } = 720;
		public static int height { get; set; } = 1280;
	}

	public enum KeyCode
	{
		Escape = 27
	}

	/// <summary>
	/// The host feeds it: mousePosition (pixels), SetMouseButton and PressKey. Edges are taken at the
	/// start of each Engine.Step.
	/// </summary>
	public static class Input
	{
		static readonly bool[] fed = new bool[3], held = new bool[3], down = new bool[3], up = new bool[3];
		static HashSet<KeyCode> queued = new HashSet<KeyCode>(), keys = new HashSet<KeyCode>();

		public static Vector3 mousePosition { get; set; }
		public static void SetMouseButton(int button, bool isHeld) => fed[button] = isHeld;
		/// <summary>
		/// The key is down during the next frame only.
		/// </summary>
		public static void PressKey(KeyCode key) => queued.Add(key);
		public static bool GetMouseButton(int button) => held[button];
		public static bool GetMouseButtonDown(int button) => down[button];
		public static bool GetMouseButtonUp(int button) => up[button];
		public static bool GetKeyDown(KeyCode key) => keys.Contains(key);

		internal static void BeginFrame()
		{
			for (int i = 0; i < 3; i++)
			{
				down[i] = fed[i] && !held[i];
				up[i] = !fed[i] && held[i];
				held[i] = fed[i];
			}
			(keys, queued) = (queued, keys);
			queued.Clear();
		}

		internal static void Reset()
		{
			foreach (bool[] a in new[] { fed, held, down, up })
				System.Array.Clear(a);
			queued.Clear();
			keys.Clear();
			mousePosition = Vector3.zero;
		}
	}

	public static class Application
	{
		/// <summary>
		/// Set by the host.
		/// </summary>
		public static string persistentDataPath { get; set; } = ".";
		public static bool isEditor => false;
		/// <summary>
		/// Set by Quit; the host reads it.
		/// </summary>
		public static bool quitRequested { get; set; }
		public static string lastOpenedURL { get; set; }

		public static void Quit() => quitRequested = true;

		public static void OpenURL(string url)
		{
			lastOpenedURL = url;
			System.Console.WriteLine("OpenURL " + url);
		}
	}

	public static class Debug
	{
		public static bool isDebugBuild => false;
		public static void Log(object message) => System.Console.WriteLine(message);
		public static void DrawLine(Vector3 start, Vector3 end) { }
	}

	/// <summary>
	/// Layer names come from the host (SetLayerNames), as Unity's project settings would give them.
	/// </summary>
	public struct LayerMask
	{
		static string[] names = new string[32];

		/// <summary>
		/// Layer i gets names[i].
		/// </summary>
		public static void SetLayerNames(params string[] layerNames)
		{
			names = new string[32];
			layerNames.CopyTo(names, 0);
		}

		public static int NameToLayer(string layerName) => System.Array.IndexOf(names, layerName);

		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string n in layerNames)
			{
				int layer = NameToLayer(n);
				if (layer >= 0)
					mask |= 1 << layer;
			}
			return mask;
		}
	}
}
