// Stand-in for Unity's input, cameras, colliders and raycasts, and the immediate-mode GUI button.
// Input is what the host sets for the next frame: axes, key downs and touches, and a GUI click.
using System.Collections.Generic;

namespace UnityEngine {
	public enum KeyCode {
		JoystickButton0 = 330,
		JoystickButton1 = 331,
		JoystickButton2 = 332,
		JoystickButton7 = 337
	}

	public enum TouchPhase {
		Began,
		Moved,
		Stationary,
		Ended
	}

	public struct Touch {
		public int fingerId;
		public Vector2 position;
		public TouchPhase phase;

		public Touch(int fingerId, Vector2 position, TouchPhase phase) {
			this.fingerId = fingerId;
			this.position = position;
			this.phase = phase;
		}
	}

	public static class Input {
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		static Touch[] frameTouches = new Touch[0];
		internal static Vector2? click;

		public static float GetAxis(string axisName) {
			float value;
			return axes.TryGetValue(axisName, out value) ? value : 0f;
		}

		public static bool GetKeyDown(KeyCode key) {
			return keysDown.Contains(key);
		}

		public static int touchCount {
			get { return frameTouches.Length; }
		}

		public static Touch[] touches {
			get { return (Touch[])frameTouches.Clone(); }
		}

		/// <summary>Host: an axis stays where it is set until it is set again.</summary>
		public static void SetAxis(string axisName, float value) {
			axes[axisName] = value;
		}

		/// <summary>Host: a key down for the next frame.</summary>
		public static void PressKey(KeyCode key) {
			keysDown.Add(key);
		}

		/// <summary>Host: the touches of the next frame.</summary>
		public static void SetTouches(params Touch[] list) {
			frameTouches = list;
		}

		/// <summary>Host: a mouse click for the next frame, in GUI coordinates (top left origin).</summary>
		public static void Click(float x, float y) {
			click = new Vector2(x, y);
		}

		internal static void EndFrame() {
			keysDown.Clear();
			frameTouches = new Touch[0];
			click = null;
		}

		internal static void Reset() {
			axes.Clear();
			EndFrame();
		}
	}

	public static class GUI {
		public static bool Button(Rect position, string text) {
			return Input.click.HasValue && position.Contains(Input.click.Value);
		}
	}

	public struct Ray {
		public Vector3 origin;

		public Ray(Vector3 origin) {
			this.origin = origin;
		}
	}

	public struct RaycastHit {
		public Transform transform { get; internal set; }
	}

	/// <summary>A box of the given size around its object's position.</summary>
	public class BoxCollider : Component {
		public Vector3 size = new Vector3(1f, 1f, 1f);
	}

	public static class Physics {
		/// <summary>The nearest active collider along the ray, which looks down +z.</summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance) {
			hitInfo = new RaycastHit();
			float nearest = distance;
			foreach (GameObject o in Engine.objects) {
				if (!o.activeInHierarchy)
					continue;
				foreach (Component c in o.components) {
					BoxCollider box = c as BoxCollider;
					if (box == null)
						continue;
					Vector3 p = o.transform.position;
					float d = p.z - box.size.z / 2f - ray.origin.z;
					if (Mathf.Abs(ray.origin.x - p.x) <= box.size.x / 2f && Mathf.Abs(ray.origin.y - p.y) <= box.size.y / 2f && d >= 0f && d <= nearest) {
						nearest = d;
						hitInfo.transform = o.transform;
					}
				}
			}
			return hitInfo.transform != null;
		}
	}

	/// <summary>An orthographic camera looking down +z; rect is its part of the screen.</summary>
	public class Camera : Behaviour {
		public float orthographicSize = 5f;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);

		public float aspect {
			get { return rect.width * Screen.width / (rect.height * Screen.height); }
		}

		public Ray ScreenPointToRay(Vector3 position) {
			Vector3 c = transform.position;
			float vx = (position.x / Screen.width - rect.x) / rect.width * 2f - 1f;
			float vy = (position.y / Screen.height - rect.y) / rect.height * 2f - 1f;
			return new Ray(new Vector3(c.x + vx * orthographicSize * aspect, c.y + vy * orthographicSize, c.z));
		}

		public Vector3 WorldToScreenPoint(Vector3 position) {
			Vector3 c = transform.position;
			float vx = ((position.x - c.x) / (orthographicSize * aspect) + 1f) / 2f;
			float vy = ((position.y - c.y) / orthographicSize + 1f) / 2f;
			return new Vector3((rect.x + vx * rect.width) * Screen.width, (rect.y + vy * rect.height) * Screen.height, position.z - c.z);
		}
	}
}
