// The game as the start runs it, over a data folder of its own, so each test begins from a fresh
// scene and fresh saves. The engine's state is static, as Unity's is: the tests run one at a time.
using System;
using System.IO;
using System.Reflection;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable {
	readonly string data = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

	protected GameLogic game {
		get { return Program.game; }
	}

	/// <summary>A later start: the languages were chosen on the first one.</summary>
	protected GameTest() {
		Engine.Reset(data);
		ObscuredPrefs.SetBool("GameFirstStart", false);
		ObscuredPrefs.Save();
		Launch();
	}

	/// <summary>A run of the program over the data folder as it is, from scene 0 unless told not to.</summary>
	protected void Launch(bool sceneZero = true) {
		Engine.Reset(data);
		if (sceneZero)
			Analytics.gua = new Analytics();
		Program.game = SceneContent.Load();
		Program.Settle();
		Assert.Empty(Engine.errors);
	}

	/// <summary>The player quits and starts the game again.</summary>
	protected void Restart() {
		Application.Quit();
		Launch();
	}

	protected void Do(params string[] commands) {
		foreach (string command in commands) {
			Program.Do(command);
			Assert.Empty(Engine.errors);
		}
	}

	protected void Wait(float seconds) {
		Engine.Run(seconds);
		Assert.Empty(Engine.errors);
	}

	protected string Screens {
		get { return Program.OpenScreens(); }
	}

	protected T Get<T>(string field) {
		return (T)typeof(GameLogic).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
	}

	protected static string Tagged(string tag) {
		return GameObject.FindWithTag(tag).GetComponent<tk2dTextMesh>().text;
	}

	/// <summary>Saved progress of a pack: its first levels at that value (n stars = n + 1), the next open.</summary>
	protected static void SaveProgress(int pack, int levels, byte value) {
		byte[] bytes = new byte[100];
		for (int i = 0; i < levels; i++)
			bytes[i] = value;
		bytes[levels] = 1;
		ObscuredPrefs.SetByteArray("LevelPackLevels_" + pack, bytes);
		ObscuredPrefs.Save();
	}

	/// <summary>An account on the service, with a best score when one is given.</summary>
	protected void Account(string name, int score = 0) {
		CBManager.instance.CreateUser(name, "secret", name + "@mail.example", null);
		if (score > 0) {
			CBManager.instance.Login(name, "secret");
			Wait(1.1f);
			CBManager.instance.LeaderboardScore(null, score.ToString(), "5");
			CBManager.instance.Logout();
		}
		Wait(1.1f);
	}

	/// <summary>The player logs in to a new account from the main menu.</summary>
	protected void LogIn(string name) {
		Account(name);
		Do("type SolbeLixUsernameLogin " + name, "type SolbeLixPasswordLogin secret", "click SolbeLixLogin");
		Assert.Equal(name, Tagged("SolbeLixCurrUsername"));
	}

	/// <summary>The next cat skin the customize screen offers.</summary>
	protected Texture NextCat() {
		Do("click RequestCustomize", "click NextCustomizeCat");
		return game.catMaterial.mainTexture;
	}

	protected bool Locked(int world) {
		return game.ChooseWorldScreenContent.Find(world + "/Padlock").gameObject.activeSelf;
	}

	public void Dispose() {
		Directory.Delete(data, true);
	}
}
