/*
 * Runs the scene flow of the game on one MonoBehaviour. Awake prepares the menus, cameras, audio
 * levels and anti-cheat keys, then fades into the first menu. The level screen starts play through
 * startNewGame, and MapController reports a solved board back through levelIsCompleted. The flag
 * paused is true while menus or a fade own the screen, gamepaused while play is halted on the
 * pause or completed screen, and MenuTransition blocks input during scene switches; most public
 * entry points check all three. Each transition fades the shared BlackTex overlay to alpha 0.6 and
 * back at 0.8 per second, swapping screens and calling MapController.InitLevel while black, and
 * prefssave marks ObscuredPrefs changes that the next fade writes out.
 */
using Prime31;
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using PathologicalGames;

public partial class GameLogic : MonoBehaviour {
		// Use this for initialization
		void Awake () {
			// Without the analytics object the scene was not entered through scene 0, so control
			// goes back there and the rest of setup is skipped.
			if (Analytics.gua == null) {
				Application.LoadLevel(0);
				return;
			}
			// Reseeding from the tick count makes each run's crypto keys below differ, so obscured
			// values in memory change their encoding from run to run.
			UnityEngine.Random.seed = System.Environment.TickCount;
			CodeStage.AntiCheat.ObscuredTypes.ObscuredByte.SetNewCryptoKey((byte)UnityEngine.Random.Range(0,255));
			CodeStage.AntiCheat.ObscuredTypes.ObscuredInt.SetNewCryptoKey(UnityEngine.Random.Range(int.MinValue,int.MaxValue));
			CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat.SetNewCryptoKey(UnityEngine.Random.Range(int.MinValue,int.MaxValue));
			CodeStage.AntiCheat.ObscuredTypes.ObscuredBool.SetNewCryptoKey((byte)UnityEngine.Random.Range(0,256));
			CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.onAlterationDetected = OnAlterationDetected;
			// These shared materials are stored in static UImats fields so that UI items elsewhere
			// can read them without a reference to this component.
			UImats.matUIItem = matMenu;
			UImats.matUIItemOutline = matMenuOutline;
			UImats.matUIButton = matMenuOutlineBotones;
			UImats.matUILevels = matMenuOutlineLevels;
			UImats.matUIWorlds = matMenuWorlds;
			UImats.matUIOutlineWorlds = matMenuOutlineWorlds;

			// Both flags stay true until FadeIn finishes, so Undo, PauseGame and the other guarded
			// calls do nothing during the opening fade.
			MenuTransition = true;
			paused = true;
			menuCharAnimTime = UnityEngine.Random.Range(3f,6.5f);

			gamepaused = false;
			gamepausescreen = 0;
			accountRecord = 0;
			// Menus follow the system sleep setting; only active play switches it to NeverSleep.
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
			BlackTex = GameObject.FindWithTag("BlackScreen").GetComponent<GUITexture>();
			Rankings = new CBLeaderboard(0x6,"EP Sokoban Catzzles Highscores","EP Sokoban Catzzles Highscores Leaderboard");
			txtSolbeLixLoginReturn = GameObject.FindWithTag("MenuLoginReturnTXT").GetComponent<tk2dLocalizeM2H>();
			EPGUsername = GameObject.FindWithTag("SolbeLixCurrUsername").GetComponent<tk2dTextMesh>();
			SolbeLixLoginTrans.gameObject.SetActive(false);
			SolbeLixAccountTrans.gameObject.SetActive(false);
			MenuErrorTXT = GameObject.FindWithTag("MenuErrorTXT").GetComponent<tk2dTextMesh>();
			MenuSuccessTXT = GameObject.FindWithTag("MenuSuccessTXT").GetComponent<tk2dTextMesh>();

			matBalls.mainTexture = ballTextures[0];
			matBallTrans.mainTexture = ballTextures[0];

			// Stored levels are clamped to 0..1 in case the prefs hold an out-of-range value; 1 is
			// the default when nothing was stored.
			MusicLevel = Mathf.Clamp01(PlayerPrefs.GetFloat("MusicLevel",1f));
			SFXLevel = Mathf.Clamp01(PlayerPrefs.GetFloat("SFXLevel",1f));

			// Gradient 5 highlights the button of the current language inside the language list.
			GameObject.Find("StartMenu/MenuLanguages/Content/" + Language.CurrentLanguage() + "/ButtonGraphic/Text" + Language.CurrentLanguage()).GetComponent<tk2dTextMesh>().textureGradient = 5;
			GameObject.FindWithTag("ScrollbarMusic").GetComponent<tk2dUIScrollbar>().Value = MusicLevel;
			GameObject.FindWithTag("ScrollbarSFX").GetComponent<tk2dUIScrollbar>().Value = SFXLevel;
			GameObject.FindWithTag("ScrollbarMusic").GetComponent<tk2dUIScrollbar>().OnScroll += OnMusicScroll;
			GameObject.FindWithTag("ScrollbarSFX").GetComponent<tk2dUIScrollbar>().OnScroll += OnSFXScroll;

			charAnim = GameObject.FindWithTag("MainChar").animation;
			menuCharAnim = GameObject.FindWithTag("MenuChar").animation;

			GameCamera = GameObject.FindWithTag("MainCamera");
			GUICamera = GameObject.FindWithTag("GUICamera");
			MenuCamera = GameObject.FindWithTag("MenuCamera");

			// Here the ratio is height over width. On a 1080 by 1920 screen it is 0.5625, which is
			// at least 0.56, so the menu camera size becomes about 1.0; wider screens keep the
			// size set in the scene.
			float	AspectRatio = (float)Screen.height / (float)Screen.width;
			if (AspectRatio >= 14f/25f)
				MenuCamera.camera.orthographicSize = 1.777444f * AspectRatio;
			MainMenuScreen.localPosition = new Vector3(MainMenuScreen.localPosition.x,-0.80115163F,MainMenuScreen.localPosition.z);
			MainMenuScreen.Find("6Exit").gameObject.SetActive(false);
			AspectRatio = (float)Screen.width / (float)Screen.height;
			Transform HUD = GameObject.FindWithTag("HUD").transform;
			GUICamera.transform.position = new Vector3(170.5F,GUICamera.transform.position.y,GUICamera.transform.position.z);
			HUD.localPosition = new Vector3(300.25F,HUD.localPosition.y,HUD.localPosition.z);
			gameObject.transform.position = new Vector3(0,0,0);
			// The game camera draws only the left 72.5% of the screen; the rest is left to the HUD
			// that is moved to the right above.
			GameCamera.camera.rect = new Rect(0F, 0F, 0.725F, 1F);
			GUICamera.SetActive(false);
			GameCamera.SetActive(false);
			MapGO = GameObject.FindWithTag("MapController");
			controladorMapa = (MapController)MapGO.GetComponent(typeof(MapController));
			// With no GameFirstStart key the player first picks a language: menu 12 is chosen, the
			// list scrolls to the current language, and the main menu and title wait off-screen
			// and inactive.
			if (!ObscuredPrefs.HasKey("GameFirstStart")) {
				CurrentMenu = 12;
				Transform content = LanguagesScreen.Find("Content/");
				Transform item = content.Find(Language.CurrentLanguage().ToString());
				float value = -item.localPosition.y - 0.0477746f;
				LanguagesScreen.GetComponent<tk2dUIScrollableArea>().SetScrollPercentWithoutEvent(value / 7.5078874f);
				MainMenuScreen.localPosition = new Vector3(-5.74F,MainMenuScreen.localPosition.y,MainMenuScreen.localPosition.z);
				MainMenuScreen.gameObject.SetActive(false);
				GameTitle.localPosition = new Vector3(-3.15F,GameTitle.localPosition.y,GameTitle.localPosition.z);
				GameTitle.gameObject.SetActive(false);
				LanguagesScreen.localPosition = new Vector3(-1.74F,LanguagesScreen.localPosition.y,LanguagesScreen.localPosition.z);
			} else {
				LanguagesScreen.gameObject.SetActive(false);
			}

			// A nonzero opt-out value makes the usage screen show Reject selected instead of
			// Accept.
			if ( PlayerPrefs.GetInt("GoogleUniversalAnalytics_optOut", 0) != 0) {
				UsageInfoScreen.Find("Accept").GetComponent<tk2dUIToggleControl>().IsOn = false;
				UsageInfoScreen.Find("Reject").GetComponent<tk2dUIToggleControl>().IsOn = true;
			}
		
			OptionsScreen.gameObject.SetActive(false);
			UsageInfoScreen.gameObject.SetActive(false);
			// FadeIn is started by name so that the later StopCoroutine("FadeIn") calls can stop
			// it.
			StartCoroutine("FadeIn");
			MasterAudio.TriggerPlaylistClip("Title_2_LOOP");
		}

