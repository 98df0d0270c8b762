// Stand-in for Unity's scene objects: GameObject, Component, Transform and the behaviours. The
// game's scene is not written, so a lookup by name, path or tag makes a blank object when none
// exists, and GetComponent adds the component an object lacks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		string objectName;

		public virtual string name {
			get { return objectName; }
			set { objectName = value; }
		}

		/// <summary>The components of that type on active objects.</summary>
		public static T[] FindObjectsOfType<T>() where T : Component {
			List<T> found = new List<T>();
			foreach (GameObject o in Engine.objects.ToArray()) {
				if (!o.activeInHierarchy)
					continue;
				foreach (Component c in o.components) {
					if (c is T)
						found.Add((T)c);
				}
			}
			return found.ToArray();
		}

		/// <summary>A copy of a prefab, its components and children with it.</summary>
		public static Transform Instantiate(Transform original) {
			return original.gameObject.Copy(null).transform;
		}
	}

	public class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		bool active = true;
		public string tag = "Untagged";

		public GameObject(string name) {
			this.name = name;
			Engine.objects.Add(this);
			AddComponent(typeof(Transform));
		}

		public Transform transform {
			get { return (Transform)components[0]; }
		}

		public bool activeSelf {
			get { return active; }
		}

		public bool activeInHierarchy {
			get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public Animation animation {
			get { return GetComponent<Animation>(); }
		}

		public Camera camera {
			get { return GetComponent<Camera>(); }
		}

		public void SetActive(bool value) {
			active = value;
		}

		public T AddComponent<T>() where T : Component {
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type) {
			Component c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			components.Add(c);
			// The game's own components get their scene references as a scene would assign them.
			if (type.Assembly != typeof(GameObject).Assembly) {
				foreach (FieldInfo f in type.GetFields(BindingFlags.Public | BindingFlags.Instance)) {
					if (typeof(Object).IsAssignableFrom(f.FieldType) && f.GetValue(c) == null)
						f.SetValue(c, Blank(f.FieldType, f.Name));
				}
			}
			if (Engine.running)
				Engine.Awake(c);
			return c;
		}

		static Object Blank(Type type, string name) {
			if (type == typeof(GameObject))
				return new GameObject(name);
			if (typeof(Component).IsAssignableFrom(type))
				return new GameObject(name).GetComponent(type);
			Object o = (Object)Activator.CreateInstance(type);
			o.name = name;
			return o;
		}

		public T GetComponent<T>() where T : Component {
			return (T)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type) {
			foreach (Component c in components) {
				if (type.IsInstanceOfType(c))
					return c;
			}
			return AddComponent(type);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component {
			List<T> found = new List<T>();
			Collect(found, includeInactive);
			return found.ToArray();
		}

		void Collect<T>(List<T> found, bool includeInactive) where T : Component {
			if (!includeInactive && !activeInHierarchy)
				return;
			foreach (Component c in components) {
				if (c is T)
					found.Add((T)c);
			}
			foreach (Transform child in transform.children)
				child.gameObject.Collect(found, includeInactive);
		}

		/// <summary>
		/// Calls the method on each of the object's behaviours, with the value when it takes one; a
		/// method that returns IEnumerator is started as a coroutine.
		/// </summary>
		public void SendMessage(string methodName, object value = null) {
			bool received = false;
			foreach (Component c in components.ToArray()) {
				MonoBehaviour b = c as MonoBehaviour;
				if (b == null)
					continue;
				MethodInfo m = Engine.FindMethod(c.GetType(), methodName, 1) ?? Engine.FindMethod(c.GetType(), methodName, 0);
				if (m == null)
					continue;
				received = true;
				object result;
				try {
					result = m.Invoke(c, m.GetParameters().Length == 1 ? new object[] { value } : null);
				} catch (TargetInvocationException e) {
					Engine.errors.Add(e.InnerException);
					continue;
				} catch (ArgumentException e) {
					// A value the method can't take is logged, as Unity does.
					Engine.errors.Add(e);
					continue;
				}
				if (result is IEnumerator)
					b.StartCoroutine((IEnumerator)result);
			}
			if (!received)
				Engine.errors.Add(new MissingMethodException(name, methodName));
		}

		internal GameObject Copy(Transform parent) {
			GameObject copy = new GameObject(name) { tag = tag, active = active };
			copy.transform.parent = parent;
			copy.transform.localPosition = transform.localPosition;
			copy.transform.localEulerAngles = transform.localEulerAngles;
			copy.transform.localScale = transform.localScale;
			for (int i = 1; i < components.Count; i++) {
				Component c = components[i].Copy();
				c.gameObject = copy;
				copy.components.Add(c);
			}
			foreach (Transform child in transform.children.ToArray())
				child.gameObject.Copy(copy.transform);
			return copy;
		}

		/// <summary>The object at that path from the scene's root, made blank when missing.</summary>
		public static GameObject Find(string path) {
			string[] parts = path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			GameObject root = Engine.objects.Find(o => o.name == parts[0] && o.transform.parent == null && o.activeInHierarchy) ?? new GameObject(parts[0]);
			return root.transform.Find(string.Join("/", parts, 1, parts.Length - 1)).gameObject;
		}

		/// <summary>The first object with that tag, an active one first, made blank when none has it.</summary>
		public static GameObject FindWithTag(string tag) {
			return Engine.objects.Find(o => o.tag == tag && o.activeInHierarchy) ?? Engine.objects.Find(o => o.tag == tag) ?? new GameObject(tag) { tag = tag };
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }

		/// <summary>A component is named after its object.</summary>
		public override string name {
			get { return gameObject.name; }
			set { gameObject.name = value; }
		}

		public Transform transform {
			get { return gameObject.transform; }
		}

		public Animation animation {
			get { return gameObject.animation; }
		}

		public T GetComponent<T>() where T : Component {
			return gameObject.GetComponent<T>();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component {
			return gameObject.GetComponentsInChildren<T>(includeInactive);
		}

		internal Component Copy() {
			return (Component)MemberwiseClone();
		}
	}

	/// <summary>Position, angles and scale with no rotation maths: a position is the parents' plus the local one.</summary>
	public class Transform : Component {
		Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition { get; set; }
		public Vector3 localEulerAngles { get; set; }
		public Vector3 localScale { get; set; }

		Transform() {
			localScale = new Vector3(1f, 1f, 1f);
		}

		public Vector3 position {
			get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
			set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
		}

		/// <summary>Setting the parent keeps the world position, as Unity does.</summary>
		public Transform parent {
			get { return parentTransform; }
			set {
				Vector3 keep = position;
				if (parentTransform != null)
					parentTransform.children.Remove(this);
				parentTransform = value;
				if (value != null)
					value.children.Add(this);
				position = keep;
			}
		}

		public int childCount {
			get { return children.Count; }
		}

		public Transform GetChild(int index) {
			return children[index];
		}

		/// <summary>The descendant at that path, inactive ones too, made blank when missing.</summary>
		public Transform Find(string path) {
			Transform t = this;
			foreach (string part in path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries)) {
				Transform next = t.children.Find(c => c.name == part);
				if (next == null) {
					next = new GameObject(part).transform;
					next.parent = t;
					next.localPosition = new Vector3(0f, 0f, 0f);
				}
				t = next;
			}
			return t;
		}

		public Transform FindChild(string name) {
			return Find(name);
		}

		public void Translate(Vector3 translation) {
			localPosition = localPosition + translation;
		}

		public void Translate(float x, float y, float z) {
			Translate(new Vector3(x, y, z));
		}

		public void Rotate(float x, float y, float z) {
			localEulerAngles = localEulerAngles + new Vector3(x, y, z);
		}
	}

	public class Behaviour : Component {
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour {
		public Coroutine StartCoroutine(IEnumerator routine) {
			return Engine.Start(this, routine, null);
		}

		/// <summary>Starts the method of that name, private ones too; StopCoroutine(name) can stop it.</summary>
		public Coroutine StartCoroutine(string methodName, object value = null) {
			MethodInfo m = Engine.FindMethod(GetType(), methodName, value == null ? 0 : 1);
			return Engine.Start(this, (IEnumerator)m.Invoke(this, value == null ? null : new object[] { value }), methodName);
		}

		public void StopCoroutine(string methodName) {
			Engine.Stop(this, methodName);
		}
	}
}
