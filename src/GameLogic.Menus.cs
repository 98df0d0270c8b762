/*
 * Runs the menu side of the game: starting platform in-app purchases, browsing equipped and
 * for-sale skins, and sliding menu screens in and out. Every button handler and transition checks
 * the shared MenuTransition flag first, so only one purchase or slide runs at a time and input is
 * ignored until it ends. CurrentMenu holds the screen now shown: ChangeMenu sets it to the target,
 * and ReturnToMainMenu maps it back to that screen's parent. The skin browsers share the same
 * materials between the equipped look and the store preview, so leaving a store screen puts the
 * equipped textures back. Changed skin choices are marked with prefssave and written out by the
 * next menu transition.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.PSM.Services;
using CodeStage.AntiCheat.ObscuredTypes;

public partial class GameLogic : MonoBehaviour {

#region Shop/purchasing code
	/// <summary>
	/// Does nothing unless the menus are idle and IAPactive is set. It then sets MenuTransition,
	/// which stays true while the purchase or consume coroutine runs and is cleared here only when
	/// Purchase throws. The menu name is turned into a store product label before buying.
	/// </summary>
	void initiateIAP(string iapname) {
		if (!MenuTransition) {
			if (IAPactive) {
				MenuTransition = true;
				bool iapalreadyprocessed=false;
				// For a single level unlock, an already-owned ULOCK1 ticket is consumed instead of
				// buying a new one, and the purchase path below is skipped.
				if (iapname=="unlockonelevel") {
					for (int i=0;i<IAPDialog.ProductList.Count;i++) {
						InAppPurchaseProduct iapDetail = IAPDialog.ProductList[i];
						if ((iapDetail.Label=="ULOCK1")&&(iapDetail.ConsumableTicketCount>0)) {
							iapalreadyprocessed=true;
							IAPDialog.Consume(iapDetail.Label);
							WaitingForConsume=true;
							StartCoroutine(PSVitaConsumeProduct());
						}
					}
				}
				// Maps the menu name to a product label; anything unmatched, or a suffix that
				// fails to parse, leaves the default ALLCAT.
				if (!iapalreadyprocessed) {
					PSMBuyingITem="ALLCAT";
					if (iapname=="allballsskins") {
						PSMBuyingITem="ALLBAL";
					} else if (iapname=="allcatskins") {
						PSMBuyingITem="ALLCAT";
					} else if (iapname=="allnecklaceskins") {
						PSMBuyingITem="ALLNEC";
					} else if (iapname=="levelpacks_2_10") {
						PSMBuyingITem="LP2T10";
					} else if (iapname=="unlockonelevel") {
						PSMBuyingITem="ULOCK1";
					} else {
						int proditem=0;
						if (iapname.StartsWith("catskin_")) {
							// Remove(0,8) strips the "catskin_" prefix so only the number is
							// parsed; "catskin_3" gives CASK03, because CASK0 is always prepended.
							if (Int32.TryParse(iapname.Remove(0,8),out proditem)) {
								PSMBuyingITem="CASK0"+proditem;
							}
						} else if (iapname.StartsWith("necklaceskin_")) {
							if (Int32.TryParse(iapname.Remove(0,13), out proditem)) {
								PSMBuyingITem="NESK0"+proditem;
							}
						} else if (iapname.StartsWith("ballsskin_")) {
							if (Int32.TryParse(iapname.Remove(0,10), out proditem)) {
								// Ball skins and level packs keep two digits: "ballsskin_7" gives
								// BASK07 and "ballsskin_12" gives BASK12.
								if (proditem>=10) {
									PSMBuyingITem="BASK"+proditem;
								} else {
									PSMBuyingITem="BASK0"+proditem;
								}
							}
						} else if (iapname.StartsWith("levelpack_")) {
							if (Int32.TryParse(iapname.Remove(0,10),out proditem)) {
								if (proditem>=10) {
									PSMBuyingITem="LEVP"+proditem;
								} else {
									PSMBuyingITem="LEVP0"+proditem;
								}
							}
						}
					}
					// A throwing Purchase call clears both flags so the menus accept input again.
					try {
					IAPDialog.Purchase(PSMBuyingITem);
					WaitingForPurchase=true;
					StartCoroutine(PSVitaBuyProduct());
					} catch (Exception){
						WaitingForPurchase=false;
						MenuTransition = false;
					}
				}
			}
		}
	}
	/// <summary>
	/// With worldNumber 3 this asks for "levelpack_3", which maps to LEVP03.
	/// </summary>
	public void BuyThisWorld() {
		initiateIAP("levelpack_"+worldNumber);
	}
	public void BuyAllWorlds() {
		initiateIAP("levelpacks_2_10");
	}
	public void BuyThisLevel() {
		initiateIAP("unlockonelevel");
	}
	public void BuyThisCat() {
	}
	public void BuyAllCats() {
		initiateIAP("allcatskins");
	}
	public void BuyThisNecklace() {
	}
	public void BuyAllNecklaces() {
		initiateIAP("allnecklaceskins");
	}
	public void BuyThisBall() {
	}
	public void BuyAllBalls() {
		initiateIAP("allballsskins");
	}
#endregion
	
#region Customization solution
	/// <summary>
	/// Checks cat skins 1 to Length-1 (skin 0 is not checked). Once all are unlocked it swaps the
	/// store panels and sets catStoreEmpty, so later calls return at once.
	/// </summary>
	void CheckIfAllCatsUnlocked() {
		if (!catStoreEmpty) {
			for (int i=1;i<catTextures.Length;i++) {
				if (!CatUnlocked(i)) {
					return;
				}
			}
			CatSkinsStoreAllUnlocked.SetActive(true);
			CatSkinsStoreNotAllUnlocked.SetActive(false);
			catStoreEmpty=true;
		}
	}
	void CheckIfAllNecklacesUnlocked() {
		if (!necklaceStoreEmpty) {
			// Necklace indices run from 1 to Length inclusive, because index 0 means no necklace
			// and texture i-1 belongs to index i.
			for (int i=1;i<=necklaceTextures.Length;i++) {
				if (!NecklaceUnlocked(i)) {
					return;
				}
			}
			NecklaceSkinsStoreAllUnlocked.SetActive(true);
			NecklaceSkinsStoreNotAllUnlocked.SetActive(false);
			necklaceStoreEmpty=true;
		}
	}
	void CheckIfAllBallsUnlocked() {
		if (!ballsStoreEmpty) {
			for (int i=1;i<ballTextures.Length;i++) {
				if (!BallUnlocked(i)) {
					return;
				}
			}
			BallsSkinsStoreAllUnlocked.SetActive(true);
			BallsSkinsStoreNotAllUnlocked.SetActive(false);
			ballsStoreEmpty=true;
		}
	}
	/// <summary>
	/// Rolls the ball in from the right to x=0.35. It is started by name, so StopCoroutine with the
	/// string can end a running roll-out, and the reverse works the same way.
	/// </summary>
	IEnumerator CustomizeBallOn () {
		StopCoroutine("CustomizeBallOff");
		float timeElapsed=0;
		float initX=CustomizeBall.localPosition.x;
		if (initX>3.0f) {
			initX=3.0f;
		}
		// The start is clamped to x=3.0, so the longest trip is 3.0-0.35=2.65 units. A ball
		// stopped halfway starts from where it is and travels less.
		float timeTarget=initX-0.35f;
		CustomizeBall.gameObject.SetActive(true);
		CustomizeBall.localPosition=new Vector3(initX,-1.478f,5.4f);
		while (timeElapsed<timeTarget) {
			yield return new WaitForFixedUpdate();
			// Moves 2 units per second of fixed time. With a 0.02 s fixed step that is 0.04 per
			// step, about 67 steps for the full 2.65.
			timeElapsed+=Time.fixedDeltaTime*2f;
			CustomizeBall.localPosition=new Vector3(initX-timeElapsed,-1.478f,5.4f);
			CustomizeBall.Rotate(0f,0f,20f);
		}
		// Snaps rotation and position so the rest state is exact, whatever the stepping overshot.
		CustomizeBall.localEulerAngles=new Vector3(0f,90f,0f);
		CustomizeBall.localPosition=new Vector3(0.35f,-1.478f,5.4f);
	}
	
	/// <summary>
	/// Rolls the ball 2.65 units to the right of its current x and then hides it. From the rest
	/// position 0.35 this ends at 3.0, the same value CustomizeBallOn clamps to.
	/// </summary>
	IEnumerator CustomizeBallOff () {
		StopCoroutine("CustomizeBallOn");
		float timeElapsed=0;
		float initX=CustomizeBall.localPosition.x;
		while (timeElapsed<2.65f) {
			yield return new WaitForFixedUpdate();
			timeElapsed+=Time.fixedDeltaTime*2f;
			CustomizeBall.localPosition=new Vector3(initX+timeElapsed,-1.478f,5.4f);
			CustomizeBall.Rotate(0f,0f,-20f);
		}
		CustomizeBall.gameObject.SetActive(false);
	}
#endregion
	
#region Store/Customization buttons
	public void PreviousCustomizeCat() {
		if (MenuTransition) {
			return;
		}
		MasterAudio.PlaySoundAndForget("Click");
		// Steps back one skin, wrapping from 0 to the last index.
		if (catSkin==0) {
			catSkin=catTextures.Length-1;
		} else {
			catSkin--;
		}
		// Keeps stepping down until it reaches an unlocked skin; there is no wrap in this search.
		while (!CatUnlocked(catSkin)) {
			catSkin--;
		}
		catMaterial.mainTexture=catTextures[catSkin];
	}

	public void NextCustomizeCat() {
		if (MenuTransition) {
			return;
		}
		MasterAudio.PlaySoundAndForget("Click");
		catSkin++;
		if (catSkin>=catTextures.Length) {
			catSkin=0;
		}
		// The forward search wraps past the end to 0 and stops at the first unlocked skin.
		while (!CatUnlocked(catSkin)) {
			catSkin++;
			if (catSkin>=catTextures.Length) {
				catSkin=0;
			}
		}
		catMaterial.mainTexture=catTextures[catSkin];
	}

	public void PreviousCustomizeNecklace() {
		if (MenuTransition) {
			return;
		}
		MasterAudio.PlaySoundAndForget("Click");
		// Necklace choices run 0..Length, with 0 meaning none, so the wrap goes to Length and not
		// Length-1.
		if (necklaceSkin==0) {
			necklaceSkin=necklaceTextures.Length;
		} else {
			necklaceSkin--;
		}
		while (!NecklaceUnlocked(necklaceSkin)) {
			necklaceSkin--;
		}
		// Index 0 hides the necklace renderers on both cat models; any other index shows texture
		// index-1 on both.
		if (necklaceSkin==0) {
			catNecklace.GetComponent<Renderer>().enabled=false;
			menuCatNecklace.GetComponent<Renderer>().enabled=false;
		} else {
			matNecklace.mainTexture=necklaceTextures[necklaceSkin-1];
			catNecklace.GetComponent<Renderer>().enabled=true;
			menuCatNecklace.GetComponent<Renderer>().enabled=true;
		}
	}
	
	public void NextCustomizeNecklace() {
		if (MenuTransition) {
			return;
		}
		MasterAudio.PlaySoundAndForget("Click");
		necklaceSkin++;
		if (necklaceSkin>necklaceTextures.Length) {
			necklaceSkin=0;
		}
		while (!NecklaceUnlocked(necklaceSkin)) {
			necklaceSkin++;
			if (necklaceSkin>necklaceTextures.Length) {
				necklaceSkin=0;
			}
		}
		if (necklaceSkin==0) {
			catNecklace.GetComponent<Renderer>().enabled=false;
			menuCatNecklace.GetComponent<Renderer>().enabled=false;
		} else {
			matNecklace.mainTexture=necklaceTextures[necklaceSkin-1];
			catNecklace.GetComponent<Renderer>().enabled=true;
			menuCatNecklace.GetComponent<Renderer>().enabled=true;
		}
	}
	
	public void PreviousCustomizeBalls() {
		if (MenuTransition) {
			return;
		}
		MasterAudio.PlaySoundAndForget("Click");
		if (ballsSkin==0) {
			ballsSkin=ballTextures.Length-1;
		} else {
			ballsSkin--;
		}
		while (!BallUnlocked(ballsSkin)) {
			ballsSkin--;
		}
		matBalls.mainTexture=ballTextures[ballsSkin];
		matBallTrans.mainTexture=ballTextures[ballsSkin];
	}
	public void NextCustomizeBalls() {
		if (MenuTransition) {
			return;
		}
		MasterAudio.PlaySoundAndForget("Click");
		ballsSkin++;
		if (ballsSkin>=ballTextures.Length) {
			ballsSkin=0;
		}
		while (!BallUnlocked(ballsSkin)) {
			ballsSkin++;
			if (ballsSkin>=ballTextures.Length) {
				ballsSkin=0;
			}
		}
		matBalls.mainTexture=ballTextures[ballsSkin];
		matBallTrans.mainTexture=ballTextures[ballsSkin];
	}
	
	public void CustomizeReturnToMainMenu() {
		if (MenuTransition) {
			return;
		}
		// StartCoroutine runs only until the first yield, and the prefs save in ReturnToMainMenu
		// comes after its slide, so setting prefssave just after the call is still seen.
		StartCoroutine(ReturnToMainMenu());
		ObscuredPrefs.SetInt("catSkin", catSkin);
		ObscuredPrefs.SetInt("necklaceSkin", necklaceSkin);
		ObscuredPrefs.SetInt("ballsSkin", ballsSkin);
		prefssave=true;
	}
	
	public void PreviousStoreCat() {
		if (MenuTransition) {
			return;
		}
		MasterAudio.PlaySoundAndForget("Click");
		if (catStoreSkin==0) {
			catStoreSkin=catTextures.Length-1;
		} else {
			catStoreSkin--;
		}
		// Store browsing is the reverse of customizing: it skips unlocked skins so only ones for
		// sale are shown, and it wraps at both ends. The preview is drawn on the same catMaterial
		// as the equipped skin.
		while (CatUnlocked(catStoreSkin)) {
			catStoreSkin--;
			if (catStoreSkin<0) {
				catStoreSkin=catTextures.Length-1;
			}
		}
		catMaterial.mainTexture=catTextures[catStoreSkin];
		// Refreshes the price shown for the skin now previewed.
		CatSkinStoreThisPrice();
	}
	
	public void NextStoreCat() {
		if (MenuTransition) {
			return;
		}
		MasterAudio.PlaySoundAndForget("Click");
		catStoreSkin++;
		if (catStoreSkin>=catTextures.Length) {
			catStoreSkin=0;
		}
		while (CatUnlocked(catStoreSkin)) {
			catStoreSkin++;
			if (catStoreSkin>=catTextures.Length) {
				catStoreSkin=0;
			}
		}
		catMaterial.mainTexture=catTextures[catStoreSkin];
		CatSkinStoreThisPrice();
	}
	
	public void PreviousStoreNecklace() {
		if (MenuTransition) {
			return;
		}
		MasterAudio.PlaySoundAndForget("Click");
		if (necklaceStoreSkin==0) {
			necklaceStoreSkin=necklaceTextures.Length;
		} else {
			necklaceStoreSkin--;
		}
		// Same as the cat store, over the 0..Length necklace range; a negative index wraps to
		// Length.
		while (NecklaceUnlocked(necklaceStoreSkin)) {
			necklaceStoreSkin--;
			if (necklaceStoreSkin<0) {
				necklaceStoreSkin=necklaceTextures.Length;
			}
		}
		if (necklaceStoreSkin==0) {
			catNecklace.GetComponent<Renderer>().enabled=false;
			menuCatNecklace.GetComponent<Renderer>().enabled=false;
		} else {
			matNecklace.mainTexture=necklaceTextures[necklaceStoreSkin-1];
			catNecklace.GetComponent<Renderer>().enabled=true;
			menuCatNecklace.GetComponent<Renderer>().enabled=true;
		}
		NecklaceSkinStoreThisPrice();
	}
	
	public void NextStoreNecklace() {
		if (MenuTransition) {
			return;
		}
		MasterAudio.PlaySoundAndForget("Click");
		necklaceStoreSkin++;
		if (necklaceStoreSkin>necklaceTextures.Length) {
			necklaceStoreSkin=0;
		}
		while (NecklaceUnlocked(necklaceStoreSkin)) {
			necklaceStoreSkin++;
			if (necklaceStoreSkin>necklaceTextures.Length) {
				necklaceStoreSkin=0;
			}
		}
		if (necklaceStoreSkin==0) {
			catNecklace.GetComponent<Renderer>().enabled=false;
			menuCatNecklace.GetComponent<Renderer>().enabled=false;
		} else {
			matNecklace.mainTexture=necklaceTextures[necklaceStoreSkin-1];
			catNecklace.GetComponent<Renderer>().enabled=true;
			menuCatNecklace.GetComponent<Renderer>().enabled=true;
		}
		NecklaceSkinStoreThisPrice();
	}
	
	public void PreviousStoreBalls() {
		if (MenuTransition) {
			return;
		}
		MasterAudio.PlaySoundAndForget("Click");
		if (ballsStoreSkin==0) {
			ballsStoreSkin=ballTextures.Length-1;
		} else {
			ballsStoreSkin--;
		}
		while (BallUnlocked(ballsStoreSkin)) {
			ballsStoreSkin--;
			if (ballsStoreSkin<0) {
				ballsStoreSkin=ballTextures.Length-1;
			}
		}
		matBalls.mainTexture=ballTextures[ballsStoreSkin];
		matBallTrans.mainTexture=ballTextures[ballsStoreSkin];
		BallsSkinStoreThisPrice();
	}
	
	public void NextStoreBalls() {
		if (MenuTransition) {
			return;
		}
		MasterAudio.PlaySoundAndForget("Click");
		ballsStoreSkin++;
		if (ballsStoreSkin>=ballTextures.Length) {
			ballsStoreSkin=0;
		}
		while (BallUnlocked(ballsStoreSkin)) {
			ballsStoreSkin++;
			if (ballsStoreSkin>=ballTextures.Length) {
				ballsStoreSkin=0;
			}
		}
		matBalls.mainTexture=ballTextures[ballsStoreSkin];
		matBallTrans.mainTexture=ballTextures[ballsStoreSkin];
		BallsSkinStoreThisPrice();
	}
	
	/// <summary>
	/// Store version of the ball roll-in. The start is clamped to 3.35 and it stops at 0.7, so the
	/// full trip is again 2.65 units.
	/// </summary>
	IEnumerator StoreBallOn () {
		StopCoroutine("StoreBallOff");
		float timeElapsed=0;
		float initX=StoreBall.localPosition.x;
		if (initX>3.35f) {
			initX=3.35f;
		}
		float timeTarget=initX-0.7f;
		StoreBall.gameObject.SetActive(true);
		StoreBall.localPosition=new Vector3(initX,-1.3f,5.4f);
		while (timeElapsed<timeTarget) {
			yield return new WaitForFixedUpdate();
			timeElapsed+=Time.fixedDeltaTime*2f;
			StoreBall.localPosition=new Vector3(initX-timeElapsed,-1.3f,5.4f);
			StoreBall.Rotate(0f,0f,20f);
		}
		StoreBall.localEulerAngles=new Vector3(0f,90f,0f);
		StoreBall.localPosition=new Vector3(0.7f,-1.3f,5.4f);
	}
	
	IEnumerator StoreBallOff () {
		StopCoroutine("StoreBallOn");
		float timeElapsed=0;
		float initX=StoreBall.localPosition.x;
		while (timeElapsed<2.65f) {
			yield return new WaitForFixedUpdate();
			timeElapsed+=Time.fixedDeltaTime*2f;
			StoreBall.localPosition=new Vector3(initX+timeElapsed,-1.3f,5.4f);
			StoreBall.Rotate(0f,0f,-20f);
		}
		StoreBall.gameObject.SetActive(false);
		// Preview browsing changed the shared ball materials, so they go back to the equipped
		// ballsSkin once the ball has left.
		matBalls.mainTexture=ballTextures[ballsSkin];
		matBallTrans.mainTexture=ballTextures[ballsSkin];
	}
#endregion
	
#region Menu managing solution
	/// <summary>
	/// Slides the current screen out left over 7 fixed steps, then slides the target screen in from
	/// x=-4.14 to -1.74. The unlock screens open over the current screen without moving it.
	/// MenuTransition blocks all buttons until the slide ends.
	/// </summary>
	IEnumerator ChangeMenu(int newMenu) {
		Transform trans=null;
		// The unlock screens set this false: they open over the current screen, which stays where
		// it is.
		bool movehide=true;
		if (!MenuTransition) {
			MasterAudio.PlaySoundAndForget("Click");
			// Screens without their own case slide the main menu away.
			Transform transhide=MainMenuScreen;
			bool movechars=false;
			bool movetitle=false;
			switch (newMenu) {
			case 1:
				trans=CustomizeScreen;
				StartCoroutine("CustomizeBallOn");
				break;
			case 2:
				trans=OptionsScreen;
				movetitle=true;
				break;
			case 4:
				trans=SocialScreen;
				break;
			case 5:
				trans=ExitScreen;
				break;
			case 6:
				trans=LanguagesScreen;
				transhide=OptionsScreen;
				break;
			case 7:
				trans=SolbeLixLoginTrans;
				transhide=OptionsScreen;
				break;
			case 8:
				trans=SolbeLixAccountTrans;
				transhide=OptionsScreen;
				break;
			case 9:
				trans=SolbeLixLoginTrans;
				// Case 9 depends on the screen it comes from: from the main menu the title also
				// leaves, and from menu 12 the languages screen is the one hidden.
				if (CurrentMenu==0) {
					movetitle=true;
				} else if (CurrentMenu==12) {
					transhide=LanguagesScreen;
				}
				break;
			case 10:
				trans=SolbeLixNewAccountTrans;
				transhide=SolbeLixLoginTrans;
				movechars=true;
				break;
			case 11:
				trans=SolbeLixNewAccountTrans;
				transhide=SolbeLixLoginTrans;
				movechars=true;
				break;
			case 14:
				trans=FriendsRankingsScreen;
				transhide=ChooseRankingsScreen;
				movetitle=true;
				movechars=true;
				break;
			case 15:
				trans=AddFriendsScreen;
				transhide=SocialScreen;
				break;
			case 16:
				trans=CheckNewFriendsScreen;
				transhide=SocialScreen;
				movetitle=true;
				movechars=true;
				break;
			case 17:
				trans=FriendsListScreen;
				transhide=SocialScreen;
				movetitle=true;
				movechars=true;
				break;
			case 20:
				trans=UsageInfoScreen;
				transhide=OptionsScreen;
				break;
			case 23:
				trans=ChooseRankingsScreen;
				transhide=SocialScreen;
				break;
			case 24:
				trans=GlobalRankingsScreen;
				transhide=ChooseRankingsScreen;
				movetitle=true;
				movechars=true;
				break;
			case CurrentMenus.CHOOSE_WORLD_SCREEN:
				trans=ChooseWorldScreen;
				movetitle=true;
				movechars=true;
				break;
			case CurrentMenus.CHOOSE_LEVEL_SCREEN:
				trans=ChooseLevelScreen;
				transhide=ChooseWorldScreen;
				break;
			case 28:
				StartCoroutine("CustomizeBallOff");
				trans=CustomizeStore;
				transhide=CustomizeScreen;
				break;
			case 29:
				trans=CatSkinsStore;
				transhide=CustomizeStore;
				break;
			case 30:
				trans=NecklaceSkinsStore;
				transhide=CustomizeStore;
				break;
			case 31:
				trans=BallsSkinsStore;
				transhide=CustomizeStore;
				movechars=true;
				StartCoroutine("StoreBallOn");
				break;
			case CurrentMenus.UNLOCK_WORLD:
				trans=UnlockWorldScreen;
				movehide=false;
				break;
			case CurrentMenus.UNLOCK_LEVEL:
				trans=UnlockLevelScreen;
				movehide=false;
				break;
			}
			MenuTransition=true;
			if (movehide) {
				int i=0;
				while (i<7) {
					// Seven fixed steps of 10*fixedDeltaTime to the left; the title moves with the
					// screen and the characters move the other way.
					transhide.Translate(new Vector3(-10f*Time.fixedDeltaTime,0,0));
					if (movetitle) {
						GameTitle.Translate(new Vector3(-10f*Time.fixedDeltaTime,0,0));
					}
					if (movechars) {
						MenuChars.Translate(new Vector3(10f*Time.fixedDeltaTime,0,0));
					}
					yield return new WaitForFixedUpdate();
					i++;
				}
				// Parks the hidden screen at x=-5.74 whatever distance the steps covered, then
				// deactivates it.
				transhide.localPosition=new Vector3(-5.74f,transhide.localPosition.y,transhide.localPosition.z);
				transhide.gameObject.SetActive(false);
				if (movetitle) {
					GameTitle.localPosition=new Vector3(-3.15f,GameTitle.localPosition.y,GameTitle.localPosition.z);
					GameTitle.gameObject.SetActive(false);
				}
				if (movechars) {
					MenuChars.localPosition=new Vector3(5f,0f,0f);
					// -1 marks the characters as hidden. ReturnToMainMenu sets a new random time
					// when they come back.
					menuCharAnimTime=-1f;
					MenuChars.gameObject.SetActive(false);
				}
			}
			// CurrentMenu changes before the loading wait, so it already names the target while
			// the screen is still hidden.
			CurrentMenu=newMenu;
			if (prefssave) {
				ObscuredPrefs.Save();
				prefssave=false;
			}
			// The world and customize screens wait for the inventory. If it is still loading,
			// LoadingMenu is set and the loop below holds the target screen back while it stays
			// true.
			if ((CurrentMenu==CurrentMenus.CHOOSE_WORLD_SCREEN)||(CurrentMenu==1)) {
				if (loadinginventory) {
					LoadingMenu=true;
				}
			}
			while (LoadingMenu) {
				yield return new WaitForFixedUpdate();
			}
			trans.gameObject.SetActive(true);
			if (CurrentMenu==CurrentMenus.CHOOSE_LEVEL_SCREEN) {
				// Each visit to the level screen starts with its list scrolled to the top.
				ChooseLevelScreen.FindChild("LevelScrollbar").GetComponent<tk2dUIScrollbar>().Value=0;
			}
			trans.localPosition=new Vector3(-4.14f,trans.localPosition.y,trans.localPosition.z);
			int j=0;
			while (j<7) {
				trans.Translate(new Vector3(10f*Time.fixedDeltaTime,0,0));
				yield return new WaitForFixedUpdate();
				j++;
			}
			// Slides in from -4.14 and then snaps to -1.74, so the screen always ends in the same
			// place.
			trans.localPosition=new Vector3(-1.74f,trans.localPosition.y,trans.localPosition.z);
			// The lock is released before SetActiveMenu hands input to the new screen.
			MenuTransition=false;
			SetActiveMenu(trans);
		}
	}
	
	public IEnumerator ReturnToMainMenu() {
		Transform trans=null;
		bool movebring=true;
		if (!MenuTransition) {
			MasterAudio.PlaySoundAndForget("Click");
			Transform transbring=MainMenuScreen;
			bool movechars=false;
			bool movetitle=false;
			switch (CurrentMenu) {
			case 0:
				// Already on the main menu, so there is nothing to return from.
				yield break;
			case 1:
				StartCoroutine("CustomizeBallOff");
				trans=CustomizeScreen;
				break;
			case 2:
				trans=OptionsScreen;
				movetitle=true;
				// Leaving options stores the audio levels in plain PlayerPrefs, apart from the
				// ObscuredPrefs used for skins.
				PlayerPrefs.SetFloat("MusicLevel", MusicLevel);
				PlayerPrefs.SetFloat("SFXLevel", SFXLevel);
				break;
			case 4:
				trans=SocialScreen;
				break;
			case 5:
				trans=ExitScreen;
				break;
			case 6:
				trans=LanguagesScreen;
				transbring=OptionsScreen;
				break;
			case 7:
				trans=SolbeLixLoginTrans;
				transbring=OptionsScreen;
				break;
			case 8:
				trans=SolbeLixAccountTrans;
				transbring=OptionsScreen;
				break;
			case 9:
				trans=SolbeLixLoginTrans;
				movetitle=true;
				break;
			case 10:
				trans=SolbeLixNewAccountTrans;
				transbring=SolbeLixLoginTrans;
				movechars=true;
				break;
			case 11:
				trans=SolbeLixNewAccountTrans;
				transbring=SolbeLixLoginTrans;
				movechars=true;
				break;
			case 14:
				trans=FriendsRankingsScreen;
				transbring=SocialScreen;
				movetitle=true;
				movechars=true;
				break;
			case 15:
				trans=AddFriendsScreen;
				transbring=SocialScreen;
				break;
			case 16:
				trans=CheckNewFriendsScreen;
				transbring=SocialScreen;
				movetitle=true;
				movechars=true;
				break;
			case 17:
				trans=FriendsListScreen;
				transbring=SocialScreen;
				movetitle=true;
				movechars=true;
				break;
			case 18:
				trans=SolbeLixNewAccountTrans;
				movetitle=true;
				movechars=true;
				break;
			case 19:
				trans=RateScreen;
				movetitle=true;
				movechars=true;
				break;
			case 20:
				trans=UsageInfoScreen;
				transbring=OptionsScreen;
				break;
			case 23:
				trans=ChooseRankingsScreen;
				transbring=SocialScreen;
				break;
			case 24:
				trans=GlobalRankingsScreen;
				transbring=SocialScreen;
				movetitle=true;
				movechars=true;
				break;
			case CurrentMenus.CHOOSE_WORLD_SCREEN:
				trans=ChooseWorldScreen;
				movetitle=true;
				movechars=true;
				break;
			case CurrentMenus.CHOOSE_LEVEL_SCREEN:
				updateWorldSelector();
				trans=ChooseLevelScreen;
				transbring=ChooseWorldScreen;
				break;
			case 28:
				StartCoroutine("CustomizeBallOn");
				trans=CustomizeStore;
				transbring=CustomizeScreen;
				break;
			case 29:
				trans=CatSkinsStore;
				transbring=CustomizeStore;
				// Store previews share the equipped materials, so each store case puts the
				// equipped cat or necklace look back before leaving.
				catMaterial.mainTexture=catTextures[catSkin];
				break;
			case 30:
				trans=NecklaceSkinsStore;
				transbring=CustomizeStore;
				if (necklaceSkin==0) {
					catNecklace.GetComponent<Renderer>().enabled=false;
					menuCatNecklace.GetComponent<Renderer>().enabled=false;
				} else {
					matNecklace.mainTexture=necklaceTextures[necklaceSkin-1];
					catNecklace.GetComponent<Renderer>().enabled=true;
					menuCatNecklace.GetComponent<Renderer>().enabled=true;
				}
			break;
			case 31:
				trans=BallsSkinsStore;
				transbring=CustomizeStore;
				movechars=true;
				// StoreBallOff also restores the ball materials once its roll-out ends.
				StartCoroutine("StoreBallOff");
				break;
			case CurrentMenus.UNLOCK_WORLD:
				trans=UnlockWorldScreen;
				transbring=ChooseWorldScreen;
				// Unlock screens only slide away; the screen under them never moved, so it is not
				// brought back.
				movebring=false;
				break;
			case CurrentMenus.UNLOCK_LEVEL:
				trans=UnlockLevelScreen;
				transbring=ChooseLevelScreen;
				movebring=false;
				break;
			}
			MenuTransition=true;
			int i=0;
			while (i<7) {
				trans.Translate (new Vector3 (-10f*Time.fixedDeltaTime,0,0));
				yield return new WaitForFixedUpdate();
				i++;
			}
			// Saves the skin choices made on the screen being left.
			if (prefssave) {
				ObscuredPrefs.Save();
				prefssave=false;
			}
			trans.gameObject.SetActive(false);
			trans.localPosition=new Vector3 (-5.74f,trans.localPosition.y,trans.localPosition.z);
			if (movebring) {
				transbring.gameObject.SetActive (true);
				transbring.localPosition=new Vector3 (-4.14f,transbring.localPosition.y,transbring.localPosition.z);
				if (movetitle) {
					GameTitle.gameObject.SetActive(true);
				}
				if (movechars) {
					MenuChars.gameObject.SetActive(true);
					// The characters start at x=2.3 and move left with the returning screen, then
					// snap to 0.
					MenuChars.localPosition=new Vector3(2.3f,0f,0f);
				}
				int j=0;
				while (j<7) {
					transbring.Translate(new Vector3(10f*Time.fixedDeltaTime,0,0));
					if (movetitle) {
						GameTitle.Translate(new Vector3(10f*Time.fixedDeltaTime,0,0));
					}
					if (movechars) {
						MenuChars.Translate(new Vector3(-10f*Time.fixedDeltaTime,0,0));
					}
					yield return new WaitForFixedUpdate();
					j++;
				}
				transbring.localPosition=new Vector3 (-1.74f,transbring.localPosition.y,transbring.localPosition.z);
				if (movetitle) {
					GameTitle.localPosition=new Vector3(-0.75f,GameTitle.localPosition.y,GameTitle.localPosition.z);
				}
				if (movechars) {
					MenuChars.localPosition=new Vector3(0f,0f,0f);
					// Gives the returning characters a new wait of 3 to 6.5 seconds.
					menuCharAnimTime=UnityEngine.Random.Range(3f,6.5f);
				}
			}
			MenuTransition=false;
			SetActiveMenu(transbring);
			// CurrentMenu still holds the screen just left; this maps it to its parent. For
			// example, a language or usage screen goes back to options (2), and a store goes back
			// to the customize store (28).
			switch (CurrentMenu) {
			case 6:
			case 7:
			case 8:
			case 20:
				CurrentMenu=2;
				break;
			case 10:
				CurrentMenu=7;
				break;
			case 11:
				CurrentMenu=9;
				break;
			case 14:
			case 15:
			case 16:
			case 17:
			case 23:
			case 24:
				CurrentMenu=4;
				break;
			case CurrentMenus.CHOOSE_LEVEL_SCREEN:
				CurrentMenu=CurrentMenus.CHOOSE_WORLD_SCREEN;
				break;
			case 28:
				CurrentMenu=1;
				break;
			case 29:
			case 30:
			case 31:
				CurrentMenu=28;
				break;
			case CurrentMenus.UNLOCK_WORLD:
				CurrentMenu=CurrentMenus.CHOOSE_WORLD_SCREEN;
				break;
			case CurrentMenus.UNLOCK_LEVEL:
				CurrentMenu=CurrentMenus.CHOOSE_LEVEL_SCREEN;
				break;
			// Every other screen, such as 18 or 19, returns to the main menu (0).
			default:
				CurrentMenu=0;
				break;
			}
		}
	}
	public IEnumerator ExitGame() {
		if (!MenuTransition) {
			StopCoroutine("FadeIn");
			// The music fades to silence over 0.75 s while the screen darkens.
			MasterAudio.FadePlaylistToVolume(0f,0.75f);
			MenuTransition=true;
			SetActiveMenu(null);
			BlackScreen=true;
			BlackTex.enabled=true;
			BlackScreenAlpha=0f;
			// Alpha rises 0.8 per second up to 0.6, which takes about 0.75 s and matches the music
			// fade.
			while (BlackScreenAlpha<0.6f) {
				BlackScreenAlpha+=Time.deltaTime*0.8f;
				BlackTex.color=new Color(BlackTex.color.r,BlackTex.color.g,BlackTex.color.b,BlackScreenAlpha);
				yield return new WaitForFixedUpdate();
			}
			// The quit happens only after the overlay has reached 0.6. MenuTransition stays set,
			// so no button works during the fade.
			Application.Quit();
		}
	}
#endregion
}
