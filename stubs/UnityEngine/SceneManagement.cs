// Stand-in for the Unity engine's scene loading: scenes are builders the host registers. Not Unity; only what this game calls.
using System.Collections.Generic;

namespace UnityEngine
{
	public class AsyncOperation
	{
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; internal set; }

		public bool IsValid() => name != null;
	}

	public static class SceneManager
	{
		static readonly Dictionary<string, System.Action> builders = new Dictionary<string, System.Action>();
		static readonly HashSet<string> loaded = new HashSet<string>();

		/// <summary>
		/// The host registers how to build each scene that the game loads by name.
		/// </summary>
		public static void RegisterScene(string name, System.Action build) => builders[name] = build;

		/// <summary>
		/// Builds the scene at once (its objects wake as they are made); the operation is done.
		/// </summary>
		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			loaded.Add(sceneName);
			builders[sceneName]();
			return new AsyncOperation();
		}

		public static Scene GetSceneByName(string name) => new Scene { name = loaded.Contains(name) ? name : null };

		public static bool SetActiveScene(Scene scene) => scene.IsValid();

		internal static void Reset()
		{
			builders.Clear();
			loaded.Clear();
		}
	}
}