		public void OUYARequestPurchaseGame() {

		}

		/// <summary>
		/// ObscuredPrefs found a saved value altered outside the game: every save is dropped, so no
		/// altered progress stays.
		/// </summary>
		private void OnAlterationDetected() {
			// The save is written at once rather than waiting for the next prefssave flush.
			ObscuredPrefs.DeleteAll();
			ObscuredPrefs.Save();
		}

		/// <summary>
		/// Fades the black overlay from alpha 0.6 to 0 at 0.8 per second, about 0.75 s, then opens
		/// the menu chosen by CurrentMenu (12 languages, the level selection, otherwise main menu).
		/// </summary>
		private IEnumerator FadeIn() {
			BlackScreen = true;
			BlackTex.enabled = true;
			BlackScreenAlpha = 0.6f;
			// Leaving paused (play started) ends the fade early and leaves the menu choice below
			// undone.
			while (BlackScreenAlpha > 0f) {
				if (!paused)
					yield break;
				BlackScreenAlpha -= Time.deltaTime * 0.8f;
				BlackTex.color = new Color(BlackTex.color.r,BlackTex.color.g,BlackTex.color.b,BlackScreenAlpha);
				// Each step waits one fixed update, but the alpha drops by the frame's deltaTime.
				yield return new WaitForFixedUpdate();
			}
			BlackTex.enabled = false;
			BlackScreen = false;
			MenuTransition = false;
			if (CurrentMenu == 12) {
				SetActiveMenu(LanguagesScreen);
			} else if (CurrentMenu == CurrentMenus.CHOOSE_LEVEL_SCREEN) { 
				SetActiveMenu(ChooseLevelScreen);
			} else { 
				SetActiveMenu(MainMenuScreen);
			}
		}

