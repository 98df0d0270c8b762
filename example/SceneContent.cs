// The game scene's content that the game's code walks or that art fills, as the engine would load
// it: blank skin textures, the world colours, the menus' buttons, the level and world grids, the
// languages screen, the board prefabs, the cameras, the menu cat and its butterfly, and the
// "click me" button. The start and the tests load it alike; what is missing is made blank on demand.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using PathologicalGames;

public static class SceneContent {
	/// <summary>The screens that slide in at x -1.74, and the in-game ones that come in at x 0.</summary>
	public static readonly string[] Screens = { "MainMenuScreen", "ChooseWorldScreen", "ChooseLevelScreen", "OptionsScreen", "LanguagesScreen", "UnlockLevelScreen", "UnlockWorldScreen", "CustomizeScreen", "CustomizeStore", "CatSkinsStore", "NecklaceSkinsStore", "BallsSkinsStore", "SocialScreen", "GlobalRankingsScreen", "FriendsRankingsScreen", "ChooseRankingsScreen", "AddFriendsScreen", "CheckNewFriendsScreen", "FriendsListScreen", "ExitScreen", "SolbeLixAccountTrans", "SolbeLixLoginTrans", "SolbeLixNewAccountTrans", "RateScreen", "UsageInfoScreen" };
	public static readonly string[] GameScreens = { "PauseScreen", "LevelCompletedScreen", "PauseExitScreen", "RestartScreen" };

	public static Transform Field(GameLogic game, string name) {
		return (Transform)typeof(GameLogic).GetField(name).GetValue(game);
	}

	/// <summary>The methods that the scene's buttons send.</summary>
	public static readonly HashSet<string> Methods = new HashSet<string>();

	static GameObject target;

