/*
 * Handles the account side of the game: the callbacks for login, auto-login, account creation,
 * adding friends, leaderboard scores and the saved inventory, plus the options, language and
 * skin-store screen handlers. Most callbacks unsubscribe themselves from their CBManager event
 * when they run, so each request is handled once. After any successful login, the account's
 * leaderboard record and its inventory are requested. OnInventoryLoaded decodes the per-pack level
 * strings, recounts stars, and then merges device progress back into the account through
 * mergeDeviceAndAccount and updateInventory. Progress not yet uploaded waits in
 * "ToUpdateLevelPackLevels_N" keys, and unsent records wait in "bestRecordNotSent".
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using CBSimpleJSON;
using CodeStage.AntiCheat.ObscuredTypes;

public partial class GameLogic : MonoBehaviour
{
	/// <summary>
	/// Maps the server's error text to a localized message key, and clears the add-friend input
	/// only on success. The handler removes itself whatever the outcome, so each later add must
	/// subscribe it again.
	/// </summary>
	private void OnAddFriend(bool success, string error)
	{
		GameObject go = null;
		// Cleared first so the menus accept input again, whether or not the add worked.
		MenuTransition = false;
		
		if (success)
		{
			ShowSuccess("TXTADDEDANEWFRIEND");
			
			go = GameObject.FindWithTag("InputAddFriend");
			
			if (go != null)
			{
				tk2dUITextInput text = go.transform.GetComponent<tk2dUITextInput>();
				text.Text = String.Empty;
			}
		}
		else if (error == "You cannot add yourself as contact")
		{
			StartCoroutine("ShowError", "TXTCANTADDYOURSELF");
		}
		else if (error == "This user does not exist")
		{
			StartCoroutine("ShowError", "TXTUSERNOTFOUND");
		}
		else if (error == "Could not resolve host: games.solbelix.eu; No data record of requested type" || error.Contains("UnknownHostException"))
		{
			StartCoroutine("ShowError", "TXTERRORINCONNECTION");
		}
		else
		{
			StartCoroutine("ShowError", "TXTERRORINACTION");
		}
		
		CBManager.instance.OnContactAdded -= new CBManager.FriendAddedHandler(OnAddFriend);
	}
	
	/// <summary>
	/// For packs 1..10, keeps the higher of the device's pending value and the account's value for
	/// each level. For example, if the account holds 1 for a level and the device holds 3, the
	/// account gets 3 and an upload is flagged. Any pack with a pending key is marked unlocked.
	/// Only a raised level triggers updateInventory.
	/// </summary>
	private void mergeDeviceAndAccount()
	{
		if(CBManager.instance.loggedUser != null)
		{
			
			bool updateinventory = false;
			
			for(int i=0 ; i<10 ; i++)
			{
				int iview=i+1;
				if(ObscuredPrefs.HasKey ( "ToUpdateLevelPackLevels_" + iview ))
				{
					// Index j runs from 0 to 99, so the pending array is read as 100 level values.
					byte[] tolevels = ObscuredPrefs.GetByteArray("ToUpdateLevelPackLevels_"+iview, (byte)0, 100);
					for(int j=0 ; j<100 ; j++)
					{
						if(tolevels[j]>accountLevelPack[i].levels[j])
						{
							accountLevelPack[i].levels[j] = tolevels[j];
							updateinventory=true;
						}
					}
					accountLevelPack[i].unlocked=1;
				}
			}
			
			if(updateinventory)
			{
				updateInventory();
			}

			// accountRecord is reset to 0 by the login handlers and filled by
			// OnLoadHighscoreForAccount. Until that reply arrives, any positive star total is
			// queued here and sent.
			if(totalStars>accountRecord)
			{
				ObscuredPrefs.SetInt("bestRecordNotSent", totalStars);
				SendNewRecord();
			}
		}
	}
	
	/// <summary>
	/// Builds one inventory item under a fixed name. Its customData holds a "LevelPack_N" string
	/// for each unlocked pack, made by concatenating the pack's 100 level values. For example,
	/// levels 3,1,0,... become "310...". OnInventoryLoaded decodes one character per level, so this
	/// round-trips only while every value is a single digit. Locked packs are left out.
	/// </summary>
	private void updateInventory()
	{
		if (CBManager.instance.loggedUser != null)
		{
			CBInventory inventory = new CBInventory();
			int i;
			int j;
			int levelpackview;
			inventory.name="EPSokobanCatzzles_GameInfo";
			inventory.quantity=0;
			
			for(i=0 ; i<10 ; i++)
			{
				if(accountLevelPack[i].unlocked!=0)
				{
					levelpackview = i+1;
					string levelinfo = string.Empty;
				
					for(j=0 ; j<100 ; j++)
					{
						levelinfo+=accountLevelPack[i].levels[j].ToString();
					}
				
					inventory.customData[("LevelPack_" + levelpackview)]=levelinfo;
				}
			}
				
			CBManager.instance.UpdateInventory(inventory);
		}
	}
	
	public void OnInventoryUpdated(bool success, string error)
	{
		// Both pending-key families for packs 1..10 are removed once the account has them; a
		// failed update keeps them for the next login.
		if (!success)
			return;
		for(int i=1;i<=10;i++)
		{
			ObscuredPrefs.DeleteKey ( "ToUpdateLevelPack_" + i );
			ObscuredPrefs.DeleteKey ( "ToUpdateLevelPackLevels_" + i );
		}
	}
	
	
	/// <summary>
	/// For the named item, decodes each pack string into accountLevelPack. It counts stars from the
	/// higher of the account value and the device value for each level, where a value v of 2 or
	/// more gives v-1 stars. For example, account 4 and device 2 give 3 stars. Packs with no string
	/// keep their previous starsnumber, which is still added to totalStars.
	/// </summary>
	public void OnInventoryLoaded(CBInventory[] inventoryItems, string error)
	{
		foreach (CBInventory item in inventoryItems)
		{
			if(item.name == "EPSokobanCatzzles_GameInfo")
			{
				int i;
				int j;
				totalStars=0;
				string levelview;
				int greatestLevel=0;
				int thislevelpackglobalnum;
				for(i=0;i<10;i++)
				{
					levelview=(i+1).ToString();
					// Turns a level into a global index: pack index 2 with level j=7 gives 207.
					// greatestLevel ends as the last starred level in pack order.
					thislevelpackglobalnum = i*100;
					if (item.customData[("LevelPack_" + levelview)]!=null)
					{
						string levelinfo = item.customData[("LevelPack_" + levelview)].ToString();
						byte[] intLevelInfo = System.Text.Encoding.ASCII.GetBytes(levelinfo);
						int triscore=0;
						accountLevelPack[i].unlocked=1;
						for(j=0;j<100;j++)
						{
							// Subtracting 48 turns an ASCII digit into its value, so '3' becomes
							// 3. The string must hold at least 100 characters.
							accountLevelPack[i].levels[j]=(byte)(intLevelInfo[j]-48);
							// On a tie the device value is used, which is the same number.
							if(accountLevelPack[i].levels[j] > levelPack[i].levels[j])
							{
								
								if(accountLevelPack[i].levels[j]>=2)
								{
									triscore+=accountLevelPack[i].levels[j]-1;
									greatestLevel = thislevelpackglobalnum + j;
								}								
							}
							else
							{
								if(levelPack[i].levels[j] >= 2)
								{
									triscore+=levelPack[i].levels[j]-1;
									greatestLevel = thislevelpackglobalnum + j;
								}
							}
						}
						// Replaces the pack's star count with the recount, rather than adding to
						// it.
						levelPack[i].starsnumber=triscore;
					}
					totalStars+=levelPack[i].starsnumber;
				}
				
				// bestAccountLevel only grows. A new best is also queued under
				// "bestRecordLevelNotSent", which SendNewRecord submits with the next record.
				if(greatestLevel>bestAccountLevel)
				{
					bestAccountLevel=greatestLevel;
					ObscuredPrefs.SetInt("bestRecordLevelNotSent", greatestLevel);
				}
			}
		}
		
		// Runs after the loop whatever the error was. The login handlers subscribe again before
		// each load.
		CBManager.instance.OnInventoryLoaded -= new CBManager.InventoryLoadedHandler(OnInventoryLoaded);
		
		// The merge must come after decoding, because it compares device progress with the freshly
		// decoded accountLevelPack and totalStars.
		mergeDeviceAndAccount();
		
		UnlockWithStars();
		
		newcontentunlocked=false;
		
		// Saved skin choices are reloaded and reset to 0 if they are no longer unlocked. A
		// necklace value of 0 means no necklace, so necklace textures are indexed by value-1,
		// while cat and ball textures are indexed directly.
		catSkin=ObscuredPrefs.GetInt("catSkin", 0);
		necklaceSkin=ObscuredPrefs.GetInt("necklaceSkin", 0);
		ballsSkin=ObscuredPrefs.GetInt("ballsSkin", 0);
		if(CatUnlocked(catSkin)==false)
			catSkin=0;
		if(NecklaceUnlocked(necklaceSkin)==false)
			necklaceSkin=0;
		if(BallUnlocked(ballsSkin)==false)
			ballsSkin=0;
		catMaterial.mainTexture = catTextures[catSkin];
		if(necklaceSkin==0)
		{
			catNecklace.enabled=false;
			menuCatNecklace.enabled=false;
		}
		else
		{
			matNecklace.mainTexture=necklaceTextures[necklaceSkin-1];
			catNecklace.enabled=true;
			menuCatNecklace.enabled=true;
		}
		matBalls.mainTexture=ballTextures[ballsSkin];
		matBallTrans.mainTexture=ballTextures[ballsSkin];
		
		loadinginventory=false;
		
		// The loading overlay is dropped only on the world chooser or on menu 1, the customize screen.
		if (CurrentMenu == CurrentMenus.CHOOSE_WORLD_SCREEN || CurrentMenu == 1)
		{
			LoadingMenu=false;
		}
	}
	
	/// <summary>
	/// On success, stores the typed credentials for later auto-login and marks the first start
	/// done. It then requests the highscore and inventory, returns to the main menu, clears the
	/// login fields and flushes any unsent record. loginUsername and loginPassword are emptied
	/// after being stored, so they can't be read later.
	/// </summary>
	private void OnUserLogin(CBUser user, string error)
	{
		GameObject go = null;
		MenuTransition = false;
		
		if (user != null)
		{
			ObscuredPrefs.SetString("EPUsername", loginUsername);
			ObscuredPrefs.SetString("EPPass", loginPassword);
			
			ObscuredPrefs.SetBool("GameFirstStart", false);
			prefssave = true;
			
			EPGUsername.text = user.username;
			
			// Reset before the request, so a value left over from an earlier login is not compared
			// while the new one loads.
			accountRecord = 0;
			CBManager.instance.OnLeaderboardHighscoreForAccount +=new CBManager.LeaderboardHighscoreForAccountHandler(OnLoadHighscoreForAccount);
			CBManager.instance.LeaderboardHighscoreForAccount(Rankings, CBLeaderboardInterval.Total, CBManager.instance.loggedUser);
			
			CBManager.instance.OnInventoryLoaded +=new CBManager.InventoryLoadedHandler(OnInventoryLoaded);
			// Stays true until OnInventoryLoaded finishes.
			loadinginventory=true;
			CBManager.instance.LoadInventory(CBManager.instance.loggedUser, "EPSokobanCatzzles");
			
			ShowSuccess("TXTLOGGEDINOK");
			
			StartCoroutine(ReturnToMainMenu());
		
			go = GameObject.FindWithTag("SolbeLixUsernameLogin");
		
			if (go != null)
			{
				tk2dUITextInput text = go.transform.GetComponent<tk2dUITextInput>();
				text.Text = String.Empty;
			}
		
			go = GameObject.FindWithTag("SolbeLixPasswordLogin");
		
			if (go != null)
			{
				tk2dUITextInput text = go.transform.GetComponent<tk2dUITextInput>();
				text.Text = String.Empty;
			}
			
			loginUsername = String.Empty;
			loginPassword = String.Empty;
			
			SendNewRecord();
			
		}
		else if (error == "Could not resolve host: games.solbelix.eu; No data record of requested type"  || error.Contains("UnknownHostException"))
		{
			StartCoroutine("ShowError", "TXTERRORINCONNECTION");
		}
		else
		{
			StartCoroutine("ShowError", "TXTUSERPASSWRONG");
		}
		
		CBManager.instance.OnLogin -= new CBManager.UserLoggedHandler(OnUserLogin);
	}
	
	/// <summary>
	/// Runs the same loading steps as OnUserLogin, but leaves the stored credentials as they are
	/// and clears no fields. On a failure other than a connection error, it deletes the stored
	/// credentials so they are not tried again. If the game is paused on menu 0, it also opens menu
	/// 9 with the "not now" label. A connection error keeps the credentials.
	/// </summary>
	private void OnAutoLogin(CBUser user, string error)
	{	
		if (user != null)
		{
			EPGUsername.text = user.username;
			
			ShowSuccess("TXTLOGGEDINOK");
			
			accountRecord = 0;
			CBManager.instance.OnLeaderboardHighscoreForAccount +=new CBManager.LeaderboardHighscoreForAccountHandler(OnLoadHighscoreForAccount);
			CBManager.instance.LeaderboardHighscoreForAccount(Rankings, CBLeaderboardInterval.Total, CBManager.instance.loggedUser);
			
			CBManager.instance.OnInventoryLoaded +=new CBManager.InventoryLoadedHandler(OnInventoryLoaded);
			loadinginventory=true;
			CBManager.instance.LoadInventory(CBManager.instance.loggedUser, "EPSokobanCatzzles");
	
			SendNewRecord();
		}
		else if (error == "Could not resolve host: games.solbelix.eu; No data record of requested type" || error.Contains("UnknownHostException"))
		{
			StartCoroutine("ShowError", "TXTERRORINCONNECTION");
		}
		else
		{
			if(paused==true && CurrentMenu==0)
			{
				txtSolbeLixLoginReturn.keyValue="TXTNOTNOW";
				
				txtSolbeLixLoginReturn.LocalizeTextMesh("TXTNOTNOW");
				
				StartCoroutine("ChangeMenu", 9);		
			}
			ObscuredPrefs.DeleteKey("EPUsername");
			ObscuredPrefs.DeleteKey("EPPass");
		}
	
		CBManager.instance.OnLogin -= new CBManager.UserLoggedHandler(OnAutoLogin);
	}
	
	/// <summary>
	/// On success, chains straight into Login with the same loginUsername and loginPassword, which
	/// OnUserLoginAfterCreate handles. In that case MenuTransition stays set until that handler
	/// clears it. Known server messages map to their own keys; anything else gets the generic
	/// error.
	/// </summary>
	private void OnCreateUser(CBUser user, string error)
	{
		if (user != null)
		{
			CBManager.instance.OnLogin +=new CBManager.UserLoggedHandler(OnUserLoginAfterCreate);
			
			CBManager.instance.Login(loginUsername, loginPassword);
		}
		else if (error == "Email already registered")
		{
			StartCoroutine("ShowError", "TXTEMAILALREADYREG");
			MenuTransition = false;
		}
		else if (error == "This username cannot be only numbers")
		{
			StartCoroutine("ShowError", "TXTUSERCANTBENUMBER");
			MenuTransition = false;
		}
		else if (error == "This username has already been taken")
		{
			StartCoroutine("ShowError", "TXTUSERNAMETAKEN");
			MenuTransition = false;
		}
		else if (error == "Could not resolve host: games.solbelix.eu; No data record of requested type" || error.Contains("UnknownHostException"))
		{
			StartCoroutine("ShowError", "TXTERRORINCONNECTION");
			MenuTransition = false;
		}
		else
		{
			StartCoroutine("ShowError", "TXTERRORINACTION");
			MenuTransition = false;
		}
			
		CBManager.instance.OnCreateUser -= new CBManager.UserCreatedHandler(OnCreateUser);
	}
			
	/// <summary>
	/// Mirrors OnUserLogin, but clears the three account-creation fields, and switches menu 11 to
	/// 18 before returning to the main menu. The account was already created, so a failed login
	/// here still returns to the main menu.
	/// </summary>
	private void OnUserLoginAfterCreate(CBUser user, string error)
	{
		GameObject go = null;
		MenuTransition = false;
				
		if (user != null)
		{
			ObscuredPrefs.SetString("EPUsername", loginUsername);
			ObscuredPrefs.SetString("EPPass", loginPassword);
			
			ObscuredPrefs.SetBool("GameFirstStart", false);
			prefssave = true;
			
			EPGUsername.text = user.username;
			
			go = GameObject.FindWithTag("SolbeLixUsernameNewAcc");
		
			if (go != null)
			{
				tk2dUITextInput text = go.transform.GetComponent<tk2dUITextInput>();
				text.Text = String.Empty;
			}
			
			go = GameObject.FindWithTag("SolbeLixPasswordNewAcc");
		
			if (go != null)
			{
				tk2dUITextInput text = go.transform.GetComponent<tk2dUITextInput>();
				text.Text = String.Empty;
			}
			
			go = GameObject.FindWithTag("SolbeLixEmailNewAcc");
		
			if (go != null)
			{
				tk2dUITextInput text = go.transform.GetComponent<tk2dUITextInput>();
				text.Text = String.Empty;
			}
			
			ShowSuccess("TXTACCOUNTCREATEOK");
			
			accountRecord = 0;
			CBManager.instance.OnLeaderboardHighscoreForAccount +=new CBManager.LeaderboardHighscoreForAccountHandler(OnLoadHighscoreForAccount);
			CBManager.instance.LeaderboardHighscoreForAccount(Rankings, CBLeaderboardInterval.Total, CBManager.instance.loggedUser);
			
			CBManager.instance.OnInventoryLoaded +=new CBManager.InventoryLoadedHandler(OnInventoryLoaded);
			loadinginventory=true;
			CBManager.instance.LoadInventory(CBManager.instance.loggedUser, "EPSokobanCatzzles");
			
			if(CurrentMenu==11)
				CurrentMenu= 18;
			
			StartCoroutine(ReturnToMainMenu());
			
			loginUsername = String.Empty;
			loginPassword = String.Empty;
			
			SendNewRecord();
		}
		else if (error == "Could not resolve host: games.solbelix.eu; No data record of requested type" || error.Contains("UnknownHostException"))
		{
			StartCoroutine("ShowError", "TXTERRORINCONNECTION");
			StartCoroutine(ReturnToMainMenu());
		}
		else
		{
			StartCoroutine("ShowError", "TXTERRORINACTION");
			StartCoroutine(ReturnToMainMenu());
		}
		
		CBManager.instance.OnLogin -= new CBManager.UserLoggedHandler(OnUserLoginAfterCreate);
	}
	
	/// <summary>
	/// score.score is a string. A non-numeric value leaves accountRecord unchanged, which is 0
	/// right after a login.
	/// </summary>
	private void OnLoadHighscoreForAccount(CBLeaderboardScore score, int page, string error)
	{
		int recordval;
		if(int.TryParse(score.score, out recordval))
			accountRecord=recordval;
		CBManager.instance.OnLeaderboardHighscoreForAccount -= new CBManager.LeaderboardHighscoreForAccountHandler(OnLoadHighscoreForAccount);
	}
	
	/// <summary>
	/// Submits only when a user is logged in and a positive record is waiting. The level sent with
	/// it comes from "bestRecordLevelNotSent". With nothing waiting, the call does nothing.
	/// </summary>
	private void SendNewRecord()
	{
	
		if(CBManager.instance.loggedUser != null && ObscuredPrefs.GetInt("bestRecordNotSent", 0)>0)
		{
			CBManager.instance.OnLeaderboardScore +=new CBManager.LeaderboardScoreHandler(OnScoreSent);
			CBManager.instance.LeaderboardScore(Rankings, ObscuredPrefs.GetInt("bestRecordNotSent", 0).ToString(), ObscuredPrefs.GetInt("bestRecordLevelNotSent", 0).ToString());
		}
	}
	
	/// <summary>
	/// On success, raises accountRecord to the submitted value and zeroes the waiting record, so
	/// SendNewRecord won't send it again. On failure the record stays queued for the next call.
	/// Only connection errors are shown to the player.
	/// </summary>
	private void OnScoreSent(bool success, string error)
	{
		if (success)
		{
			
			if(ObscuredPrefs.GetInt("bestRecordNotSent", 0) > accountRecord )
				accountRecord = ObscuredPrefs.GetInt("bestRecordNotSent", 0);
			
			ObscuredPrefs.SetInt("bestRecordNotSent", 0);
			prefssave = true;
		}
		else if (error == "Could not resolve host: games.solbelix.eu; No data record of requested type" || error.Contains("UnknownHostException"))
		{
			StartCoroutine("ShowError", "TXTERRORINCONNECTION");
		}
		
		CBManager.instance.OnLeaderboardScore -= new CBManager.LeaderboardScoreHandler(OnScoreSent);				
	}
	
	void OnPromptedForRating()
	{
		
	}
	
	void RateYes()
	{
		
	}
	
	void RateNo()
	{
		
	}
	
	void RateRemindLater()
	{
		
	}
	
	
	/// <summary>
	/// Keeps the two toggles opposite each other. Accepting stores false for the opt-out flag;
	/// rejecting stores true.
	/// </summary>
	void AcceptUsageInformation()
	{
		MasterAudio.PlaySoundAndForget("Click");
		Analytics.setPlayerPref_disableAnalyticsByUserOptOut ( false );
		UsageInfoScreen.Find ( "Accept" ).GetComponent<tk2dUIToggleControl>( ).IsOn=true;
		UsageInfoScreen.Find ( "Reject" ).GetComponent<tk2dUIToggleControl>( ).IsOn=false;
	}
	
	void RejectUsageInformation()
	{
		MasterAudio.PlaySoundAndForget("Click");
		Analytics.setPlayerPref_disableAnalyticsByUserOptOut ( true );
		UsageInfoScreen.Find ( "Accept" ).GetComponent<tk2dUIToggleControl>( ).IsOn=false;
		UsageInfoScreen.Find ( "Reject" ).GetComponent<tk2dUIToggleControl>( ).IsOn=true;
	}
	
	/// <summary>
	/// Language entries are named by their code. The highlight moves from the old entry to the new
	/// one.
	/// </summary>
	public void ChooseLanguage(tk2dUIItem button)
	{
		// The old code is read before switching, because it names the entry to un-highlight. Paths
		// are built from the code, for example "Content/en/ButtonGraphic/Texten".
		string oldLanguage = Language.CurrentLanguage();
		string newLanguage = button.gameObject.name;
		MasterAudio.PlaySoundAndForget("Click");
		LanguagesScreen.Find("Content/" + oldLanguage + "/ButtonGraphic/Text" + oldLanguage).GetComponent<tk2dTextMesh>().textureGradient = 0;
		Language.SwitchLanguage(newLanguage);
		LanguagesScreen.Find("Content/" + newLanguage + "/ButtonGraphic/Text" + newLanguage).GetComponent<tk2dTextMesh>().textureGradient = 5;
	}
	
	/// <summary>
	/// On first start the return marks the first start done and offers the login, with the "not
	/// now" label; from the options it goes back.
	/// </summary>
	public void LanguagesReturn()
	{
		if (MenuTransition == true)
			return;
		
		if (CurrentMenu == 12)
		{
			ObscuredPrefs.SetBool("GameFirstStart", false);
			prefssave = true;
			
			txtSolbeLixLoginReturn.keyValue="TXTNOTNOW";
			
			txtSolbeLixLoginReturn.LocalizeTextMesh("TXTNOTNOW");
			
			StartCoroutine("ChangeMenu", 9);
		}
		else
		{
			StartCoroutine(ReturnToMainMenu());
		}
	}
	
	/// <summary>
	/// The slider value is stored in MusicLevel and applied to the playlist volume at once.
	/// OnSFXScroll does the same for the master volume.
	/// </summary>
	void OnMusicScroll(tk2dUIScrollbar scrollbar)
	{
		MusicLevel = scrollbar.Value;
		MasterAudio.PlaylistMasterVolume = MusicLevel;
	}
	
	void OnSFXScroll(tk2dUIScrollbar scrollbar)
	{
		SFXLevel = scrollbar.Value;
		MasterAudio.MasterVolumeLevel = SFXLevel;
	}
	
	void RequestUsageInformation()
	{
		StartCoroutine("ChangeMenu", 20);
	}
	
	private bool IAPisReady()
	{
		return IAPactive;
	}
	
	
	/// <summary>
	/// Opens store menu 28 only while IAPactive is true. Otherwise it plays the click sound and
	/// shows an error instead.
	/// </summary>
	private void RequestCustomizeStore()
	{
		if(IAPisReady())
		{
			StartCoroutine ( "ChangeMenu", 28 );
		}
		else
		{
			MasterAudio.PlaySoundAndForget("Click");
			StartCoroutine ( "ShowError", "TXTCOULDNTOPENSHOP" );
		}
	}
	
	/// <summary>
	/// Previews the first locked cat skin by counting up from 0 while CatUnlocked returns true. For
	/// example, with skins 0 and 1 unlocked, skin 2 is shown. The loop has no upper bound, so it
	/// relies on catStoreEmpty being true whenever every skin is unlocked.
	/// </summary>
	private void RequestCatSkinsStore()
	{
		if(catStoreEmpty==false)
		{
			catStoreSkin=0;
			while(CatUnlocked(catStoreSkin))
			{
				catStoreSkin++;
			}
			catMaterial.mainTexture=catTextures[catStoreSkin];
			CatSkinStoreThisPrice();
			
			// The buy-all label fills the localized template with the "ALLCAT" price from
			// PSMPrices.
			CatSkinsStorePriceBuyAll.text = string.Format( Language.Get("TXTALLCATSFOR"), PSMPrices["ALLCAT"]);
		}
		
		StartCoroutine("ChangeMenu", 29);
	}
	
	
	/// <summary>
	/// Shows the star cost for the previewed skin; skin 3, for example, shows "1000". Skin 0 and
	/// any index above 9 have no case, so the label keeps its old text.
	/// </summary>
	private void CatSkinStoreThisPrice()
	{
		switch(catStoreSkin)
		{
			case 1:
				CatSkinsStoreUnlockStars.text="200";
				break;
			
			case 2:
				CatSkinsStoreUnlockStars.text="600";
				break;
					
			case 3:
				CatSkinsStoreUnlockStars.text="1000";
				break;
					
			case 4:
				CatSkinsStoreUnlockStars.text="1600";
				break;
			
			case 5:
				CatSkinsStoreUnlockStars.text="2000";
				break;
			
			case 6:
				CatSkinsStoreUnlockStars.text="2300";
				break;
			
			case 7:
				CatSkinsStoreUnlockStars.text="2600";
				break;
			
			case 8:
				CatSkinsStoreUnlockStars.text="2850";
				break;
			
			case 9:
				CatSkinsStoreUnlockStars.text="2980";
				break;
			
		}
	}
	
	
	/// <summary>
	/// Works like the cat search, but the index wraps to 0 after passing necklaceTextures.Length.
	/// Necklace values are offset by one: 0 is none, and 1..Length map to textures 0..Length-1.
	/// </summary>
	private void RequestNecklaceSkinsStore()
	{
		if(necklaceStoreEmpty==false)
		{
			necklaceStoreSkin=0;
			while(NecklaceUnlocked(necklaceStoreSkin))
			{
				necklaceStoreSkin++;
				if(necklaceStoreSkin > necklaceTextures.Length)
					necklaceStoreSkin=0;
			}
			// A value of 0 hides the necklace on both the game cat and the menu cat.
			if(necklaceStoreSkin==0)
			{
				catNecklace.enabled=false;
				menuCatNecklace.enabled=false;
			}
			else
			{
				matNecklace.mainTexture=necklaceTextures[necklaceStoreSkin-1];
				catNecklace.enabled=true;
				menuCatNecklace.enabled=true;
			}
			NecklaceSkinStoreThisPrice();
			
			NecklaceSkinsStorePriceBuyAll.text = string.Format( Language.Get("TXTALLNECKLACESFOR"), PSMPrices["ALLNEC"]);
		}
		
		StartCoroutine("ChangeMenu", 30);
	}
	
	private void NecklaceSkinStoreThisPrice()
	{
		switch(necklaceStoreSkin)
		{
		case 1:
			NecklaceSkinsStoreUnlockStars.text="200";
			break;
		
		case 2:
			NecklaceSkinsStoreUnlockStars.text="400";
			break;
				
		case 3:
			NecklaceSkinsStoreUnlockStars.text="800";
			break;
				
		case 4:
			NecklaceSkinsStoreUnlockStars.text="1200";
			break;
		
		case 5:
			NecklaceSkinsStoreUnlockStars.text="1600";
			break;
		
		case 6:
			NecklaceSkinsStoreUnlockStars.text="2000";
			break;
	
		}
	}
	
	
	
	
	/// <summary>
	/// Works like the cat search. The texture is applied to both the solid and the transparent ball
	/// materials.
	/// </summary>
	private void RequestBallsSkinsStore()
	{
		if(ballsStoreEmpty==false)
		{
			ballsStoreSkin=0;
			while(BallUnlocked(ballsStoreSkin))
			{
				ballsStoreSkin++;
			}
			matBalls.mainTexture=ballTextures[ballsStoreSkin];
			matBallTrans.mainTexture=ballTextures[ballsStoreSkin];
			BallsSkinStoreThisPrice();
			
			BallsSkinsStorePriceBuyAll.text = string.Format( Language.Get("TXTALLBALLSFOR"), PSMPrices["ALLBAL"]);
		}
		
		StartCoroutine("ChangeMenu", 31);
	}
	
	/// <summary>
	/// Skins 1–4 cost 100 stars and skins 19–22 cost 3000. From skin 5 (200) to skin 18 (2800),
	/// each skin costs 200 more than the last.
	/// </summary>
	private void BallsSkinStoreThisPrice()
	{
		switch(ballsStoreSkin)
		{
			case 1:
			case 2:
			case 3:
			case 4:	
				BallsSkinsStoreUnlockStars.text="100";
				break;
				
			case 5:
				BallsSkinsStoreUnlockStars.text="200";
				break;
				
			case 6:
				BallsSkinsStoreUnlockStars.text="400";
				break;
				
			case 7:
				BallsSkinsStoreUnlockStars.text="600";
				break;
				
			case 8:
				BallsSkinsStoreUnlockStars.text="800";
				break;
			
			case 9:
				BallsSkinsStoreUnlockStars.text="1000";
				break;
				
			case 10:
				BallsSkinsStoreUnlockStars.text="1200";
				break;
				
			case 11:
				BallsSkinsStoreUnlockStars.text="1400";
				break;
				
			case 12:
				BallsSkinsStoreUnlockStars.text="1600";
				break;
			
			case 13:
				BallsSkinsStoreUnlockStars.text="1800";
				break;
				
			case 14:
				BallsSkinsStoreUnlockStars.text="2000";
				break;
				
			case 15:
				BallsSkinsStoreUnlockStars.text="2200";
				break;
				
			case 16:
				BallsSkinsStoreUnlockStars.text="2400";
				break;
			
			case 17:
				BallsSkinsStoreUnlockStars.text="2600";
				break;
				
			case 18:
				BallsSkinsStoreUnlockStars.text="2800";
				break;
				
			case 19:
			case 20:
			case 21:
			case 22:
				BallsSkinsStoreUnlockStars.text="3000";
				break;
		}
	}
				
	/// <summary>
	/// Dispatches on the product id. A prefixed skin id has its number parsed after the prefix:
	/// "catskin_4" loses 8 characters, leaving "4", and sets "catSkin_4". Bundle ids unlock every
	/// skin in their range, or packs 2..10. Afterwards the world selector is refreshed if a pack
	/// unlock changed, the all-unlocked checks run, and prefs are either saved now or flagged in
	/// prefssave.
	/// </summary>
	private void EnablePurchasedItem( String id, bool saveprefs )
	{
		int view;
		bool levelinfochanged=false;
         
		if(id.StartsWith("catskin_"))
		{
			if(int.TryParse(id.Remove(0, 8), out view))
			{
				ObscuredPrefs.SetBool("catSkin_"+view, true);
			}
		}
		else if(id.StartsWith("necklaceskin_"))
		{
			if(int.TryParse(id.Remove(0, 13), out view))
			{
				ObscuredPrefs.SetBool("necklaceSkin_"+view, true);
			}
		}
		else if(id.StartsWith("ballsskin_"))
		{
			if(int.TryParse(id.Remove(0, 10), out view))
			{
				ObscuredPrefs.SetBool("ballsSkin_"+view, true);
			}
		}
		else if(id.StartsWith("levelpack_"))
		{
			if(int.TryParse(id.Remove(0, 10), out view))
			{
				// Product numbers start at 1 while the array starts at 0. "levelpack_3" becomes
				// index 2, and only ids 2..10 pass the range check, so pack 1 and any number out
				// of range are ignored.
				view--;
				if(view >=1 && view <=9)
				{
					if(levelPack[view].unlocked==0)
					{
						levelPack[view].unlocked=1;
						newcontentunlocked=true;
						levelinfochanged=true;
					}
					// The first three levels are raised from 0 to 1; values above 0 are left
					// alone.
					if(levelPack[view].levels[0]==0)
						levelPack[view].levels[0]=1;
					if(levelPack[view].levels[1]==0)
						levelPack[view].levels[1]=1;
					if(levelPack[view].levels[2]==0)
						levelPack[view].levels[2]=1;	
				}
			}
		}
		else if(id=="allcatskins")
		{
			for(view=1;view<=9;view++)
			{
				ObscuredPrefs.SetBool("catSkin_"+view, true);
			}
		}
		else if(id=="allnecklaceskins")
		{
			for(view=1;view<=6;view++)
			{
				ObscuredPrefs.SetBool("necklaceSkin_"+view, true);
			}
		}
		else if(id=="allballsskins")
		{
			for(view=1;view<=22;view++)
			{
				ObscuredPrefs.SetBool("ballsSkin_"+view, true);
			}
		}
		else if(id=="unlockonelevel")
		{
			// worldNumber and levelNumber start at 1. The level is set to 1 in both the local
			// levels and the pending array. Both are saved at once, so mergeDeviceAndAccount can
			// push the level at the next login.
			LevelPack thisLevelPack = levelPack[worldNumber-1];
			byte[] toLevels = ObscuredPrefs.GetByteArray("ToUpdateLevelPackLevels_"+thisLevelPack.number, (byte)0, 100);
			toLevels[levelNumber-1]=1;
			thisLevelPack.levels[levelNumber-1]=1;
			byte[] tempLevels = new byte[100];
			for(int i=0;i<100;i++)
			{
				tempLevels[i]=thisLevelPack.levels[i];
			}
			ObscuredPrefs.SetByteArray("LevelPackLevels_"+thisLevelPack.number, tempLevels);
			ObscuredPrefs.SetByteArray("ToUpdateLevelPackLevels_"+thisLevelPack.number, toLevels);
			ObscuredPrefs.Save();
			updateLevelSelector();
		}
		else if(id=="levelpacks_2_10")
		{
			// Set here whatever happens, unlike the single-pack case, so the world selector always
			// refreshes after this bundle.
			levelinfochanged=true;
			for(view=1;view<=9;view++)
			{
				if(levelPack[view].unlocked==0)
				{
					levelPack[view].unlocked=1;
					newcontentunlocked=true;
				}
				if(levelPack[view].levels[0]==0)
					levelPack[view].levels[0]=1;
				if(levelPack[view].levels[1]==0)
					levelPack[view].levels[1]=1;
				if(levelPack[view].levels[2]==0)
					levelPack[view].levels[2]=1;	
			}
		}
		
		if(levelinfochanged)
			updateWorldSelector();
		
		CheckIfAllCatsUnlocked();
		
		CheckIfAllNecklacesUnlocked();
		
		CheckIfAllBallsUnlocked();
		
		// saveprefs true flushes now and clears prefssave. Otherwise prefssave is set to mark a
		// save still due.
		if(saveprefs)
		{
			ObscuredPrefs.Save();
			prefssave=false;
		}
		else
			prefssave=true;
	}
	
	public void RequestRestoreTransactions()
	{
	}
}