		public void Undo() {
			if (!paused && !gamepaused)
				controladorMapa.Undo(1);
		}

		public void Undo10() {
			if (!paused && !gamepaused)
				controladorMapa.Undo(10);
		}

		/// <summary>
		/// Switches the menu that has focus; the highlighted item of the old menu is exited and
		/// cleared so it does not stay selected. Passing null leaves no menu with focus during play
		/// or fades.
		/// </summary>
		private void SetActiveMenu(Transform newMenu) {
			ActiveMenu = newMenu;
			if (ActiveUIITem != null) {
				ActiveUIITem.Exit();
				ActiveUIITem = null;
			}
		}

		/// <summary>
		/// Animates the level completed screen. It waits 0.5 s while the music fades out, then
		/// grows the content from scale 0.1 to 1 over ten fixed steps while the backdrop alpha
		/// rises to about 0.588, waits 2 or 3 s, spawns one star per earned star with a 1 s gap,
		/// fades in the push counts and finally clears endingLevel.
		/// </summary>
		private IEnumerator EndLevel(int stars) {
			PlaySoundResult result;
			string key;
			float num;
			endingLevelTime = 0f;
			// The result is kept because the name of the variation that played sets the wait
			// further down.
			result = MasterAudio.PlaySound(endingLevelSound(), 1f, null, 0.2f);
			MasterAudio.FadePlaylistToVolume(0f, 0.5f);
			while (endingLevelTime < 0.5f) {
				yield return new WaitForFixedUpdate();
				endingLevelTime += Time.fixedDeltaTime;
			}
			MasterAudio.PausePlaylist();
			for (int i = 1; i <= 10; i++) {
				yield return new WaitForFixedUpdate();
				num = i * 0.1f;
				LevelCompletedContent.localScale = new Vector3(num,num,num);
				num = i * 0.0588235f;
				LevelCompletedBackSprite.color = new Color(1f,1f,1f,num);
			}
			key = result.ActingVariation.name;
			// The waits are counted in fixed-update time; these two variations get 2 s, any other
			// 3 s.
			if (key == "WIN_2" || key == "Up High") {
				num = 2.0f;
			} else {
				num = 3.0f;
			}
			endingLevelTime = 0f;
			while (endingLevelTime < num) {
				yield return new WaitForFixedUpdate();
				endingLevelTime += Time.fixedDeltaTime;
			}
			if (stars == 3) {
				MasterAudio.PlaySoundAndForget("1STAR",1f,null,0.0F,null);
				// Stars come from the Prefabs pool and are parented to the content so they scale
				// with it; returnToLevelSelection despawns them all.
				Transform instance = PoolManager.Pools["Prefabs"].Spawn("LevelCompletedStar");
				instance.parent = LevelCompletedContent;
				instance.localPosition = new Vector3(-15f,10f,0f);
				instance.localEulerAngles = new Vector3(0f,0f,0f);
				endingLevelTime = 0f;
				while (endingLevelTime < 1) {
					yield return new WaitForFixedUpdate();
					endingLevelTime += Time.fixedDeltaTime;
				}
				MasterAudio.PlaySoundAndForget("2STAR",1f,null,0.0F,null);
				instance = PoolManager.Pools["Prefabs"].Spawn("LevelCompletedStar");
				instance.parent = LevelCompletedContent;
				instance.localPosition = new Vector3(15f,10f,0f);
				instance.localEulerAngles = new Vector3(0f,0f,0f);
				endingLevelTime = 0f;
				while (endingLevelTime < 1) {
					yield return new WaitForFixedUpdate();
					endingLevelTime += Time.fixedDeltaTime;
				}
				MasterAudio.PlaySoundAndForget("3STAR",1f,null,0.0F,null);
				instance = PoolManager.Pools["Prefabs"].Spawn("LevelCompletedStar");
				instance.parent = LevelCompletedContent;
				instance.localPosition = new Vector3(0f,15,-1f);
				instance.localEulerAngles = new Vector3(0f,0f,0f);
			}
			else if (stars == 2) {
				MasterAudio.PlaySoundAndForget("1STAR",1f,null,0.0F,null);
				Transform instance = PoolManager.Pools["Prefabs"].Spawn("LevelCompletedStar");
				instance.parent = LevelCompletedContent;
				instance.localPosition = new Vector3(-15f,10f,0f);
				instance.localEulerAngles = new Vector3(0f,0f,0f);
				endingLevelTime = 0f;
				while (endingLevelTime < 1) {
					yield return new WaitForFixedUpdate();
					endingLevelTime += Time.fixedDeltaTime;
				}
				MasterAudio.PlaySoundAndForget("3STAR",1f,null,0.0F,null);
				instance = PoolManager.Pools["Prefabs"].Spawn("LevelCompletedStar");
				instance.parent = LevelCompletedContent;
				instance.localPosition = new Vector3(15f,10f,0f);
				instance.localEulerAngles = new Vector3(0f,0f,0f);
			}
			else if (stars == 1) {
				MasterAudio.PlaySoundAndForget("3STAR",1f,null,0.0F,null);
				Transform instance = PoolManager.Pools["Prefabs"].Spawn("LevelCompletedStar");
				instance.parent = LevelCompletedContent;
				instance.localPosition = new Vector3(0f,10f,0f);
				instance.localEulerAngles = new Vector3(0f,0f,0f);
			}
			num = 0f;
			// Alpha steps by 0.1 each fixed update, so the two texts appear over about ten steps.
			while (num < 1) {
				num += 0.1f;
				levelMovementsTXT.color = new Color(1f, 1f, 1f, num);
				levelTargetMovsTXT.color = new Color(1f, 1f, 1f, num);
				yield return new WaitForFixedUpdate();
			}
			endingLevel = false;
		}

