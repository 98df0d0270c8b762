// The start. It plays the engine's part and no more: as scene 0 it sets Analytics.gua, loads the
// game scene's content, runs the frame loop and takes commands from standard input, one a line,
// until the input ends or the game quits. After each command it runs the frames the game needs
// and prints what a player would see. The commands are listed in README.md; the tests give them
// through Do and read the same view.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class Program {
	public static GameLogic game;
	static readonly Dictionary<tk2dTextMesh, string> texts = new Dictionary<tk2dTextMesh, string>();
	static string screens = "";
	static string focus = "";
	static string board = "";

	static void Main() {
		Engine.Reset();
		Analytics.gua = new Analytics();
		game = SceneContent.Load();
		Engine.onFrame += ShowTexts;
		GameObject.Find("ClickMe").GetComponent<Button>().addEventListener("click", data => Console.WriteLine("dispatched: click " + data));
		Settle();
		Show();
		string line;
		while (!Application.quitRequested && (line = Console.ReadLine()) != null) {
			try {
				Do(line);
			} catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException) {
				Console.WriteLine("usage: left|right|up|down, a|b|x|start, click METHOD [ITEM], type TAG TEXT, tap COL ROW, hold COL ROW SECONDS, swipe C1 R1 C2 R2, gui X Y, wait SECONDS");
			}
			Show();
		}
		// The program closes: PlayerPrefs are written, as Unity does on quitting.
		PlayerPrefs.Save();
	}

	/// <summary>One command, then the frames the game needs.</summary>
	public static void Do(string line) {
		string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0)
			return;
		switch (w[0]) {
		case "left":
		case "right":
			Stick("Horizontal", w[0] == "right" ? 1f : -1f);
			break;
		case "up":
		case "down":
			Stick("Vertical", w[0] == "up" ? 1f : -1f);
			break;
		case "a":
		case "b":
		case "x":
		case "start":
			Input.PressKey(new Dictionary<string, KeyCode> { { "a", KeyCode.JoystickButton0 }, { "b", KeyCode.JoystickButton1 }, { "x", KeyCode.JoystickButton2 }, { "start", KeyCode.JoystickButton7 } }[w[0]]);
			Engine.Step();
			break;
		case "click":
			Click(w[1], w.Length > 2 ? w[2] : null);
			break;
		case "type":
			GameObject.FindWithTag(w[1]).GetComponent<tk2dUITextInput>().Text = string.Join(" ", w.Skip(2));
			break;
		case "tap":
			Touch(Cell(w, 1), TouchPhase.Began);
			Touch(Cell(w, 1), TouchPhase.Ended);
			break;
		case "hold":
			Touch(Cell(w, 1), TouchPhase.Began);
			for (float t = 0f; t < Number(w[3]); t += Time.fixedDeltaTime)
				Touch(Cell(w, 1), TouchPhase.Stationary);
			Touch(Cell(w, 1), TouchPhase.Ended);
			break;
		case "swipe":
			Touch(Cell(w, 1), TouchPhase.Began);
			Touch(Cell(w, 3), TouchPhase.Moved);
			Touch(Cell(w, 3), TouchPhase.Ended);
			break;
		case "gui":
			// A touch on the screen, which Unity's mouse simulation also makes a GUI click.
			Input.Click(Number(w[1]), Number(w[2]));
			Touch(new Vector2(Number(w[1]), Screen.height - Number(w[2])), TouchPhase.Began);
			Touch(new Vector2(Number(w[1]), Screen.height - Number(w[2])), TouchPhase.Ended);
			break;
		case "wait":
			Engine.Run(Number(w[1]));
			return;
		default:
			throw new FormatException();
		}
		Settle();
	}

	static float Number(string word) {
		return float.Parse(word, CultureInfo.InvariantCulture);
	}

	/// <summary>Runs frames until the game's coroutines are done, 10 s at the most.</summary>
	public static void Settle() {
		for (int i = 0; i < 500 && (i < 10 || Engine.pendingCoroutines > 0); i++)
			Engine.Step();
	}

	static void Stick(string axis, float value) {
		Input.SetAxis(axis, value);
		Engine.Step();
		Input.SetAxis(axis, 0f);
	}

	static void Touch(Vector2 position, TouchPhase phase) {
		Input.SetTouches(new Touch(0, position, phase));
		Engine.Step();
	}

	/// <summary>The screen point of a board cell, column from the left and row from the top.</summary>
	static Vector2 Cell(string[] w, int at) {
		Transform map = GameObject.FindWithTag("MapController").transform;
		Vector3 p = GameObject.FindWithTag("MainCamera").camera.WorldToScreenPoint(map.position + new Vector3(Number(w[at]), -Number(w[at + 1]), 1f));
		return new Vector2(p.x, p.y);
	}

	/// <summary>
	/// A scene button sends the method to the game with the item at that path, or a blank one. It
	/// sends a public method of the game or one that a button of the scene content is set to send.
	/// </summary>
	static void Click(string method, string path) {
		if (!SceneContent.Methods.Contains(method) && !typeof(GameLogic).GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).Any(m => m.Name == method))
			throw new FormatException();
		tk2dUIItem item = null;
		if (path != null)
			item = UnityEngine.Object.FindObjectsOfType<tk2dUIItem>().FirstOrDefault(i => Name(i.transform) == path || i.name == path) ?? new GameObject(path).AddComponent<tk2dUIItem>();
		game.gameObject.SendMessage(method, item);
	}

	static string Name(Transform t) {
		return t.parent == null ? t.name : t.parent.name + "/" + t.name;
	}

	/// <summary>The screens in place: menus at x -1.74, the in-game screens at x 0.</summary>
	public static string OpenScreens() {
		return string.Join(", ", SceneContent.Screens.Concat(SceneContent.GameScreens).Where(name => {
			Transform t = SceneContent.Field(game, name);
			return t.gameObject.activeInHierarchy && (Mathf.Abs(t.localPosition.x + 1.74f) < 0.01f || t.localPosition.x == 0f);
		}));
	}

	/// <summary>The item that has the gamepad focus, "" when none has.</summary>
	public static string Focused() {
		tk2dUIItem selected = UnityEngine.Object.FindObjectsOfType<tk2dUIItem>().FirstOrDefault(i => i.selected);
		return selected == null ? "" : Name(selected.transform);
	}

	static void Show() {
		string open = OpenScreens();
		if (open != screens)
			Console.WriteLine("screen: " + (open == "" ? "none" : open));
		screens = open;
		string focused = Focused();
		if (focused != focus && focused != "")
			Console.WriteLine("focus: " + focused);
		focus = focused;
		if (MasterAudio.soundsPlayed.Count > 0)
			Console.WriteLine("sounds: " + string.Join(", ", MasterAudio.soundsPlayed));
		MasterAudio.soundsPlayed.Clear();
		foreach (string url in Application.openedURLs)
			Console.WriteLine("opened: " + url);
		Application.openedURLs.Clear();
		foreach (Exception e in Engine.errors)
			Console.WriteLine("error: " + e);
		Engine.errors.Clear();
		string now = GameObject.FindWithTag("MainCamera").activeSelf ? Board() : "";
		if (now != board)
			Console.Write(now);
		board = now;
	}

	/// <summary>Each text that a frame changed, so that a text changed twice shows both.</summary>
	static void ShowTexts() {
		foreach (tk2dTextMesh text in UnityEngine.Object.FindObjectsOfType<tk2dTextMesh>()) {
			string old;
			if ((texts.TryGetValue(text, out old) ? old : "") != text.text)
				Console.WriteLine("text " + Name(text.transform) + ": " + text.text);
			texts[text] = text.text;
		}
	}

	/// <summary>The board as the player sees it: # wall, . goal, $ ball, * ball on goal, @ cat, + cat on goal.</summary>
	public static string Board() {
		Transform map = GameObject.FindWithTag("MapController").transform;
		Dictionary<string, HashSet<int>> cells = new Dictionary<string, HashSet<int>>();
		foreach (string kind in new string[] { "Wall", "Goal", "Ball", "Cat" })
			cells[kind] = new HashSet<int>();
		int width = 0, height = 0;
		for (int i = 0; i < map.childCount; i++) {
			Transform t = map.GetChild(i);
			if (t.gameObject.activeSelf && cells.ContainsKey(t.name))
				cells[t.name].Add(Mark(t.localPosition, ref width, ref height));
		}
		cells["Cat"].Add(Mark(GameObject.FindWithTag("MainChar").transform.position - map.position, ref width, ref height));
		string text = "";
		for (int y = 0; y < height; y++) {
			string row = "";
			for (int x = 0; x < width; x++) {
				int cell = y * 1000 + x;
				bool goal = cells["Goal"].Contains(cell);
				row += cells["Wall"].Contains(cell) ? '#' : cells["Ball"].Contains(cell) ? (goal ? '*' : '$') : cells["Cat"].Contains(cell) ? (goal ? '+' : '@') : (goal ? '.' : ' ');
			}
			text += row.TrimEnd() + "\n";
		}
		return text;
	}

	static int Mark(Vector3 at, ref int width, ref int height) {
		int x = Mathf.RoundToInt(at.x), y = -Mathf.RoundToInt(at.y);
		width = Math.Max(width, x + 1);
		height = Math.Max(height, y + 1);
		return y * 1000 + x;
	}
}
