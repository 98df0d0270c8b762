// Stand-in for the Unity 4 engine's runtime, not the engine itself: the scene's objects, the
// lifecycle calls (Awake, Start, FixedUpdate, Update, OnGUI), coroutines and the frame loop,
// headless and deterministic. The host (the example program or a test) resets it and steps frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	public sealed class Coroutine {
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string name;
		internal object wait;
		internal float resumeAt;
		internal long ticket;
		internal bool done;
	}

	public static class Engine {
		internal static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly HashSet<Component> awoken = new HashSet<Component>();
		static readonly HashSet<Component> started = new HashSet<Component>();
		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		static long tickets;
		internal static bool running;

		/// <summary>Exceptions thrown by the game's code during a frame, as Unity's console would log them.</summary>
		public static readonly List<Exception> errors = new List<Exception>();
		/// <summary>Other stand-ins drop their static state here, as a new run of the program would.</summary>
		public static event Action onReset;
		/// <summary>Called at the end of each frame, for the host to show what it drew.</summary>
		public static event Action onFrame;

		/// <summary>An empty scene and a new run; the data folder is kept unless another is given.</summary>
		public static void Reset(string dataPath = null) {
			objects.Clear();
			coroutines.Clear();
			awoken.Clear();
			started.Clear();
			errors.Clear();
			running = false;
			Time.frameCount = 0;
			Input.Reset();
			Application.Reset(dataPath);
			PlayerPrefs.Reload();
			if (onReset != null)
				onReset();
		}

		public static int pendingCoroutines {
			get { return coroutines.FindAll(c => !c.done).Count; }
		}

		public static void Run(float seconds) {
			Step(Mathf.RoundToInt(seconds / Time.fixedDeltaTime));
		}

		public static void Step(int frames = 1) {
			for (int i = 0; i < frames; i++)
				Frame();
		}

		static void Frame() {
			Time.time = Time.frameCount * Time.fixedDeltaTime;
			if (!running) {
				running = true;
				foreach (Component c in AllComponents(false))
					Awake(c);
			}
			foreach (Component c in AllComponents(true)) {
				if (awoken.Contains(c) && started.Add(c))
					Call(c, "Start");
			}
			CallAll("FixedUpdate");
			Resume(typeof(WaitForFixedUpdate));
			CallAll("Update");
			Resume(null);
			CallAll("OnGUI");
			coroutines.RemoveAll(c => c.done);
			Time.frameCount++;
			Input.EndFrame();
			if (onFrame != null)
				onFrame();
		}

		static List<Component> AllComponents(bool activeOnly) {
			List<Component> list = new List<Component>();
			foreach (GameObject o in objects.ToArray()) {
				if (activeOnly && !o.activeInHierarchy)
					continue;
				foreach (Component c in o.components.ToArray()) {
					if (c is MonoBehaviour && (!activeOnly || ((Behaviour)c).enabled))
						list.Add(c);
				}
			}
			return list;
		}

		static void CallAll(string method) {
			foreach (Component c in AllComponents(true)) {
				if (started.Contains(c))
					Call(c, method);
			}
		}

		internal static void Awake(Component c) {
			if (awoken.Add(c))
				Call(c, "Awake");
		}

		static void Call(Component c, string method) {
			MethodInfo m = FindMethod(c.GetType(), method, 0);
			if (m == null)
				return;
			try {
				m.Invoke(c, null);
			} catch (TargetInvocationException e) {
				errors.Add(e.InnerException);
			}
		}

		/// <summary>The method of that name, private ones and those of base classes too.</summary>
		internal static MethodInfo FindMethod(Type type, string name, int parameters) {
			string key = type.FullName + "." + name + "/" + parameters;
			MethodInfo found;
			if (methods.TryGetValue(key, out found))
				return found;
			for (Type t = type; t != null && found == null; t = t.BaseType) {
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (m.Name == name && m.GetParameters().Length == parameters)
						found = m;
				}
			}
			methods[key] = found;
			return found;
		}

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string name) {
			Coroutine c = new Coroutine { owner = owner, routine = routine, name = name };
			Advance(c);
			if (!c.done)
				coroutines.Add(c);
			return c;
		}

		internal static void Stop(MonoBehaviour owner, string name) {
			foreach (Coroutine c in coroutines) {
				if (c.owner == owner && c.name == name)
					c.done = true;
			}
		}

		static void Advance(Coroutine c) {
			try {
				if (!c.routine.MoveNext()) {
					c.done = true;
					return;
				}
			} catch (Exception e) {
				errors.Add(e);
				c.done = true;
				return;
			}
			c.wait = c.routine.Current;
			c.ticket = ++tickets;
			WaitForSeconds seconds = c.wait as WaitForSeconds;
			if (seconds != null)
				c.resumeAt = Time.time + seconds.seconds;
		}

		/// <summary>
		/// Resumes the coroutines that wait for this phase: WaitForFixedUpdate after FixedUpdate,
		/// null and a finished WaitForSeconds after Update. A coroutine that yields again during the
		/// phase waits for the next frame.
		/// </summary>
		static void Resume(Type phase) {
			long last = tickets;
			foreach (Coroutine c in coroutines.ToArray()) {
				if (c.done || c.ticket > last)
					continue;
				Type waiting = c.wait is WaitForSeconds ? null : (c.wait == null ? null : c.wait.GetType());
				if (waiting != phase || (c.wait is WaitForSeconds && Time.time < c.resumeAt))
					continue;
				Advance(c);
			}
		}
	}

	public static class Time {
		public static float time;
		public static int frameCount;

		public static float deltaTime {
			get { return fixedDeltaTime; }
		}

		public static float fixedDeltaTime {
			get { return 0.02f; }
		}
	}

	public sealed class WaitForFixedUpdate {
	}

	public sealed class WaitForSeconds {
		internal float seconds;

		public WaitForSeconds(float seconds) {
			this.seconds = seconds;
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute {
	}
}