		/// <summary>
		/// The win sound is chosen from the playlist clip playing now: WIN_2 over Title_2_LOOP,
		/// otherwise WIN_1.
		/// </summary>
		private string endingLevelSound() {
			string clipname = PlaylistController.Instances[0].CurrentPlaylistClip.name;
			if (clipname == "Title_2_LOOP") {
				return "WIN_2";
			} else {
				return "WIN_1";
			}
		}

		/// <summary>
		/// Entry point for MapController; the work runs as a coroutine so it can wait for an open
		/// pause screen to close.
		/// </summary>
		public void levelIsCompleted(uint pushes, uint minpushes) {
			StartCoroutine(levelCompleted(pushes,minpushes));
		}

		/// <summary>
		/// Scores a solved level, saves progress and opens the completed screen. Level values use 0
		/// for locked, 1 for open but not scored and stars + 1 for a scored level, in both the
		/// device pack and the account pack.
		/// </summary>
		private IEnumerator levelCompleted(uint pushes, uint minpushes) {
			while (gamepaused) {
				yield return new WaitForFixedUpdate();
			}
			// If play was left while waiting, the level no longer counts.
			if (paused)
				yield break;
			gamepaused = true;
			// Screen 7 is the completed screen; ResumeGame and RestartLevel only act on screen 1,
			// so they do nothing here.
			gamepausescreen = 7;
			controladorMapa.removeSavedLevel(levelNumber,worldNumber);
			
			bool updateLevels = false;
			bool updateScore = false;
			bool unlocknewlevel = false;
			int stars;
			// The star limit is rounded up: with minpushes 12, 12 * 1.2 = 14.4 becomes 15, so 12
			// or fewer pushes give 3 stars, 13 to 15 give 2 and 16 or more give 1.
			if (pushes <= minpushes) {
				stars = 3;
			}
			else if (pushes <= Mathf.CeilToInt(minpushes * 1.2f)) {
				stars = 2;
			}
			else {
				stars = 1;
			}
			LevelPack levelP = levelPack[worldNumber-1];
			byte[] toUpdateLevels = ObscuredPrefs.GetByteArray("ToUpdateLevelPackLevels_"+levelP.number.ToString(),0,100);
			// The level count before this one across all worlds: world 2, level 5 gives 100 + 5 -
			// 1 = 104.
			int auxbestlevelcompleted = (worldNumber-1)*100 + levelNumber - 1;
			if (auxbestlevelcompleted > bestAccountLevel) {
				bestAccountLevel = auxbestlevelcompleted;
				ObscuredPrefs.SetInt("bestRecordLevelNotSent", auxbestlevelcompleted);
				updateScore = true;
				prefssave = true;
			}
			// A new level opens only the first time this level is completed on both device and
			// account.
			if (levelP.levels[levelNumber-1] <= 1 && accountLevelPack[worldNumber-1].levels[levelNumber-1] <= 1) {
				unlocknewlevel = true;
			}
			// Account progress is queued whenever this result is at least as good as the
			// account's: an account value of 3 (2 stars) with 3 stars now queues 4.
			if (accountLevelPack[worldNumber-1].levels[levelNumber-1] <= stars) {
				toUpdateLevels[levelNumber-1] = (byte)(stars + 1);
				updateLevels = true;
			}
			if (levelP.levels[levelNumber-1] <= 1) {
				updateScore = true;
				// A first completion adds all stars to the world and the total.
				levelP.starsnumber += stars;
				totalStars += stars;
				levelP.levels[levelNumber-1] = (byte)(stars + 1);
				updateLevels = true;
				UnlockWithStars();
				prefssave = true;
			}
			else if ((levelP.levels[levelNumber-1] - 1) < stars) {
				updateScore = true;
				// A better result adds only the difference: from a stored 3 (2 stars) to 3 stars
				// adds 3 - 3 + 1 = 1.
				levelP.starsnumber += (stars - levelP.levels[levelNumber-1] + 1);
				totalStars += (stars - levelP.levels[levelNumber-1] + 1);
				levelP.levels[levelNumber-1] = (byte)(stars + 1);
				UnlockWithStars();
				prefssave = true;
			}

			if (unlocknewlevel) {
				int i = 0;
				bool found = false;
				LevelPack accountLP = accountLevelPack[worldNumber-1];
				// The first level of this world that is locked on both device and account is
				// opened; if none is, nothing changes.
				while (!found && i < 100) {
					if (levelP.levels[i] == 0 && accountLP.levels[i] == 0)
					{
						found = true;
						levelP.levels[i] = 1;
						toUpdateLevels[i] = 1;
					}
					i++;
				}
			}
			// The pack's levels are written whenever a level's stars rose, not only when a level
			// was opened, so that a better score is kept.
			if (unlocknewlevel || updateScore) {
				// A copy of all 100 values is written so the stored array always has the full
				// length.
				byte[] auxLevels = new byte[100];
				int i = 0;
				while ( i < 100) {
					auxLevels[i] = levelP.levels[i];
					i++;
				}
				ObscuredPrefs.SetByteArray("LevelPackLevels_" + levelP.number.ToString(),auxLevels);
			}
			
			if (updateLevels) {
				ObscuredPrefs.SetByteArray("ToUpdateLevelPackLevels_"+levelP.number.ToString(),toUpdateLevels);
				prefssave = true;
				mergeDeviceAndAccount();
			}
			
			if (updateScore) {
				ObscuredPrefs.SetInt("bestRecordNotSent", totalStars);
				prefssave = true;
				SendNewRecord();
			}
			
			if (prefssave) {
				ObscuredPrefs.Save();
				prefssave = false;
			}
			
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
			
			SetActiveMenu(LevelCompletedContent);
			
			LevelCompletedScreen.localPosition = new Vector3(0f,LevelCompletedScreen.localPosition.y,LevelCompletedScreen.localPosition.z);
			LevelCompletedContent.localScale = new Vector3(0f,0f,0f);
			LevelCompletedBackground.SetActive(true);
			
			LevelCompletedBackSprite.color = new Color(1f,1f,1f,0f);
			
			endingLevel = true;
			
			levelMovementsTXT.color = new Color(1f,1f,1f,0f);
			levelMovementsTXT.text = Language.Get("TXTMOVEMENTS") + " " + pushes;
			levelTargetMovsTXT.color = new Color(1f,1f,1f,0f);
			levelTargetMovsTXT.text = Language.Get("TXTTARGETMOVEMENTS") + " " + minpushes;
			
			// Started by name so the repeat, next and return routines can stop it with
			// StopCoroutine("EndLevel").
			StartCoroutine("EndLevel", stars);
		}