	public static GameLogic Load() {
		GameLogic game = new GameObject("GameLogic").AddComponent<GameLogic>();
		target = game.gameObject;
		game.LanguagesScreen = GameObject.Find("StartMenu/MenuLanguages").transform;
		// Screens wait off to the left, hidden, but for the main menu and the languages, which
		// Awake places.
		foreach (string screen in Screens) {
			Field(game, screen).localPosition = new Vector3(screen == "MainMenuScreen" ? -1.74f : -5.74f, 0f, 0f);
			Field(game, screen).gameObject.SetActive(screen == "MainMenuScreen" || screen == "LanguagesScreen");
		}
		foreach (string screen in GameScreens)
			Field(game, screen).localPosition = new Vector3(-300f, 0f, 0f);
		game.MenuError.localPosition = new Vector3(-5.74f, 0f, 0f);
		game.MenuSuccess.localPosition = new Vector3(0f, 2f, 0f);
		game.catTextures = Textures("Cat", 10);
		game.necklaceTextures = Textures("Necklace", 6);
		game.ballTextures = Textures("Ball", 23);
		game.LevelScreensColors = new Color[10];
		for (int i = 0; i < 10; i++)
			game.LevelScreensColors[i] = new Color(0.1f * i, 0.6f, 1f - 0.1f * i, 1f);

		Transform menu = game.MainMenuScreen;
		Item(menu, "1Play", "RequestPlay", tk2dUIItem.SelectableUI.Button, 0f, 0f);
		Item(menu, "2Customize", "RequestCustomize", tk2dUIItem.SelectableUI.Button, 0f, -0.3f);
		Item(menu, "3Options", "RequestOptions", tk2dUIItem.SelectableUI.Button, 0f, -0.6f);
		Item(menu, "4Social", "RequestSocial", tk2dUIItem.SelectableUI.Button, 0f, -0.9f);
		Item(menu, "6Exit", "RequestExit", tk2dUIItem.SelectableUI.Button, 0f, -1.2f);
		Item(game.ExitScreen, "Yes", "ExitGame", tk2dUIItem.SelectableUI.Button, 0f, 0f);
		Item(game.ExitScreen, "No", "ReturnToMainMenu", tk2dUIItem.SelectableUI.Button, 0.5f, 0f);
		Transform options = game.OptionsScreen;
		Item(options, "Music", "", tk2dUIItem.SelectableUI.ScrollbarH, 0f, 0f).gameObject.tag = "ScrollbarMusic";
		Item(options, "SFX", "", tk2dUIItem.SelectableUI.ScrollbarH, 0f, -0.3f).gameObject.tag = "ScrollbarSFX";
		Item(options, "Languages", "RequestLanguages", tk2dUIItem.SelectableUI.Button, 0f, -0.6f);
		Item(options, "Account", "RequestAccount", tk2dUIItem.SelectableUI.Button, 0f, -0.9f);
		Item(options, "UsageInfo", "RequestUsageInformation", tk2dUIItem.SelectableUI.Button, 0f, -1.2f);
		Item(game.UsageInfoScreen, "Accept", "AcceptUsageInformation", tk2dUIItem.SelectableUI.Info, 0f, 0f);
		Item(game.UsageInfoScreen, "Reject", "RejectUsageInformation", tk2dUIItem.SelectableUI.Info, 0.5f, 0f);
		Item(game.UsageInfoScreen, "BtnReturn", "ReturnToMainMenu", tk2dUIItem.SelectableUI.Button, 0f, -0.6f);
		Item(game.LanguagesScreen, "Content/EN", "ChooseLanguage", tk2dUIItem.SelectableUI.Button, 0f, -0.2f);
		Item(game.LanguagesScreen, "Content/ES", "ChooseLanguage", tk2dUIItem.SelectableUI.Button, 0f, -0.5f);
		Item(game.LanguagesScreen, "BtnReturn", "LanguagesReturn", tk2dUIItem.SelectableUI.Button, 0.8f, -1.2f);
		Item(game.CustomizeScreen, "Store", "RequestCustomizeStore", tk2dUIItem.SelectableUI.Button, 0f, -1.2f);
		Item(game.CustomizeStore, "Cats", "RequestCatSkinsStore", tk2dUIItem.SelectableUI.Button, 0f, 0f);
		Item(game.CustomizeStore, "Necklaces", "RequestNecklaceSkinsStore", tk2dUIItem.SelectableUI.Button, 0f, -0.3f);
		Item(game.CustomizeStore, "Balls", "RequestBallsSkinsStore", tk2dUIItem.SelectableUI.Button, 0f, -0.6f);
		Item(game.PauseScreen, "Resume", "ResumeGame", tk2dUIItem.SelectableUI.Button, 0f, 0f);
		Item(game.PauseScreen, "Restart", "RestartLevel", tk2dUIItem.SelectableUI.Button, 0f, -0.3f);
		Item(game.PauseScreen, "Exit", "returnToLevelSelection", tk2dUIItem.SelectableUI.Button, 0f, -0.6f);
		game.LevelCompletedContent.parent = game.LevelCompletedScreen;
		Item(game.LevelCompletedContent, "Next", "nextLevel", tk2dUIItem.SelectableUI.Button, 0.5f, 0f);
		Item(game.LevelCompletedContent, "Repeat", "repeatLevel", tk2dUIItem.SelectableUI.Button, 0f, 0f);
		Item(game.LevelCompletedContent, "Levels", "returnToLevelSelection", tk2dUIItem.SelectableUI.Button, -0.5f, 0f);
		Item(game.UndoBtnTrans, "", "Undo", tk2dUIItem.SelectableUI.None, 0f, 0f);
		Item(game.Undo10BtnTrans, "", "Undo10", tk2dUIItem.SelectableUI.None, 0f, 0f);
		Item(game.PauseBtnTrans, "", "PauseGame", tk2dUIItem.SelectableUI.None, 0f, 0f);

		// The world list scrolls sideways; the level grid has five levels a row, each with its
		// sprite and, under it, the completed marker.
		game.ChooseWorldScreenContent.parent = game.ChooseWorldScreen;
		for (int world = 1; world <= 10; world++)
			Item(game.ChooseWorldScreenContent, world.ToString(), "ChooseWorld", tk2dUIItem.SelectableUI.Star, (world - 1) * 0.15f, 0f).gameObject.AddComponent<tk2dSlicedSprite>();
		game.ChooseLevelScreenContent.parent = game.ChooseLevelScreen;
		for (int level = 1; level <= 100; level++) {
			Transform entry = Item(game.ChooseLevelScreenContent, level.ToString(), "ChooseLevel", tk2dUIItem.SelectableUI.Level, (level - 1) % 5 * 0.4f, -((level - 1) / 5) * 0.4f);
			entry.Find("Glow").gameObject.AddComponent<tk2dSlicedSprite>();
			entry.Find("Glow/Completed");
		}

		// The board's floor tile answers touches; walls, goals and balls are blank pool objects.
		GameObject floor = new GameObject("Floor") { tag = "WorldFloor" };
		floor.AddComponent<BoxCollider>();
		floor.SetActive(false);
		PoolManager.Pools["Prefabs"].prefabs["Floor"] = floor.transform;

		Tagged("MainCamera", null);
		Tagged("GUICamera", null);
		Tagged("MenuCamera", null).transform.position = new Vector3(0f, 0f, -5f);
		Tagged("MainChar", null);
		Tagged("MenuChar", game.MenuChars);
		Tagged("MenuCharMesh", game.MenuChars).AddComponent<BoxCollider>().size = new Vector3(0.6f, 1.2f, 0.5f);
		game.menuCharFinger.parent = game.MenuChars;
		game.menuCharFinger.localPosition = new Vector3(1.4f, -0.8f, 0f);
		GameObject butterfly = Tagged("MenuButterfly", null);
		butterfly.transform.localPosition = new Vector3(0.71f, -1.16f, 0f);
		butterfly.AddComponent<PauseButterfly>();
		game.pauseButterfly = butterfly;

		new GameObject("ClickMe").AddComponent<Button>();
		return game;
	}

	static Texture[] Textures(string name, int count) {
		Texture[] textures = new Texture[count];
		for (int i = 0; i < count; i++)
			textures[i] = new Texture { name = name + i };
		return textures;
	}

	static GameObject Tagged(string tag, Transform parent) {
		GameObject o = new GameObject(tag) { tag = tag };
		o.transform.parent = parent;
		return o;
	}

	/// <summary>A button at that path under the screen that sends its message to the game.</summary>
	static Transform Item(Transform screen, string path, string method, tk2dUIItem.SelectableUI selectable, float x, float y) {
		Transform t = screen.Find(path);
		t.localPosition = new Vector3(x, y, 0f);
		tk2dUIItem item = t.gameObject.AddComponent<tk2dUIItem>();
		item.Selectable = selectable;
		item.sendMessageTarget = target;
		item.SendMessageOnClickMethodName = method;
		Methods.Add(method);
		return t;
	}
}
