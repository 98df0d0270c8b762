// Stand-in for the M2H localization package: texts from Resources/Languages/<CODE>.txt, one
// KEY=text a line. The language chosen is remembered in PlayerPrefs; English by default.
using System.Collections.Generic;
using UnityEngine;

public class Language {
	static string current;
	static Dictionary<string, string> texts;

	static Language() {
		Engine.onReset += delegate {
			current = null;
			texts = null;
		};
	}

	public static string CurrentLanguage() {
		if (current == null)
			current = PlayerPrefs.GetString("Language", "EN");
		return current;
	}

	public static void SwitchLanguage(string code) {
		current = code;
		texts = null;
		PlayerPrefs.SetString("Language", code);
	}

	/// <summary>The text of the key in the current language; the key itself when it has none.</summary>
	public static string Get(string key) {
		if (texts == null) {
			texts = new Dictionary<string, string>();
			TextAsset file = Resources.Load("Languages/" + CurrentLanguage()) as TextAsset;
			if (file != null) {
				foreach (string line in file.text.Split('\n')) {
					int equals = line.IndexOf('=');
					if (equals > 0)
						texts[line.Substring(0, equals)] = line.Substring(equals + 1).TrimEnd('\r');
				}
			}
		}
		string text;
		return texts.TryGetValue(key, out text) ? text : key;
	}
}