		/// <summary>
		/// Pauses play: the pause screen comes in over the board, at x 0 as the completed screen,
		/// and takes the focus. gamepausescreen 1 is the pause screen.
		/// </summary>
		public void PauseGame() {
			if (!paused && !gamepaused && !MenuTransition) {
				gamepaused = true;
				gamepausescreen = 1;
				// Pushes in progress are halted so the board does not move behind the pause
				// screen.
				controladorMapa.StopAllMovement();
				MasterAudio.PlaySoundAndForget("Click", 1f);
				Screen.sleepTimeout = SleepTimeout.SystemSetting;
				PauseScreen.localPosition = new Vector3(0f,PauseScreen.localPosition.y,PauseScreen.localPosition.z);
				SetActiveMenu(PauseScreen);
			}
		}

		public void ResumeGame() {
			// Only the pause screen (screen 1) can resume, not the completed screen.
			if (gamepaused && gamepausescreen == 1 && !paused && !MenuTransition) {
				gamepaused = false;
				gamepausescreen = 0;
				MasterAudio.PlaySoundAndForget("Click", 1f);
				Screen.sleepTimeout = SleepTimeout.NeverSleep;
				// Screens are hidden by moving them to x -300, away from the view, rather than
				// being turned off.
				PauseScreen.localPosition = new Vector3(-300f,PauseScreen.localPosition.y,PauseScreen.localPosition.z);
				SetActiveMenu(null);
			}
		}

