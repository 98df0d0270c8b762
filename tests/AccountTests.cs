/*
 * Drives the account screens by typing into fields and clicking, and checks the banner texts, the
 * saved ObscuredPrefs and the logged user of CBManager. Accounts are registered by
 * GameTest.Account with the password secret, and saved progress is written before a Launch so that
 * the run reads it.
 */
using System.IO;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;

public class AccountTests : GameTest {
	void Login(string name, string password) {
		Do("type SolbeLixUsernameLogin " + name, "type SolbeLixPasswordLogin " + password, "click SolbeLixLogin");
	}

	[Fact]
	public void LoginIsCheckedAndLogoutKeepsTheStars() {
		// Seventy levels at value 4, three stars each, give 210 stars, the total still expected
		// after logout.
		SaveProgress(1, 70, 4);
		Launch();
		Account("ann");
		// An empty username is reported before an empty password, and only a full pair reaches the
		// wrong password message.
		Login("", "");
		Assert.Equal("Please enter your username", Tagged("MenuErrorTXT"));
		Login("ann", "");
		Assert.Equal("Please enter your password", Tagged("MenuErrorTXT"));
		Login("ann", "wrong");
		Assert.Equal("Wrong username or password", Tagged("MenuErrorTXT"));
		Login("ann", "secret");
		Assert.Equal("ann", Tagged("SolbeLixCurrUsername"));
		Assert.Equal("ann", ObscuredPrefs.GetString("EPUsername"));
		// Logging out drops the user and the saved username but leaves the stars earned on this
		// device.
		Do("click SolbeLixLogOut");
		Assert.Null(CBManager.instance.loggedUser);
		Assert.Equal("You are logged out", Tagged("MenuSuccessTXT"));
		Assert.False(ObscuredPrefs.HasKey("EPUsername"));
		Assert.Equal(210, (int)Get<ObscuredInt>("totalStars"));
	}

	void Create(string name, string password, string email) {
		Do("type SolbeLixUsernameNewAcc " + name, "type SolbeLixPasswordNewAcc " + password, "type SolbeLixEmailNewAcc " + email, "click SolbeLixConfirmNewAccount");
	}

	[Fact]
	public void ANewAccountIsCheckedInOrder() {
		Account("ann");
		Do("click RequestSocial", "click SolbeLixNewAccount");
		// Each expected message shows which check wins: the bad characters and the numbers-only
		// name are reported ahead of the bad email.
		Create("ñandú", "pw", "bad");
		Assert.Equal("The username may only use plain letters, digits and signs", Tagged("MenuErrorTXT"));
		Create("12345", "pw", "bad");
		Assert.Equal("The username can't be only numbers", Tagged("MenuErrorTXT"));
		Create("bob", "pw", "bad");
		Assert.Equal("This email is not valid", Tagged("MenuErrorTXT"));
		Create("", "pw", "");
		Assert.Equal("Please enter your username", Tagged("MenuErrorTXT"));
		Create("bob", "", "");
		Assert.Equal("Please enter your password", Tagged("MenuErrorTXT"));
		Create("ann", "pw", "");
		Assert.Equal("This username is already taken", Tagged("MenuErrorTXT"));
		Create("bob", "pw", "ann@mail.example");
		Assert.Equal("This email is already registered", Tagged("MenuErrorTXT"));
		Create("bob", "pw", "bob@mail.example");
		Assert.Equal("Your account has been created", Tagged("MenuSuccessTXT"));
		Assert.Equal("bob", CBManager.instance.loggedUser.username);
		Assert.Equal("MainMenuScreen", Screens);
	}

	[Fact]
	public void SavedCredentialsLogInAtStartUnlessRefused() {
		Account("ann");
		ObscuredPrefs.SetString("EPUsername", "ann");
		ObscuredPrefs.SetString("EPPass", "secret");
		ObscuredPrefs.Save();
		Launch();
		Assert.Equal("ann", CBManager.instance.loggedUser.username);
		Assert.Equal("You are logged in", Tagged("MenuSuccessTXT"));
		// A saved password that no longer matches logs nobody in, leaves the login screen open and
		// deletes the saved password.
		ObscuredPrefs.SetString("EPPass", "old");
		ObscuredPrefs.Save();
		Launch();
		Assert.Null(CBManager.instance.loggedUser);
		Assert.Equal("SolbeLixLoginTrans", Screens);
		Assert.Equal("Not now", Tagged("MenuLoginReturnTXT"));
		Assert.False(ObscuredPrefs.HasKey("EPPass"));
	}

	[Fact]
	public void ProgressIsMergedWithTheAccountAndTheRecordSent() {
		SaveProgress(1, 70, 4);
		byte[] played = ObscuredPrefs.GetByteArray("LevelPackLevels_1", 0, 100);
		ObscuredPrefs.SetByteArray("ToUpdateLevelPackLevels_1", played);
		ObscuredPrefs.Save();
		Launch();
		LogIn("ann");
		string server = File.ReadAllText(Path.Combine(Application.persistentDataPath, "cbserver.json"));
		// The record holds 100 digits: 70 levels at 4, the open level 71 as 1, then 29 zeros; the
		// score 210 is 70 times 3.
		Assert.Contains("\"LevelPack_1\":\"" + new string('4', 70) + "1" + new string('0', 29) + "\"", server);
		Assert.Contains("\"score\":210", server);
		Assert.Contains("\"level\":\"69\"", server);
		Assert.False(ObscuredPrefs.HasKey("ToUpdateLevelPackLevels_1"));
		ObscuredPrefs.DeleteAll();
		// Keeping GameFirstStart false skips the first-start language screen; two levels at 2 give
		// 2 local stars and leave world 2 locked.
		ObscuredPrefs.SetBool("GameFirstStart", false);
		SaveProgress(1, 2, 2);
		Launch();
		Assert.True(Locked(2));
		// Logging in merges the account's 210 stars; after logout, world 1 shows only the local 2
		// again.
		Do("type SolbeLixUsernameLogin ann", "type SolbeLixPasswordLogin secret", "click SolbeLixLogin", "click RequestPlay");
		Assert.Equal("210 / 3000", game.starCountWorldSelector.text);
		Do("click ReturnToMainMenu");
		Assert.Same(game.catTextures[1], NextCat());
		Do("click SolbeLixLogOut", "click RequestPlay", "click ChooseWorld 1");
		Assert.Equal("2 / 300", game.starCountLevelSelector.text);
	}
}
