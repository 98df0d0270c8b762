/*
 * Checks what a launch brings up from stored preferences: the languages screen on a first start,
 * loaded progress, volumes and paid items, and the dropping of an altered save. It also checks the
 * exit screen and how scene clicks are dispatched. Each test writes prefs or marks purchases
 * before calling GameTest's Launch.
 */
using System;
using System.IO;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.PSM.Services;
using Xunit;

public class StartTests : GameTest {
	[Fact]
	public void FirstStartOpensTheLanguagesAndLaterStartsTheMainMenu() {
		Assert.Equal("MainMenuScreen", Screens);
		// With all obscured prefs deleted, the next launch counts as a first start.
		ObscuredPrefs.DeleteAll();
		ObscuredPrefs.Save();
		Launch();
		Assert.Equal("LanguagesScreen", Screens);
		Assert.Equal(5, game.LanguagesScreen.Find("Content/EN/ButtonGraphic/TextEN").GetComponent<tk2dTextMesh>().textureGradient);
	}

	[Fact]
	public void WithoutSceneZeroTheGameAsksForIt() {
		Launch(false);
		Assert.Equal(0, Application.levelRequested);
		Assert.Null(PlaylistController.Instances[0].CurrentPlaylistClip);
	}

	[Fact]
	public void SavedProgressAndVolumesAreLoaded() {
		// 70 levels stored at 4 make 210 stars, which is enough for world 2 but not for world 3.
		SaveProgress(1, 70, 4);
		PlayerPrefs.SetFloat("MusicLevel", 0.4f);
		PlayerPrefs.Save();
		Launch();
		Assert.Equal("210 / 3000", game.starCountWorldSelector.text);
		Assert.False(Locked(2));
		Assert.True(Locked(3));
		Assert.Equal(0.4f, MasterAudio.PlaylistMasterVolume);
		Assert.Same(game.catTextures[1], NextCat());
	}


	[Fact]
	public void RestoredTicketsOpenWhatWasPaidFor() {
		// Paid marks are read at launch: world 5 opens while world 4 stays locked, and all cat
		// skins show as unlocked.
		InAppPurchaseDialog.MarkPaid("LEVP05");
		InAppPurchaseDialog.MarkPaid("ALLCAT");
		Launch();
		Assert.False(Locked(5));
		Assert.True(Locked(4));
		Assert.True(game.CatSkinsStoreAllUnlocked.activeSelf);
		Assert.Same(game.catTextures[1], NextCat());
	}

	[Fact]
	public void ATamperedSaveIsCaughtAndDropped() {
		SaveProgress(1, 70, 4);
		string file = Path.Combine(Application.persistentDataPath, "playerprefs.txt");
		string[] lines = File.ReadAllLines(file);
		for (int i = 0; i < lines.Length; i++) {
			// The key plus its tab fills 18 characters, so index 25 lies inside the stored value.
			// Replace swaps every occurrence of that character in the line, switching between 'A'
			// and 'B'.
			if (lines[i].StartsWith("LevelPackLevels_1\t"))
				lines[i] = lines[i].Replace(lines[i][25], lines[i][25] == 'A' ? 'B' : 'A');
		}
		File.WriteAllLines(file, lines);
		Launch();
		// The altered value is not accepted, so no stars load, and after a restart byte 10 is
		// still 0.
		Assert.Equal("0 / 3000", game.starCountWorldSelector.text);
		Restart();
		Assert.Equal(0, ObscuredPrefs.GetByteArray("LevelPackLevels_1", 0, 100)[10]);
		Assert.Equal("0 / 3000", game.starCountWorldSelector.text);
	}

	[Fact]
	public void TheExitScreenQuits() {
		Do("b");
		Assert.Equal("ExitScreen", Screens);
		Do("click ExitGame");
		Assert.True(Application.quitRequested);
	}

	[Fact]
	public void AClickSendsOnlyWhatASceneButtonSendsAndAWrongValueIsLogged() {
		Do("click RequestPlay", "click ChooseWorld 1", "click ChooseLevel 4");
		// Clicking startNewGame throws a FormatException and leaves the screens as they were.
		// ShowSuccess with "Play" does not throw; instead a single ArgumentException is recorded
		// in Engine.errors.
		Assert.Throws<FormatException>(() => Program.Do("click startNewGame"));
		Assert.Equal("ChooseLevelScreen, UnlockLevelScreen", Screens);
		Program.Do("click ShowSuccess Play");
		Assert.IsType<ArgumentException>(Assert.Single(Engine.errors));
	}

	[Fact]
	public void TheClickMeButtonDispatchesHello() {
		object received = null;
		GameObject.Find("ClickMe").GetComponent<Button>().addEventListener("click", data => received = data);
		// Only the second point lands on ClickMe, and its listener then receives "hello".
		Do("gui 10 10");
		Assert.Null(received);
		Do("gui 480 272");
		Assert.Equal("hello", received);
	}
}