		/// <summary>
		/// The pause screen's restart forgets the kept game first, so repeatLevel starts the level
		/// anew instead of resuming it.
		/// </summary>
		public void RestartLevel() {
			if (gamepaused && gamepausescreen == 1 && !paused && !MenuTransition) {
				PauseScreen.localPosition = new Vector3(-300f,PauseScreen.localPosition.y,PauseScreen.localPosition.z);
				controladorMapa.removeSavedLevel(levelNumber,worldNumber);
				StartCoroutine(repeatLevel());
			}
		}

		/// <summary>
		/// Reloads the current level behind a fade. It is used from the pause screen and from the
		/// completed screen, since both leave gamepaused true.
		/// </summary>
		public IEnumerator repeatLevel() {
			if (gamepaused && !paused && !MenuTransition) {
				gamepaused = false;
				// paused stays true while the screen is dark so input is ignored while the level
				// changes.
				paused = true;
				controladorMapa.StopAllMovement();
				MasterAudio.PlaySoundAndForget("Click", 1f);
				MasterAudio.FadePlaylistToVolume(1f * MusicLevel, 0.5f);
				MasterAudio.ResumePlaylist();
				StopCoroutine("FadeIn");
				StopCoroutine("EndLevel");
				SetActiveMenu(null);
				BlackScreen = true;
				BlackTex.enabled = true;
				BlackScreenAlpha = 0f;
				while (BlackScreenAlpha < 0.6f) {
					BlackScreenAlpha += Time.deltaTime * 0.8F;
					BlackTex.color = new Color(BlackTex.color.r,BlackTex.color.g,BlackTex.color.b,BlackScreenAlpha);
					yield return new WaitForFixedUpdate();
				}
				paused = false;
				LevelCompletedScreen.localPosition = new Vector3(-300f,LevelCompletedScreen.localPosition.y,LevelCompletedScreen.localPosition.z);
				LevelCompletedBackground.SetActive(false);
				gamepausescreen = 0;
				Screen.sleepTimeout = SleepTimeout.NeverSleep;
				transMouseDown = null;
				// The board is rebuilt while the screen is fully dark so the change is not seen.
				controladorMapa.InitLevel(levelNumber,worldNumber,this);
				BlackScreenAlpha = 0.6f;
				while (BlackScreenAlpha > 0f) {
					BlackScreenAlpha -= Time.deltaTime * 0.8F;
					BlackTex.color = new Color(BlackTex.color.r,BlackTex.color.g,BlackTex.color.b,BlackScreenAlpha);
					yield return new WaitForFixedUpdate();
				}
				BlackTex.enabled = false;
				BlackScreen = false;
			}
		}

