// Stand-in for the Unity engine's objects, game objects, components and transforms. Not Unity; only what this game calls.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions
	{
		DontRequireReceiver
	}

	public class Object
	{
		internal bool destroyed;

		public virtual string name { get; set; }

		static bool Alive(Object o) => (object)o != null && !o.destroyed;

		/// <summary>
		/// As in Unity, a destroyed object equals null.
		/// </summary>
		public static implicit operator bool(Object o) => Alive(o);
		public static bool operator ==(Object a, Object b) => Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;
		public static bool operator !=(Object a, Object b) => !(a == b);
		public override bool Equals(object o) => this == o as Object;
		public override int GetHashCode() => base.GetHashCode();

		/// <summary>
		/// Destroyed at the end of the frame, as in Unity.
		/// </summary>
		public static void Destroy(Object obj) => Engine.pendingDestroy.Add(obj);

		public static T Instantiate<T>(T original, Transform parent = null) where T : Object => (T)Clone(original, parent);

		// Builds a copy of the original's tree, copies the component fields with references into the
		// tree pointing at the copies, then wakes the copy's active components.
		static Object Clone(Object original, Transform parent)
		{
			GameObject src = original as GameObject ?? ((Component)original).gameObject;
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			var pairs = new List<Component>();
			GameObject root = CloneTree(src, parent, map, pairs);
			root.name = src.name + "(Clone)";
			if (parent == null)
			{
				root.transform.localPosition = src.transform.position;
				root.transform.localRotation = src.transform.rotation;
			}
			foreach (Component c in pairs)
			{
				Component n = (Component)map[c];
				if (c is Behaviour b)
					((Behaviour)n).enabledState = b.enabledState;
				for (System.Type t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				{
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						// MonoBehaviours copy what Unity serializes; the engine's own components copy all.
						if (f.IsInitOnly || f.IsDefined(typeof(System.NonSerializedAttribute)) || !Copyable(f.FieldType) || c is MonoBehaviour && !f.IsPublic && !f.IsDefined(typeof(SerializeField)))
							continue;
						f.SetValue(n, CloneValue(f.GetValue(c), map));
					}
				}
			}
			root.RefreshTree();
			return map[original];
		}

		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<Component> pairs)
		{
			var go = new GameObject(src.name) { tag = src.tag, layer = src.layer, activeSelf = src.activeSelf };
			Transform t = go.transform, st = src.transform;
			t.localPosition = st.localPosition;
			t.localRotation = st.localRotation;
			t.localScale = st.localScale;
			t.Link(parent);
			map[src] = go;
			map[st] = t;
			foreach (Component c in src.components)
			{
				if (c is Transform)
					continue;
				Component n = (Component)System.Activator.CreateInstance(c.GetType(), true);
				go.Attach(n);
				map[c] = n;
				pairs.Add(c);
			}
			foreach (Transform child in st.children)
				CloneTree(child.gameObject, t, map, pairs);
			return go;
		}

		/// <summary>
		/// Fields of any other reference type, such as a class marked Serializable, are not copied
		/// in this stub, so the copy keeps what its constructor gave; Unity copies such serialized
		/// fields by value. Lists and arrays are copied, but a class element in them is shared with
		/// the original here, where Unity would copy it too.
		/// </summary>
		static bool Copyable(System.Type t) => t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.IsArray || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

		static object CloneValue(object v, Dictionary<Object, Object> map)
		{
			switch (v)
			{
				case Object o:
					return map.TryGetValue(o, out Object m) ? m : o;
				case System.Array a:
					var copy = (System.Array)a.Clone();
					if (!a.GetType().GetElementType().IsValueType)
						for (int i = 0; i < a.Length; i++)
							copy.SetValue(CloneValue(a.GetValue(i), map), i);
					return copy;
				case IList l:
					var list = (IList)System.Activator.CreateInstance(v.GetType());
					foreach (object x in l)
						list.Add(CloneValue(x, map));
					return list;
			}
			return v;
		}
	}

	public sealed class GameObject : Object
	{
		/// <summary>
		/// Every live GameObject; physics walks it.
		/// </summary>
		internal static readonly List<GameObject> all = new List<GameObject>();
		internal readonly List<Component> components = new List<Component>();

		/// <summary>
		/// Any string is accepted as a tag in this stub, unlike Unity, which throws when the tag is
		/// not defined in the project's tag list.
		/// </summary>
		public string tag = "Untagged";
		public int layer;
		public Transform transform { get; }
		public GameObject gameObject => this;
		public bool activeSelf { get; internal set; } = true;
		public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public GameObject(string name = "New Game Object")
		{
			this.name = name;
			transform = new Transform();
			Attach(transform);
			all.Add(this);
		}

		internal void Attach(Component c)
		{
			c.gameObject = this;
			components.Add(c);
			if (c is Behaviour b)
				Engine.behaviours.Add(b);
		}

		/// <summary>
		/// Gives Awake, OnEnable and OnDisable to the components of this tree whose state changed.
		/// </summary>
		internal void RefreshTree()
		{
			foreach (Component c in components.ToArray())
				(c as Behaviour)?.Refresh();
			foreach (Transform t in transform.children.ToArray())
				t.gameObject.RefreshTree();
		}

		public void SetActive(bool value)
		{
			if (activeSelf == value)
				return;
			bool was = activeInHierarchy;
			activeSelf = value;
			if (was != activeInHierarchy)
				RefreshTree();
		}

		public T AddComponent<T>() where T : Component
		{
			T c = (T)System.Activator.CreateInstance(typeof(T), true);
			Attach(c);
			(c as Behaviour)?.Refresh();
			return c;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
		public T[] GetComponents<T>() => components.OfType<T>().ToArray();
		public T GetComponentInChildren<T>(bool includeInactive = false) => Tree(includeInactive).SelectMany(g => g.components).OfType<T>().FirstOrDefault();
		public T[] GetComponentsInChildren<T>() => Tree(false).SelectMany(g => g.components).OfType<T>().ToArray();

		public T GetComponentInParent<T>()
		{
			for (Transform t = transform; t != null; t = t.parent)
			{
				if (t.gameObject.activeInHierarchy)
					foreach (T c in t.gameObject.components.OfType<T>())
						return c;
			}
			return default;
		}

		// Depth first, this object first; inactive objects only when asked.
		IEnumerable<GameObject> Tree(bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy)
				yield break;
			yield return this;
			foreach (Transform t in transform.children.ToArray())
				foreach (GameObject g in t.gameObject.Tree(includeInactive))
					yield return g;
		}

		public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

		/// <summary>
		/// Calls the method on every MonoBehaviour of this object (none when it is inactive).
		/// </summary>
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (activeInHierarchy)
				foreach (Component c in components.ToArray())
					if (c is MonoBehaviour)
						Engine.Call(c, methodName, value);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public override string name { get => gameObject.name; set => gameObject.name = value; }

		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
		public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
		public void SendMessage(string methodName, SendMessageOptions options) => gameObject.SendMessage(methodName, options);
	}

	public class Behaviour : Component
	{
		internal bool enabledState = true, awoken, live, started;

		public bool enabled
		{
			get => enabledState;
			set
			{
				enabledState = value;
				Refresh();
			}
		}

		/// <summary>
		/// Awake the first time its object is active; OnEnable or OnDisable when "enabled on an active
		/// object" changes (live).
		/// </summary>
		internal void Refresh()
		{
			if (!awoken && !destroyed && gameObject.activeInHierarchy)
			{
				awoken = true;
				Engine.Call(this, "Awake");
			}
			bool on = awoken && !destroyed && enabledState && gameObject.activeInHierarchy;
			if (on == live)
				return;
			live = on;
			Engine.Call(this, on ? "OnEnable" : "OnDisable");
		}
	}

	public class MonoBehaviour : Behaviour
	{
	}

	public class Transform : Component
	{
		Transform parentT;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		public Transform parent => parentT;
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];

		internal void Link(Transform p)
		{
			parentT?.children.Remove(this);
			parentT = p;
			p?.children.Add(this);
		}

		/// <summary>
		/// As in Unity, the world position, rotation and scale stay unless worldPositionStays is false.
		/// </summary>
		public void SetParent(Transform p, bool worldPositionStays = true)
		{
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			bool was = gameObject.activeInHierarchy;
			Link(p);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				localScale = p == null ? scale : Div(scale, p.lossyScale);
			}
			if (was != gameObject.activeInHierarchy)
				gameObject.RefreshTree();
		}

		public Vector3 position
		{
			get => parentT == null ? localPosition : parentT.TransformPoint(localPosition);
			set => localPosition = parentT == null ? value : parentT.InverseTransformPoint(value);
		}

		public Quaternion rotation
		{
			get => parentT == null ? localRotation : parentT.rotation * localRotation;
			set => localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
		}

		public Vector3 lossyScale => parentT == null ? localScale : Vector3.Scale(parentT.lossyScale, localScale);
		public Vector3 forward => rotation * Vector3.forward;
		public Vector3 up => rotation * Vector3.up;
		public Vector3 right => rotation * Vector3.right;

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 v = localPosition + localRotation * Vector3.Scale(localScale, p);
			return parentT == null ? v : parentT.TransformPoint(v);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 v = parentT == null ? p : parentT.InverseTransformPoint(p);
			return Div(Quaternion.Inverse(localRotation) * (v - localPosition), localScale);
		}

		// A zero scale gives zero rather than infinity, as Unity's safe inverse does.
		static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
	}
}
