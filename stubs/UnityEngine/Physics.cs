// Stand-in for Unity's physics: rigidbodies, sphere and box colliders, trigger and collision messages and a plain fixed step. Not Unity; only what this game calls.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode
	{
		Force,
		Acceleration,
		VelocityChange,
	}

	/// <summary>
	/// Mass and inertia are 1. Physics.Simulate moves it unless kinematic.
	/// </summary>
	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public bool isKinematic;
		public bool detectCollisions = true;
		public bool useGravity = true;
		internal Vector3 force, torque;

		public Vector3 position
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			if (mode == ForceMode.Force || mode == ForceMode.Acceleration)
			{
				this.force += force;
			}
			else
			{
				velocity += force;
			}
		}

		public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
		{
			torque = transform.rotation * torque;
			if (mode == ForceMode.Force || mode == ForceMode.Acceleration)
			{
				this.torque += torque;
			}
			else
			{
				angularVelocity += torque;
			}
		}
	}

	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;

		public Rigidbody attachedRigidbody { get { return gameObject.GetComponentInParent<Rigidbody>(); } }
	}

	public class SphereCollider : Collider
	{
		public float radius = 0.5f;
		public Vector3 center;
	}

	public class BoxCollider : Collider
	{
		public Vector3 size = Vector3.one;
		public Vector3 center;

		/// <summary>
		/// World axis-aligned box around the rotated, scaled box.
		/// </summary>
		public Bounds bounds
		{
			get
			{
				Vector3 h = Vector3.Scale(size * 0.5f, transform.lossyScale);
				Quaternion r = transform.rotation;
				Vector3 e = Physics.Abs(r * new Vector3(h.x, 0f, 0f)) + Physics.Abs(r * new Vector3(0f, h.y, 0f)) + Physics.Abs(r * new Vector3(0f, 0f, h.z));
				return new Bounds(transform.TransformPoint(center), e * 2f);
			}
		}
	}

	public struct ContactPoint
	{
		public Vector3 normal;
	}

	/// <summary>
	/// Describes the other object; the contact normal points from it toward the receiver.
	/// </summary>
	public class Collision
	{
		public Collider collider { get; private set; }
		public ContactPoint[] contacts { get; private set; }
		public GameObject gameObject { get { return collider.gameObject; } }

		internal Collision(Collider other, Vector3 normal)
		{
			collider = other;
			contacts = new[] { new ContactPoint { normal = normal } };
		}
	}

	public static class Physics
	{
		const float bounceThreshold = 2f;
		const float maxAngularVelocity = 7f;	// Unity's default
		static readonly Vector3 gravity = new Vector3(0f, -9.81f, 0f);
		static readonly bool[,] ignored = new bool[32, 32];
		static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
		{
			ignored[layer1, layer2] = ignored[layer2, layer1] = ignore;
		}

		/// <summary>
		/// For Engine.Reset: no ignored layer pairs and no contacts.
		/// </summary>
		internal static void ResetState()
		{
			System.Array.Clear(ignored);
			touching.Clear();
		}

		internal static Vector3 Abs(Vector3 v)
		{
			return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z));
		}

		/// <summary>
		/// One fixed step: moves every non-kinematic body, then tests each moving body's sphere
		/// against every other collider and sends the trigger and collision messages.
		/// </summary>
		public static void Simulate(float step)
		{
			List<Rigidbody> bodies = new List<Rigidbody>();
			List<Collider> colliders = new List<Collider>();
			foreach (GameObject go in GameObject.all)
			{
				if (!go.activeInHierarchy)
				{
					continue;
				}
				colliders.AddRange(go.GetComponents<Collider>());
				Rigidbody rb = go.GetComponent<Rigidbody>();
				if (rb == null)
				{
					continue;
				}
				if (!rb.isKinematic && rb.detectCollisions)
				{
					rb.velocity += (rb.useGravity ? rb.force + gravity : rb.force) * step;
					if (rb.velocity != Vector3.zero)
					{
						rb.position += rb.velocity * step;
					}
					rb.angularVelocity += rb.torque * step;
					float w = rb.angularVelocity.magnitude;
					if (w > maxAngularVelocity)
					{
						rb.angularVelocity *= maxAngularVelocity / w;
						w = maxAngularVelocity;
					}
					if (w > 0f)
					{
						rb.transform.rotation = Quaternion.AngleAxis(w * step * Mathf.Rad2Deg, rb.angularVelocity / w) * rb.transform.rotation;
					}
					bodies.Add(rb);
				}
				rb.force = rb.torque = Vector3.zero;
			}

			HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
			foreach (Rigidbody rb in bodies)
			{
				SphereCollider s = rb.GetComponent<SphereCollider>();
				if (s == null)
				{
					continue;
				}
				foreach (Collider c in colliders)
				{
					// Callbacks may release either object, so both are checked before each test.
					if (!Live(s) || rb.isKinematic || !rb.detectCollisions)
					{
						break;
					}
					Rigidbody other = c.attachedRigidbody;
					if (c.gameObject == s.gameObject || !Live(c) || ignored[s.gameObject.layer, c.gameObject.layer]
						|| (other != null && !other.detectCollisions) || now.Contains((c, s)) || now.Contains((s, c)))
					{
						continue;
					}
					Vector3 n;
					float depth;
					if (!Overlap(s, c, out n, out depth))
					{
						continue;
					}
					now.Add((s, c));
					bool enter = !touching.Contains((s, c)) && !touching.Contains((c, s));
					if (s.isTrigger || c.isTrigger)
					{
						string msg = enter ? "OnTriggerEnter" : "OnTriggerStay";
						s.gameObject.SendMessage(msg, c, SendMessageOptions.DontRequireReceiver);
						c.gameObject.SendMessage(msg, s, SendMessageOptions.DontRequireReceiver);
					}
					else
					{
						// Two moving spheres share the push; anything else stays where it is.
						bool both = c is SphereCollider && other != null && !other.isKinematic;
						Resolve(rb, n, both ? depth * 0.5f : depth);
						if (both)
						{
							Resolve(other, -n, depth * 0.5f);
						}
						string msg = enter ? "OnCollisionEnter" : "OnCollisionStay";
						s.gameObject.SendMessage(msg, new Collision(c, n), SendMessageOptions.DontRequireReceiver);
						c.gameObject.SendMessage(msg, new Collision(s, -n), SendMessageOptions.DontRequireReceiver);
					}
				}
			}
			// Pairs not touching this step are forgotten, so the next touch is an Enter again.
			touching = now;
		}

		static bool Live(Collider c)
		{
			return c.enabled && c.gameObject.activeInHierarchy;
		}

		/// <summary>
		/// Pushes the body out along n and reflects its velocity, or only stops it along n below the
		/// bounce threshold.
		/// </summary>
		static void Resolve(Rigidbody rb, Vector3 n, float depth)
		{
			rb.position += n * depth;
			float vn = Vector3.Dot(rb.velocity, n);
			if (vn < 0f)
			{
				rb.velocity -= n * (vn <= -bounceThreshold ? 2f * vn : vn);
			}
		}

		/// <summary>
		/// Sphere s against sphere or box c: normal n from c toward s, depth of penetration.
		/// </summary>
		static bool Overlap(SphereCollider s, Collider c, out Vector3 n, out float depth)
		{
			Vector3 cs = s.transform.TransformPoint(s.center);
			float rs = s.radius * MaxScale(s.transform);
			n = Vector3.up;
			depth = 0f;
			if (c is SphereCollider o)
			{
				Vector3 d = cs - o.transform.TransformPoint(o.center);
				float dist = d.magnitude;
				float r = rs + o.radius * MaxScale(o.transform);
				if (dist >= r)
				{
					return false;
				}
				if (dist > 0f)
				{
					n = d / dist;
				}
				depth = r - dist;
				return true;
			}
			BoxCollider b = (BoxCollider)c;
			// In the box's own frame: h is the half size, q the closest point to the sphere centre.
			Quaternion rot = b.transform.rotation;
			Vector3 bc = b.transform.TransformPoint(b.center);
			Vector3 h = Abs(Vector3.Scale(b.size * 0.5f, b.transform.lossyScale));
			Vector3 l = Quaternion.Inverse(rot) * (cs - bc);
			Vector3 q = new Vector3(Mathf.Clamp(l.x, -h.x, h.x), Mathf.Clamp(l.y, -h.y, h.y), Mathf.Clamp(l.z, -h.z, h.z));
			if (q == l)
			{
				// Centre inside: out through the nearest face.
				Vector3 gap = h - Abs(l);
				Vector3 ln;
				if (gap.x < gap.y && gap.x < gap.z)
				{
					ln = new Vector3(Mathf.Sign(l.x), 0f, 0f);
				}
				else if (gap.y < gap.z)
				{
					ln = new Vector3(0f, Mathf.Sign(l.y), 0f);
				}
				else
				{
					ln = new Vector3(0f, 0f, Mathf.Sign(l.z));
				}
				n = rot * ln;
				depth = Vector3.Dot(gap, Abs(ln)) + rs;
			}
			else
			{
				Vector3 d = l - q;
				float dist = d.magnitude;
				if (dist >= rs)
				{
					return false;
				}
				n = rot * (d / dist);
				depth = rs - dist;
			}
			return true;
		}

		static float MaxScale(Transform t)
		{
			Vector3 s = Abs(t.lossyScale);
			return Mathf.Max(s.x, Mathf.Max(s.y, s.z));
		}
	}
}