		/// <summary>
		/// Leaves play for the level selection. The fade out happens here; at black the game and
		/// GUI cameras are turned off, pooled objects despawned, the main menu, title and menu
		/// characters put away, and the selector refreshed. CurrentMenu is then set so the final
		/// FadeIn opens the level screen and clears MenuTransition.
		/// </summary>
		public IEnumerator returnToLevelSelection() {
			if (gamepaused && !paused && !MenuTransition) {
				MasterAudio.PlaySoundAndForget("Click", 1f);
				MasterAudio.FadePlaylistToVolume(1f * MusicLevel, 0.5f);
				MasterAudio.ResumePlaylist();
				StopCoroutine("FadeIn");
				StopCoroutine("EndLevel");
				paused = true;
				BlackScreen = true;
				BlackTex.enabled = true;
				MenuTransition = true;
				BlackScreenAlpha = 0f;
				while (BlackScreenAlpha < 0.6f) {
					BlackScreenAlpha += Time.deltaTime * 0.8F;
					BlackTex.color = new Color(BlackTex.color.r,BlackTex.color.g,BlackTex.color.b,BlackScreenAlpha);
					yield return new WaitForFixedUpdate();
				}
				// Pending saves are written while the screen is dark.
				if (prefssave) {
					ObscuredPrefs.Save();
					prefssave = false;
				}
				PoolManager.Pools["Prefabs"].DespawnAll();
				pauseButterfly.SetActive(true);
				gamepaused = false;
				GUICamera.SetActive(false);
				GameCamera.SetActive(false);
				MenuCamera.SetActive(true);
				PauseScreen.localPosition = new Vector3(-300f,PauseScreen.localPosition.y,PauseScreen.localPosition.z);
				PauseExitScreen.localPosition = new Vector3(-300f,PauseExitScreen.localPosition.y,PauseExitScreen.localPosition.z);
				LevelCompletedScreen.localPosition = new Vector3(-300f,LevelCompletedScreen.localPosition.y,LevelCompletedScreen.localPosition.z);
				LevelCompletedBackground.SetActive(false);
				MainMenuScreen.localPosition = new Vector3(-5.74F,MainMenuScreen.localPosition.y,MainMenuScreen.localPosition.z);
				MainMenuScreen.gameObject.SetActive(false);
				GameTitle.localPosition = new Vector3(-3.15F,GameTitle.localPosition.y,GameTitle.localPosition.z);
				GameTitle.gameObject.SetActive(false);
				MenuChars.localPosition = new Vector3(5,0,0);
				MenuChars.gameObject.SetActive(false);
				// A negative time keeps the menu character animation from starting while the level
				// screen is shown.
				menuCharAnimTime = -1F;
				ChooseLevelScreen.localPosition = new Vector3(-1.74F,ChooseLevelScreen.localPosition.y,ChooseLevelScreen.localPosition.z);
				ChooseLevelScreen.gameObject.SetActive(true);
				updateLevelSelector();
				CurrentMenu = CurrentMenus.CHOOSE_LEVEL_SCREEN;
				gamepausescreen = 0;
				StartCoroutine("FadeIn");
			}
		}
		/// <summary>
		/// Moves on to the next level not yet completed. After level 100 it tries the next world's
		/// first unscored level; past world 10, a locked world, a world where every level is scored
		/// or a next level still locked sends the player to the main menu or the level selection.
		/// Example: leaving level 5 checks index 5 (level 6); if that is 3 (scored) and index 6 is
		/// 1, level 7 is played.
		/// </summary>
		public IEnumerator nextLevel() {
			if (gamepaused && !paused && !MenuTransition) {
				if (levelNumber >= 100) {
					if (worldNumber >= 10) {
						StartCoroutine(ReturnToMainMenu());
						yield break;
					}
					worldNumber++;
					if (levelPack[worldNumber-1].unlocked == 0) {
						StartCoroutine(returnToLevelSelection());
						yield break;
					}
					int i = 0;
					// The scan stops at the first value below 2, so a locked level (0) is caught
					// by the check below.
					while (i < 100 && levelPack[worldNumber-1].levels[i] >= 2)
						i++;
					if (i >= 100) {
						StartCoroutine(returnToLevelSelection());
						yield break;
					}
					levelNumber = i+1;
					if (levelPack[worldNumber-1].levels[levelNumber-1] == 0){
						StartCoroutine(returnToLevelSelection());
						yield break;
					}				
				} else {
					// levelNumber is 1-based, so it is already the index of the following level.
					int i = levelNumber;
					while (i < 100 && levelPack[worldNumber-1].levels[i] >= 2)
						i++;
					if (i >= 100) {
						StartCoroutine(returnToLevelSelection());
						yield break;
					}
					levelNumber = i+1;
					if (levelPack[worldNumber-1].levels[levelNumber-1] == 0){
						StartCoroutine(returnToLevelSelection());
						yield break;
					}				
				}

				MasterAudio.PlaySoundAndForget("Click", 1f);
				MasterAudio.FadePlaylistToVolume(1f * MusicLevel, 0.5f);
				MasterAudio.ResumePlaylist();
				StopCoroutine("FadeIn");
				StopCoroutine("EndLevel");
				gamepaused = false;
				paused = true;
				controladorMapa.StopAllMovement();
				SetActiveMenu(null);
				BlackScreen = true;
				BlackTex.enabled = true;
				BlackScreenAlpha = 0f;
				while (BlackScreenAlpha < 0.6f) {
					BlackScreenAlpha += Time.deltaTime * 0.8F;
					BlackTex.color = new Color(BlackTex.color.r,BlackTex.color.g,BlackTex.color.b,BlackScreenAlpha);
					yield return new WaitForFixedUpdate();
				}
				if (prefssave) {
					ObscuredPrefs.Save();
					prefssave = false;
				}
				paused = false;
				LevelCompletedScreen.localPosition = new Vector3(-300f,LevelCompletedScreen.localPosition.y,LevelCompletedScreen.localPosition.z);
				LevelCompletedBackground.SetActive(false);
				gamepausescreen = 0;
				Screen.sleepTimeout = SleepTimeout.NeverSleep;
				// The HUD labels are updated because the level or world may have changed above.
				txtLevel.text = levelNumber.ToString();
				txtWorld.text = Language.Get("TXTLEVEL_"+worldNumber);
				transMouseDown = null;
				controladorMapa.InitLevel(levelNumber,worldNumber,this);
				BlackScreenAlpha = 0.6f;
				while (BlackScreenAlpha > 0f) {
					BlackScreenAlpha -= Time.deltaTime * 0.8F;
					BlackTex.color = new Color(BlackTex.color.r,BlackTex.color.g,BlackTex.color.b,BlackScreenAlpha);
					yield return new WaitForFixedUpdate();
				}
				BlackTex.enabled = false;
				BlackScreen = false;
			}
		}

