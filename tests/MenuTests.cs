/*
 * Walks the menus by clicks and by the gamepad commands up, down, left, right, a and b, checking
 * which screens are open, which item has the focus, and what survives a Restart. Each test starts
 * on the main menu of a later start, and tests that need other saves write them and Launch again.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;

public class MenuTests : GameTest {
	/// <summary>
	/// ReturnToMainMenu goes back one level, so back is the screen the opener was clicked on, not
	/// always the main menu.
	/// </summary>
	void OpensAndReturns(string opener, string screen, string back) {
		Do("click " + opener);
		Assert.Equal(screen, Screens);
		Do("click ReturnToMainMenu");
		Assert.Equal(back, Screens);
	}

	[Fact]
	public void EveryScreenOpensAndReturns() {
		OpensAndReturns("RequestPlay", "ChooseWorldScreen", "MainMenuScreen");
		OpensAndReturns("RequestExit", "ExitScreen", "MainMenuScreen");
		OpensAndReturns("RequestSocial", "SolbeLixLoginTrans", "MainMenuScreen");
		Do("click RequestSocial");
		OpensAndReturns("SolbeLixNewAccount", "SolbeLixNewAccountTrans", "SolbeLixLoginTrans");
		Do("click ReturnToMainMenu", "click RequestCustomize");
		OpensAndReturns("RequestCustomizeStore", "CustomizeStore", "CustomizeScreen");
		Do("click RequestCustomizeStore");
		OpensAndReturns("RequestCatSkinsStore", "CatSkinsStore", "CustomizeStore");
		OpensAndReturns("RequestNecklaceSkinsStore", "NecklaceSkinsStore", "CustomizeStore");
		OpensAndReturns("RequestBallsSkinsStore", "BallsSkinsStore", "CustomizeStore");
		Do("click ReturnToMainMenu", "click ReturnToMainMenu", "click RequestOptions");
		OpensAndReturns("RequestLanguages", "LanguagesScreen", "OptionsScreen");
		OpensAndReturns("RequestUsageInformation", "UsageInfoScreen", "OptionsScreen");
		OpensAndReturns("RequestAccount", "SolbeLixLoginTrans", "OptionsScreen");
		Do("click RequestAccount");
		OpensAndReturns("SolbeLixNewAccount", "SolbeLixNewAccountTrans", "SolbeLixLoginTrans");
		Do("click ReturnToMainMenu", "click ReturnToMainMenu");
		Assert.Equal("MainMenuScreen", Screens);
		LogIn("ann");
		Do("click RequestOptions");
		OpensAndReturns("RequestAccount", "SolbeLixAccountTrans", "OptionsScreen");
		Do("click ReturnToMainMenu", "click RequestSocial");
		Assert.Equal("SocialScreen", Screens);
		OpensAndReturns("RequestAddFriends", "AddFriendsScreen", "SocialScreen");
		OpensAndReturns("RequestCheckNewFriends", "CheckNewFriendsScreen", "SocialScreen");
		OpensAndReturns("RequestFriendsList", "FriendsListScreen", "SocialScreen");
		OpensAndReturns("RequestRankings", "ChooseRankingsScreen", "SocialScreen");
		// Each rankings screen returns to the social screen, so the rankings chooser is opened
		// again before the next one.
		Do("click RequestRankings");
		OpensAndReturns("RequestGlobalRankings", "GlobalRankingsScreen", "SocialScreen");
		Do("click RequestRankings");
		OpensAndReturns("RequestFriendRankings", "FriendsRankingsScreen", "SocialScreen");
		Do("click ReturnToMainMenu");
		Assert.Equal("MainMenuScreen", Screens);
	}

	[Fact]
	public void GamepadFocusesTheNearestItemAndWrapsAround() {
		// The first a gives the focus to Play; two ups from Customize wrap past Play to Social,
		// the last item.
		Do("a");
		Assert.Equal("MainMenuScreen/1Play", Program.Focused());
		Do("down");
		Assert.Equal("MainMenuScreen/2Customize", Program.Focused());
		Do("up", "up");
		Assert.Equal("MainMenuScreen/4Social", Program.Focused());
		Do("a");
		Assert.Equal("SolbeLixLoginTrans", Screens);
		Do("b");
		Assert.Equal("MainMenuScreen", Screens);
		// Left wraps the focus to world 10 and scrolls the list past 0.9; right and a then open
		// the level screen.
		Do("click RequestPlay", "left");
		Assert.Equal("ChooseWorldScreenContent/10", Program.Focused());
		Assert.True(game.ChooseWorldScreen.GetComponent<tk2dUIScrollableArea>().PercentScrolled > 0.9f);
		Do("right", "a");
		Assert.Equal("ChooseLevelScreen", Screens);
		Do("down", "down", "down", "down", "down");
		Assert.Equal("ChooseLevelScreenContent/21", Program.Focused());
		// Five downs reach level 21 and scroll the level list to about 0.19, compared to two
		// decimal places.
		Assert.Equal(0.19f, game.ChooseLevelScreen.GetComponent<tk2dUIScrollableArea>().PercentScrolled, 2);
	}

	[Fact]
	public void ALanguageIsChosenOnFirstStartAndFromTheOptions() {
		ObscuredPrefs.DeleteAll();
		ObscuredPrefs.Save();
		Launch();
		Do("click ChooseLanguage ES");
		// The chosen language's label gets texture gradient 5 and the others 0; b then leaves for
		// the login screen, already in Spanish.
		Assert.Equal(0, game.LanguagesScreen.Find("Content/EN/ButtonGraphic/TextEN").GetComponent<tk2dTextMesh>().textureGradient);
		Assert.Equal(5, game.LanguagesScreen.Find("Content/ES/ButtonGraphic/TextES").GetComponent<tk2dTextMesh>().textureGradient);
		Do("b");
		Assert.Equal("SolbeLixLoginTrans", Screens);
		Assert.Equal("Ahora no", Tagged("MenuLoginReturnTXT"));
		// The restart is no longer a first start, so it opens the main menu; English chosen from
		// the options makes the error text English again.
		Restart();
		Assert.Equal("MainMenuScreen", Screens);
		Do("click RequestOptions", "click RequestLanguages", "click ChooseLanguage EN", "click LanguagesReturn");
		Assert.Equal("OptionsScreen", Screens);
		Do("click SolbeLixLogin");
		Assert.Equal("Please enter your username", Tagged("MenuErrorTXT"));
	}

	[Fact]
	public void VolumesAndTheUsageChoiceAreKeptOverARestart() {
		// Each left lowers the focused slider by a tenth: one leaves the playlist volume at 0.9,
		// two leave the master volume at 0.8.
		Do("click RequestOptions", "down", "left", "down", "left", "left");
		Assert.Equal(0.9f, MasterAudio.PlaylistMasterVolume, 3);
		Assert.Equal(0.8f, MasterAudio.MasterVolumeLevel, 3);
		// Rejecting usage information stores the opt-out as 1 in PlayerPrefs, where the restart
		// finds it and shows the Reject toggle on.
		Do("click RequestUsageInformation", "click RejectUsageInformation", "b", "b");
		Restart();
		Assert.Equal(0.9f, MasterAudio.PlaylistMasterVolume, 3);
		Assert.Equal(0.8f, GameObject.FindWithTag("ScrollbarSFX").GetComponent<tk2dUIScrollbar>().Value, 3);
		Assert.Equal(1, PlayerPrefs.GetInt("GoogleUniversalAnalytics_optOut", 0));
		Assert.True(game.UsageInfoScreen.Find("Reject").GetComponent<tk2dUIToggleControl>().IsOn);
		// Down and a on the usage screen take the opt-out back to 0 and leave the focus on its
		// return button.
		Do("click RequestOptions", "click RequestUsageInformation", "down", "a");
		Assert.Equal(0, PlayerPrefs.GetInt("GoogleUniversalAnalytics_optOut", 0));
		Assert.Equal("UsageInfoScreen/BtnReturn", Program.Focused());
	}

	[Fact]
	public void ErrorBannerIsDismissedAndSuccessBannerLeavesByItself() {
		// An empty login slides the error banner in to x -1.74; up focuses its OK button, and a
		// sends the banner back out to -5.74.
		Do("click SolbeLixLogin", "up");
		Assert.Equal(-1.74f, game.MenuError.localPosition.x);
		Assert.Equal("MenuError/BtnOK", Program.Focused());
		Do("a");
		Assert.Equal(-5.74f, game.MenuError.localPosition.x);
		Do("click RequestPlay", "click SolbeLixLogin", "left");
		Assert.Equal("MenuError/BtnOK", Program.Focused());
		// A second error slides the first one out before its text changes.
		Do("type SolbeLixUsernameLogin ann");
		// Called directly and stepped once, the login still shows the old text; a second later the
		// new text is in and the banner is back.
		game.SolbeLixLogin();
		Engine.Step();
		Assert.Equal("Please enter your username", Tagged("MenuErrorTXT"));
		Wait(1f);
		Assert.Equal("Please enter your password", Tagged("MenuErrorTXT"));
		Assert.Equal(-1.74f, game.MenuError.localPosition.x);
		Do("click ForgotPassword");
		Assert.Equal("https://www.gamestudio.example/password/forgot", Application.openedURLs[0]);
		// The success banner is in place at y 0 after a second and has left for y 2 four seconds
		// later, with no input.
		game.ShowSuccess("TXTPURCHASESUCCESS");
		Wait(1f);
		Assert.Equal("Thank you for your purchase", Tagged("MenuSuccessTXT"));
		Assert.Equal(0f, game.MenuSuccess.localPosition.y);
		Wait(4f);
		Assert.Equal(2f, game.MenuSuccess.localPosition.y);
	}

	[Fact]
	public void CustomizeSkipsLockedSkinsAndKeepsTheChoice() {
		SaveProgress(1, 70, 4);
		Launch();
		// Two nexts come back to the first cat texture, skipping the locked skins between.
		Do("click RequestCustomize", "click NextCustomizeCat", "click NextCustomizeCat");
		Assert.Same(game.catTextures[0], game.catMaterial.mainTexture);
		Do("click PreviousCustomizeCat", "click NextCustomizeNecklace", "click NextCustomizeBalls", "click PreviousCustomizeBalls", "click PreviousCustomizeBalls");
		Assert.Same(game.catTextures[1], game.catMaterial.mainTexture);
		Assert.Same(game.necklaceTextures[0], game.matNecklace.mainTexture);
		Assert.Same(game.ballTextures[5], game.matBalls.mainTexture);
		Do("b");
		Restart();
		Assert.Same(game.catTextures[1], game.catMaterial.mainTexture);
		Assert.True(game.catNecklace.enabled);
		Assert.Same(game.ballTextures[5], game.matBallTrans.mainTexture);
	}
}
