// Stand-in for the Unity engine's camera: an orthographic camera that only maps viewport points to rays. Not Unity; only what this game calls.
using System.Linq;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float orthographicSize { get; set; } = 5;
		public float aspect => Screen.width / (float)Screen.height;

		/// <summary>
		/// The first enabled camera on an active object tagged MainCamera.
		/// </summary>
		public static Camera main => Engine.behaviours.OfType<Camera>().FirstOrDefault(c => c.live && c.gameObject.tag == "MainCamera");

		/// <summary>
		/// For an orthographic camera: from the point on the camera's plane, along its forward (world
		/// rotation, so a tilted parent counts).
		/// </summary>
		public Ray ViewportPointToRay(Vector3 pos)
		{
			Transform t = transform;
			Vector3 origin = t.position + t.right * ((pos.x - 0.5f) * 2 * orthographicSize * aspect) + t.up * ((pos.y - 0.5f) * 2 * orthographicSize);
			return new Ray(origin, t.forward);
		}
	}
}