		/// <summary>
		/// Starts the level chosen on the level screen: fades to black, swaps the menu camera for the
		/// game and GUI cameras, puts the level screen and the butterfly away, builds the board and
		/// fades back in on play.
		/// </summary>
		private IEnumerator startNewGame() {
			MasterAudio.PlaySoundAndForget("Click", 1f);
			MenuTransition = true;
			SetActiveMenu(null);
			BlackScreen = true;
			BlackTex.enabled = true;
			BlackScreenAlpha = 0f;
			while (BlackScreenAlpha < 0.6f) {
				BlackScreenAlpha += Time.deltaTime * 0.8F;
				BlackTex.color = new Color(BlackTex.color.r,BlackTex.color.g,BlackTex.color.b,BlackScreenAlpha);
				yield return new WaitForFixedUpdate();
			}
			// Saves left pending from the menus are written before play starts.
			if (prefssave) {
				ObscuredPrefs.Save();
				prefssave = false;
			}
			MenuCamera.SetActive(false);
			GameCamera.SetActive(true);
			GUICamera.SetActive(true);
			ChooseLevelScreen.localPosition = new Vector3(-5.74F,ChooseLevelScreen.localPosition.y,ChooseLevelScreen.localPosition.z);
			ChooseLevelScreen.gameObject.SetActive(false);
			pauseButterfly.SetActive(false);
			txtLevel.text = levelNumber.ToString();
			txtWorld.text = Language.Get("TXTLEVEL_"+worldNumber);
			transMouseDown = null;
			controladorMapa.InitLevel(levelNumber,worldNumber,this);
			paused = false;
			gamepaused = false;
			gamepausescreen = 0;
			MenuTransition = false;
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
			BlackScreenAlpha = 0.6f;
			while (BlackScreenAlpha > 0f) {
				BlackScreenAlpha -= Time.deltaTime * 0.8F;
				BlackTex.color = new Color(BlackTex.color.r,BlackTex.color.g,BlackTex.color.b,BlackScreenAlpha);
				yield return new WaitForFixedUpdate();
			}
			BlackTex.enabled = false;
			BlackScreen = false;
		}
}
