// Stand-in for Unity's application services: Application, Screen, SystemInfo, PlayerPrefs (kept in
// a file in the data folder), Resources (read from Resources/ in the build output), and the
// components that only hold what rendering, animation and sound would show.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine {
	public static class Application {
		/// <summary>The scene that LoadLevel asked for, -1 when none.</summary>
		public static int levelRequested = -1;
		public static readonly List<string> openedURLs = new List<string>();
		public static bool quitRequested;
		public static string persistentDataPath { get; private set; }

		internal static void Reset(string dataPath) {
			levelRequested = -1;
			openedURLs.Clear();
			quitRequested = false;
			if (dataPath == null)
				dataPath = persistentDataPath ?? Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "sokoban-cat");
			persistentDataPath = dataPath;
			Directory.CreateDirectory(dataPath);
		}

		public static void LoadLevel(int index) {
			// Only records the index, unlike Unity, which loads that scene; nothing is unloaded or
			// loaded here.
			levelRequested = index;
		}

		public static void OpenURL(string url) {
			// Only records the address, unlike Unity, which opens it in the browser.
			openedURLs.Add(url);
		}

		/// <summary>Ends the host's loop; PlayerPrefs are written on the way out, as Unity does.</summary>
		public static void Quit() {
			quitRequested = true;
			PlayerPrefs.Save();
		}
	}

	public static class Screen {
		/// <summary>
		/// A fixed size, unlike Unity, where these report the real screen or window.
		/// </summary>
		public static int width = 960;
		public static int height = 544;
		public static int sleepTimeout;
	}

	public static class SleepTimeout {
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class SystemInfo {
		public static string deviceModel = "PC";
	}

	/// <summary>Typed values by key, in the file playerprefs.txt of the data folder once saved.</summary>
	public static class PlayerPrefs {
		static Dictionary<string, string> values;

		static string FilePath {
			get { return Path.Combine(Application.persistentDataPath, "playerprefs.txt"); }
		}

		static Dictionary<string, string> Values {
			get {
				if (values == null) {
					values = new Dictionary<string, string>();
					if (File.Exists(FilePath)) {
						foreach (string line in File.ReadAllLines(FilePath)) {
							int tab = line.IndexOf('\t');
							if (tab > 0)
								values[line.Substring(0, tab)] = line.Substring(tab + 1);
						}
					}
				}
				return values;
			}
		}

		internal static void Reload() {
			values = null;
		}

		static string Get(string key, char type) {
			string v;
			return Values.TryGetValue(key, out v) && v.Length > 1 && v[0] == type ? v.Substring(2) : null;
		}

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { Values.Remove(key); }
		public static void DeleteAll() { Values.Clear(); }

		public static int GetInt(string key, int defaultValue = 0) {
			string v = Get(key, 'i');
			return v == null ? defaultValue : int.Parse(v, CultureInfo.InvariantCulture);
		}

		public static float GetFloat(string key, float defaultValue = 0f) {
			string v = Get(key, 'f');
			return v == null ? defaultValue : float.Parse(v, CultureInfo.InvariantCulture);
		}

		public static string GetString(string key, string defaultValue = "") {
			return Get(key, 's') ?? defaultValue;
		}

		public static void SetInt(string key, int value) { Values[key] = "i:" + value.ToString(CultureInfo.InvariantCulture); }
		public static void SetFloat(string key, float value) { Values[key] = "f:" + value.ToString("R", CultureInfo.InvariantCulture); }
		public static void SetString(string key, string value) { Values[key] = "s:" + value; }

		public static void Save() {
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> pair in Values)
				lines.Add(pair.Key + "\t" + pair.Value);
			File.WriteAllLines(FilePath, lines);
		}
	}

	public class TextAsset : Object {
		public string text { get; internal set; }
	}

	public static class Resources {
		/// <summary>The text file Resources/path.txt of the build output, null when there is none.</summary>
		public static Object Load(string path) {
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
			return File.Exists(file) ? new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file) } : null;
		}
	}

	public class Texture : Object {
	}

	public class Material : Object {
		public Texture mainTexture;
	}

	public class AudioClip : Object {
	}

	public class Renderer : Component {
		public bool enabled = true;
	}

	public class MeshRenderer : Renderer {
	}

	public class GUITexture : Behaviour {
		public Color color = new Color(0f, 0f, 0f, 1f);
	}

	public class AnimationState {
		public float speed = 1f;
		public float time;
	}

	/// <summary>Keeps the clip last cross-faded to.</summary>
	public class Animation : Behaviour {
		readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
		string playing;

		public AnimationState this[string name] {
			get {
				AnimationState state;
				if (!states.TryGetValue(name, out state))
					states[name] = state = new AnimationState();
				return state;
			}
		}

		public void CrossFade(string animation) {
			playing = animation;
		}

		public AnimationState CrossFadeQueued(string animation) {
			// Returns the clip's state without queuing it, unlike Unity, which plays the clip
			// after the current one; IsPlaying stays false for it.
			return this[animation];
		}

		public bool IsPlaying(string name) {
			return playing == name;
		}
	}
}
