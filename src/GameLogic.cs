/*
 * Loads saved level progress at startup, derives the star total from it, and uses that total to
 * open worlds and unlock cosmetic skins before restoring the chosen cat, necklace and ball skins
 * onto their materials. Start reads one byte array per pack from ObscuredPrefs, fills levelPack,
 * opens the first world with UnlockLevelPack, then calls ReloadSkins, which runs UnlockWithStars
 * before checking the saved skin choices against the result. In-app purchases run as chained
 * coroutines that poll a PSM purchase dialog once per frame: product info, then ticket restore,
 * and for a purchase a buy step that may hand over to a consume step. Pref writes from unlocks are
 * batched through the prefssave flag and saved once by the ticket or buy step.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.PSM;
using UnityEngine.PSM.Services;

public partial class GameLogic : MonoBehaviour{
	const string APPLICATIONHOMEURL = "https://games.example/sokoban/";

	/// <summary>
	/// Read by ShouldUniRatePromptForRating together with MenuTransition.
	/// </summary>
	private bool paused=false;
	private bool gamepaused=false;

	/// <summary>
	/// Set by UnlockLevelPack when it writes prefs; the IAP coroutines call ObscuredPrefs.Save once
	/// and clear it, so several unlocks in one pass cost a single save.
	/// </summary>
	private bool prefssave=false;
	private bool loadinginventory=false;

	
	[HideInInspector]
	public int charAnimState=1;
	[HideInInspector]
	public float charAnimTime=20.0f;
	private int trackingTouchId=-1;
	
	private int menuCharAnimState=1;
	
	/// <summary>
	/// Raised by UnlockLevelPack and the skin unlock methods when something not yet recorded in
	/// prefs is unlocked; ReloadSkins clears it right after UnlockWithStars, so unlocks made at
	/// startup do not count as new.
	/// </summary>
	private bool newcontentunlocked=false;
	public float padX;
	public float padY;
	private float prevPadSign=0f;
	private bool prevPadX=false;
	private float padRepeat=0f;
	private int gamepausescreen=0;
	
	
	UnityEngine.PSM.Services.InAppPurchaseDialog IAPDialog;
	/// <summary>
	/// True while PSVitaBuyProduct polls the dialog; that coroutine clears it as soon as the dialog
	/// reports Finished, which ends its loop.
	/// </summary>
	private bool WaitingForPurchase=false;
	/// <summary>
	/// While true, PSVitaBuyProduct leaves MenuTransition set and PSVitaConsumeProduct keeps
	/// polling.
	/// </summary>
	private bool WaitingForConsume=false;
	private ObscuredInt quantityPurchased;
	/// <summary>
	/// Maps product label to price text, filled by PSVitaWaitForProducts; a product with a null
	/// price maps to an empty string.
	/// </summary>
	private Dictionary<string,string> PSMPrices = new Dictionary<string, string>();
	/// <summary>
	/// Label of the product being bought; PSVitaBuyProduct handles only the dialog product whose
	/// label matches it.
	/// </summary>
	private string PSMBuyingITem=string.Empty;
	public GameObject btnRestorePurchases;
	
	private GUITexture BlackTex;
	private bool BlackScreen=false;
	private float BlackScreenAlpha=0;
	private ObscuredInt worldNumber;
	private ObscuredInt levelNumber;
	
	
	/// <summary>
	/// Sum over all packs of each completed level's stars (stored byte minus one); every threshold
	/// in UnlockWithStars is compared against it.
	/// </summary>
	private ObscuredInt totalStars;
	private ObscuredInt accountRecord;
	/// <summary>
	/// Flat index pack*100+level of the last completed level found by Start.
	/// </summary>
	private ObscuredInt bestAccountLevel;
	
	
	/// <summary>
	/// Star-earned unlocks for the current session only; ReloadSkins rebuilds them empty, while
	/// earlier or bought unlocks are read from the catSkin_N, necklaceSkin_N and ballsSkin_N pref
	/// keys.
	/// </summary>
	private ObscuredBool[] catSkinUnlocked;
	private ObscuredBool[] necklaceSkinUnlocked;
	private ObscuredBool[] ballSkinUnlocked;
	
	
	/// <summary>
	/// One entry per world, packs numbered 1 to 10 at indices 0 to 9; unlocked is 0 or 1 as loaded
	/// and becomes 2 once UnlockLevelPack has processed the pack.
	/// </summary>
	private LevelPack[] levelPack=new LevelPack[10];
	private LevelPack[] accountLevelPack=new LevelPack[10];
	
	private bool endingLevel=false;
	private float endingLevelTime=0;
	
	private float MusicLevel;
	private float SFXLevel;
	
	/// <summary>
	/// IAPactive is set only when the ticket query returned OK; IAPinitialised ends both setup
	/// coroutines' loops.
	/// </summary>
	private bool IAPactive=false;
	private bool IAPinitialised=false;
	
	private CBLeaderboard Rankings;

	
	string loginUsername=string.Empty;
	string loginPassword=string.Empty;
	
	GameObject GameCamera;
	GameObject GUICamera;
	GameObject MenuCamera;
	
	Animation charAnim;
	bool menuCharTouched;
	Transform transMouseDown;
	
	public Transform menuCharFinger;
	private Transform menuButterfly;
	
	private Animation menuCharAnim;
	private float menuCharAnimTime;
	
	
	//Game 2D
	private bool LoadingMenu=false;
	
	public GameObject pauseButterfly;
	
	public Transform GameSkinTrans;
	public Transform Undo10BtnTrans;
	public Transform UndoBtnTrans;
	public Transform PauseBtnTrans;
	public Transform PauseScreen;
	public Transform RestartScreen;
	public Transform PauseExitScreen;
	public Transform LevelCompletedScreen;
	public GameObject LevelCompletedBackground;
	public tk2dSprite LevelCompletedBackSprite;
	public Transform LevelCompletedContent;
	public tk2dTextMesh levelMovementsTXT;
	public tk2dTextMesh levelTargetMovsTXT;
	public tk2dTextMesh starCountWorldSelector;
	public tk2dTextMesh starCountLevelSelector;
	
	//Menu 2D
	public Transform MainMenuScreen;
	public Transform ChooseWorldScreen;
	public Transform ChooseLevelScreen;
	public Transform ChooseWorldScreenContent;
	public Transform ChooseLevelScreenContent;
	private ObscuredInt catSkin;
	private ObscuredInt necklaceSkin;
	
	private ObscuredInt ballsSkin;
	
	private int catStoreSkin;
	private int necklaceStoreSkin;
	private int ballsStoreSkin;
	
	private bool catStoreEmpty;
	private bool necklaceStoreEmpty;
	private bool ballsStoreEmpty;
	
	public Color[] LevelScreensColors;
	public Transform OptionsScreen;
	public Transform LanguagesScreen;
	public Transform UnlockLevelScreen;
	public tk2dTextMesh unlockLevelPrice;
	public Transform UnlockWorldScreen;
	public tk2dTextMesh unlockWorldStarCost;
	public tk2dTextMesh unlockWorldPrice;
	public tk2dTextMesh unlockWorlds210Price;
	public Transform CustomizeScreen;
	public Transform CustomizeBall;
	public Transform StoreBall;
	public Transform CustomizeStore;
	public Transform CatSkinsStore;
	public GameObject CatSkinsStoreAllUnlocked;
	public GameObject CatSkinsStoreNotAllUnlocked;
	public tk2dTextMesh CatSkinsStorePriceBuyAll;
	public tk2dTextMesh CatSkinsStoreUnlockMoney;
	public tk2dTextMesh CatSkinsStoreUnlockStars;
	public Transform NecklaceSkinsStore;
	public GameObject NecklaceSkinsStoreAllUnlocked;
	public GameObject NecklaceSkinsStoreNotAllUnlocked;
	public tk2dTextMesh NecklaceSkinsStorePriceBuyAll;
	public tk2dTextMesh NecklaceSkinsStoreUnlockMoney;
	public tk2dTextMesh NecklaceSkinsStoreUnlockStars;
	public Transform BallsSkinsStore;
	public GameObject BallsSkinsStoreAllUnlocked;
	public GameObject BallsSkinsStoreNotAllUnlocked;
	public tk2dTextMesh BallsSkinsStorePriceBuyAll;
	public tk2dTextMesh BallsSkinsStoreUnlockMoney;
	public tk2dTextMesh BallsSkinsStoreUnlockStars;
	public Transform SocialScreen;
	public Transform GlobalRankingsScreen;
	public Transform FriendsRankingsScreen;
	public Transform ChooseRankingsScreen;
	public Transform AddFriendsScreen;
	public Transform CheckNewFriendsScreen;
	public Transform FriendsListScreen;
	public Transform ExitScreen;
	public Transform GameTitle;
	public Transform SolbeLixAccountTrans;
	public Transform SolbeLixLoginTrans;
	public Transform SolbeLixNewAccountTrans;
	public Transform MenuChars;
	public Transform MenuError;
	public Transform RateScreen;
	public Transform MenuSuccess;
	
	public Transform UsageInfoScreen;
	
	private tk2dTextMesh EPGUsername;
	private bool showingError=false;
	private int rankingsPage;
	private CBUser[] friendsList;
	private int friendsListPage;
	private int removingFriend;
	private CBUser[] friendshipRequestList;
	private int checkFriendsPage;
	private tk2dLocalizeM2H txtSolbeLixLoginReturn;
	private tk2dTextMesh MenuErrorTXT;
	private tk2dTextMesh MenuSuccessTXT;
	private int CurrentMenu;
	private Transform ActiveMenu;
	private tk2dUIItem ActiveUIITem;
	private bool MenuTransition;
	
	public Material matMenu;
	public Material matMenuOutline;
	public Material matMenuOutlineBotones;
	public Material matMenuOutlineLevels;
	public Material matMenuWorlds;
	public Material matMenuOutlineWorlds;
	public Texture[] catTextures;
	public Material catMaterial;
	public Material matNecklace;
	public Texture[] necklaceTextures;
	public MeshRenderer catNecklace;
	public MeshRenderer menuCatNecklace;
	public Material matBalls;
	public Material matBallTrans;
	public Texture[] ballTextures;
	
	public tk2dTextMesh txtLevel;
	public tk2dTextMesh txtWorld;
	
	GameObject MapGO;
	MapController controladorMapa;

	// Use this for initialization
	void Start(){
			
		
		menuButterfly=(GameObject.FindWithTag("MenuButterfly")).transform;
		
		MasterAudio.PlaylistMasterVolume=MusicLevel;
		MasterAudio.MasterVolumeLevel=SFXLevel;
		
		// Auto-login runs only when both stored credentials exist; OnAutoLogin receives the result
		// through the OnLogin event.
		if (ObscuredPrefs.HasKey("EPUsername") && ObscuredPrefs.HasKey("EPPass")){
			CBManager.instance.OnLogin += OnAutoLogin;
			CBManager.instance.Login(ObscuredPrefs.GetString("EPUsername"),ObscuredPrefs.GetString("EPPass"));
		}
		

		// The on-screen undo and pause buttons stay visible only when the device model string is
		// exactly PS Vita.
		if(SystemInfo.deviceModel!="PS Vita")
			DisableTouch();
		
		
		CBManager.instance.OnInventoryUpdated+=OnInventoryUpdated;
		
		totalStars=0;
		byte packNumber;
		byte[] savedLevels;
		byte i;
		int j,packStars;
		byte levelValue;
		int posUserLevel=0;
		bestAccountLevel=0;
		// Ten packs of 100 levels each; a stored byte of 0 is locked, 1 is open, and 2 or more is
		// completed with the value minus one in stars, e.g. 4 gives 3 stars.
		for(i=0;i<10;i++){
			packNumber=(byte)(i+1);
			int LevelPackSubSum=i*100;
			accountLevelPack[i]=new LevelPack(packNumber);
			levelPack[i]=new LevelPack(packNumber);
			levelPack[i].unlocked=ObscuredPrefs.GetInt("LevelPack_"+packNumber.ToString());
			
			// Any stored pack state other than 0 or 1 is treated as locked.
			if(levelPack[i].unlocked!=0 && levelPack[i].unlocked!=1)
				levelPack[i].unlocked=0;
				
			// Read with a default byte of 0 and a length of 100, matching the 100 levels the inner
			// loop reads.
			savedLevels=ObscuredPrefs.GetByteArray("LevelPackLevels_"+packNumber.ToString(),(byte)0,100);
			packStars=0;
			for(j=0;j<100;j++){
				levelValue=savedLevels[j];
				levelPack[i].levels[j]=levelValue;
				
				if(levelValue>=2){
					packStars+=(levelValue-1);
					// Packs and levels are scanned in order, so this keeps the last completed
					// level: completing level 5 of pack 3 gives 2*100+4 = 204.
					posUserLevel=LevelPackSubSum+j;
				}
			}
			
			levelPack[i].starsnumber=packStars;
			totalStars+=packStars;
		}
		
			
		bestAccountLevel=posUserLevel;
		ObscuredPrefs.SetInt("bestRecordLevelNotSent",posUserLevel);
		
		
		// The first world is always opened; this runs before ReloadSkins, which then clears
		// newcontentunlocked.
		UnlockLevelPack(ref levelPack[0]);
		
		ReloadSkins();	
		
		
		updateLevelSelector();
		updateWorldSelector();
		
		btnRestorePurchases.SetActive(false);
		// Product labels are queried before tickets; PSVitaWaitForProducts polls the dialog and
		// starts the ticket step. An exception here leaves IAPactive and IAPinitialised false.
		try{
			IAPDialog = new InAppPurchaseDialog();
			string[] PSMLabels = new string[]{"ALLBAL","ALLCAT","ALLNEC","LEVP02","LEVP03","LEVP04","LEVP05","LEVP06","LEVP07","LEVP08","LEVP09","LEVP10","LP2T10","ULOCK1"};
			IAPDialog.GetProductInfo(PSMLabels);
			StartCoroutine(PSVitaWaitForProducts());
		}catch (Exception){
			
		}
	}
	
	private void DisableTouch(){
		
		UndoBtnTrans.gameObject.SetActive(false);
		Undo10BtnTrans.gameObject.SetActive(false);
		PauseBtnTrans.gameObject.SetActive(false);
	}
	
	private void ReloadSkins(){
		
		catSkinUnlocked=new ObscuredBool[catTextures.Length];
		// Necklace 0 means no necklace, so this array has one more slot than necklaceTextures and
		// necklace N uses texture N-1.
		necklaceSkinUnlocked=new ObscuredBool[necklaceTextures.Length+1];
		ballSkinUnlocked=new ObscuredBool[ballTextures.Length];
				
		// Fills the fresh arrays from totalStars before the saved choices are checked against
		// them.
		UnlockWithStars();
		
		newcontentunlocked=false;
		
		// Skin 0 of each kind is always marked owned, so the fallback to 0 below is always valid.
		ObscuredPrefs.SetBool("catSkin_0",true);
		ObscuredPrefs.SetBool("necklaceSkin_0",true);
		ObscuredPrefs.SetBool("ballsSkin_0",true);
		
		catSkin=ObscuredPrefs.GetInt("catSkin",0);
		necklaceSkin=ObscuredPrefs.GetInt("necklaceSkin",0);
		ballsSkin=ObscuredPrefs.GetInt("ballsSkin",0);
		
		// A saved choice that is out of range, or unlocked neither by stars nor in prefs, falls
		// back to 0.
		if(!CatUnlocked(catSkin))
			catSkin=0;
		if(!NecklaceUnlocked(necklaceSkin))
			necklaceSkin=0;
		if(!BallUnlocked(ballsSkin))
			ballsSkin=0;

		catMaterial.mainTexture=catTextures[catSkin];
		
		// Necklace 0 hides both necklace renderers; necklaceSkin 3, for example, enables them with
		// necklaceTextures[2].
		if(necklaceSkin==0){
			catNecklace.enabled=false;
			menuCatNecklace.enabled=false;
		}else{
			matNecklace.mainTexture=necklaceTextures[necklaceSkin-1];
			catNecklace.enabled=true;
			menuCatNecklace.enabled=true;
		}
		
		matBalls.mainTexture=ballTextures[ballsSkin];
		matBallTrans.mainTexture=ballTextures[ballsSkin];
		
		ObscuredPrefs.Save();
	}
	
	private void UnlockWithStars(){
		
		// Worlds 2 to 10 open at rising star totals; e.g. 450 stars open levelPack[1] and
		// levelPack[2] only.
		if(totalStars>=180)		UnlockLevelPack(ref levelPack[1]);
		if(totalStars>=390)		UnlockLevelPack(ref levelPack[2]);
		if(totalStars>=630)		UnlockLevelPack(ref levelPack[3]);
		if(totalStars>=870)		UnlockLevelPack(ref levelPack[4]);
		if(totalStars>=1150)	UnlockLevelPack(ref levelPack[5]);
		if(totalStars>=1450)	UnlockLevelPack(ref levelPack[6]);
		if(totalStars>=1750)	UnlockLevelPack(ref levelPack[7]);
		if(totalStars>=2100)	UnlockLevelPack(ref levelPack[8]);
		if(totalStars>=2500)	UnlockLevelPack(ref levelPack[9]);
			
			
		// Skin tiers are nested, so each is checked only after the lower one passed; with
		// ascending thresholds this matches flat checks. At 450 stars it unlocks balls 1 to 6, cat
		// 1 and necklaces 1 and 2.
		if(totalStars>=100){//total 4 balls
						
			UnlockBall(1);
			UnlockBall(2);
			UnlockBall(3);
			UnlockBall(4);
			
			if(totalStars>=200){//total 5 balls, 1 necklace, 1 cat
				
				UnlockCat(1);
				UnlockNecklace(1);
				UnlockBall(5);
				
				if(totalStars>=400){//total 6 balls,1 necklace
					UnlockNecklace(2);
					UnlockBall(6);
						
					if(totalStars>=600){//total 7 balls, 1 cat
						UnlockCat(2);
						UnlockBall(7);
									
						if(totalStars>=800){//total 8 balls,1 necklace
							UnlockNecklace(3);
							UnlockBall(8);
								
							if(totalStars>=1000){//total 9 balls,1 cat
								UnlockCat(3);
								UnlockBall(9);
									
								if(totalStars>=1200){//total 10 balls,1 necklace
									UnlockNecklace(4);
									UnlockBall(10);
										
									if(totalStars>=1400){//total 11 balls
										UnlockBall(11);
										
										if(totalStars>=1600){//total 12 balls,,1 cat,1 necklace
											UnlockCat(4);
											UnlockNecklace(5);
											UnlockBall(12);
												
											if(totalStars>=1800){//total 13 balls
												UnlockBall(13);
													
												if(totalStars>=2000){//total 14 balls,1 cat,1 necklace
													UnlockCat(5);
													UnlockNecklace(6);
													UnlockBall(14);
													
													if(totalStars>=2200){//total 15 balls
														UnlockBall(15);
														
														if(totalStars>=2300){//1 cat
															UnlockCat(6);
														
															if(totalStars>=2400){//total 16 balls
																UnlockBall(16);
														
																if(totalStars>=2600){//total 17 balls,1 cat
																	UnlockCat(7);
																	UnlockBall(17);
																		
																	if(totalStars>=2800){//total 18 balls
																		UnlockBall(18);
																		if(totalStars>=2850){//total cat 8
																			UnlockCat(8);
																			if(totalStars>=2980){//total cat 9
																				UnlockCat(9);
																				if(totalStars>=3000){//total 22
																					UnlockBall(19);
																					UnlockBall(20);
																					UnlockBall(21);
																					UnlockBall(22);	
																				}
																			}	
																		}
																	}
																}
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}
		
			
		// Runs after every tier so these checks see the final unlock arrays.
		CheckIfAllCatsUnlocked();
		CheckIfAllNecklacesUnlocked();
		CheckIfAllBallsUnlocked();
	}
	
	/// <summary>
	/// Opens a pack once: only a pack still at 0 or 1 in memory is processed, and it is set to 2 so
	/// later calls skip it. It seeds the first three levels as playable, records them in the
	/// ToUpdate keys as well as the main level array, and sets prefssave without saving.
	/// </summary>
	private void UnlockLevelPack(ref LevelPack levelP){
		
		string LevelNum=levelP.number.ToString();
		// Read before the check so the seeded entries are merged into whatever ToUpdate data is
		// already stored.
		byte[] toUpdateLevels=ObscuredPrefs.GetByteArray("ToUpdateLevelPackLevels_"+LevelNum,(byte)0,100);
		if(levelP.unlocked<=1){
			
			levelP.unlocked=2;
			
			newcontentunlocked=true;
			
			ObscuredPrefs.SetInt("LevelPack_"+LevelNum,1);
			ObscuredPrefs.SetInt("ToUpdateLevelPack_"+LevelNum,1);
			// Only levels still at 0 are raised to 1, so stars already earned on levels 1 to 3 are
			// kept.
			if(levelP.levels[0]==0){
				levelP.levels[0]=1;
				toUpdateLevels[0]=1;
			}
			if(levelP.levels[1]==0){
				levelP.levels[1]=1;
				toUpdateLevels[1]=1;
			}
			if(levelP.levels[2]==0){
				levelP.levels[2]=1;
				toUpdateLevels[2]=1;
			}
			
			ObscuredPrefs.SetByteArray("ToUpdateLevelPackLevels_"+LevelNum,toUpdateLevels);
			
			byte[] levels=new byte[100];
			for(int i=0;i<100;i++)
				levels[i]=levelP.levels[i];
			
			ObscuredPrefs.SetByteArray("LevelPackLevels_"+LevelNum,levels);
			
			prefssave=true;
		}
	}
	
	/// <summary>
	/// Marks the skin in the session array and flags new content only if prefs do not already
	/// record it as owned.
	/// </summary>
	private void UnlockCat(int number){
		
		catSkinUnlocked[number]=true;
		if(!ObscuredPrefs.GetBool("catSkin_"+number.ToString(),false))
			newcontentunlocked=true;
	}
	
	/// <summary>
	/// Owned if unlocked by stars this session or stored in prefs; numbers outside the texture
	/// range return false.
	/// </summary>
	private bool CatUnlocked(int number){
		
		if(number>=0 && number<catTextures.Length)
			if(catSkinUnlocked[number] || ObscuredPrefs.GetBool("catSkin_"+number.ToString(),false))
				return true;
		
		return false;
	}
	
	private void UnlockNecklace(int number){
		
		necklaceSkinUnlocked[number]=true;
		if(!ObscuredPrefs.GetBool("necklaceSkin_"+number.ToString(),false))
			newcontentunlocked=true;
	}
	
	/// <summary>
	/// The upper bound is inclusive because necklace numbers run from 0 (none) to
	/// necklaceTextures.Length.
	/// </summary>
	private bool NecklaceUnlocked(int number){
		
		if(number>=0 && number<=necklaceTextures.Length)
			if(necklaceSkinUnlocked[number] || ObscuredPrefs.GetBool("necklaceSkin_"+number.ToString(),false))
				return true;
		
		return false;
	}
	
	private void UnlockBall(int number){
		
		ballSkinUnlocked[number]=true;
		if(!ObscuredPrefs.GetBool("ballsSkin_"+number.ToString(),false))
			newcontentunlocked=true;
	}
	
	private bool BallUnlocked(int number){
		
		if(number>=0 && number<ballTextures.Length)
			if(ballSkinUnlocked[number] || ObscuredPrefs.GetBool("ballsSkin_"+number.ToString(),false))
				return true;
		
		return false;
	}
	
	
	/// <summary>
	/// Polls once per frame until the product-info dialog finishes. On OK it stores each label's
	/// price and starts the ticket query; on any other result it stops and IAPinitialised stays
	/// false.
	/// </summary>
	private IEnumerator PSVitaWaitForProducts(){
		
		while(!IAPinitialised){
			if(IAPDialog.State==UnityEngine.PSM.Environment.CommonDialogState.Finished){
				if(IAPDialog.Result==UnityEngine.PSM.Environment.CommonDialogResult.OK){
					
					for(int i=0;i<IAPDialog.ProductList.Count;i++){
						InAppPurchaseProduct product=IAPDialog.ProductList[i];
						string price=product.Price;
						if(price!=null){
							PSMPrices.Add(product.Label,price);
							
						}else{
							PSMPrices.Add(product.Label,string.Empty);
						}
					}
					
					IAPDialog.GetTicketInfo();
					StartCoroutine(PSVitaGetTicketInfo());
				}	
				yield break;
			}
			
			yield return null;
		}
		
	}
	
	/// <summary>
	/// Waits for the ticket query, then marks IAP initialised whatever the result. On OK it
	/// restores every valid normal ticket through EnablePurchasedItem with false as the second
	/// argument.
	/// </summary>
	private IEnumerator PSVitaGetTicketInfo(){
		
		while(!IAPinitialised){
			if(IAPDialog.State==UnityEngine.PSM.Environment.CommonDialogState.Finished){
				IAPinitialised=true;
				if(IAPDialog.Result==UnityEngine.PSM.Environment.CommonDialogResult.OK){
					IAPactive=true;
					for(int i=0;i<IAPDialog.ProductList.Count;i++){
						InAppPurchaseProduct product=IAPDialog.ProductList[i];
						
						
						
						if(product.TicketType==InAppPurchaseTicketType.Normal && product.IsTicketValid==true){
							string label=product.Label;
							int number=0;
							// Prefixed labels carry a number after four characters: LEVP03 becomes
							// 3 and maps to levelpack_3; a label whose suffix does not parse is
							// skipped.
							if(label.StartsWith("CASK")){
								if(int.TryParse(label.Remove(0,4),out number)){
									EnablePurchasedItem("catskin_"+number.ToString(),false);
								}
							}else if(label.StartsWith("NESK")){
								if(int.TryParse(label.Remove(0,4),out number)){
									EnablePurchasedItem("necklaceskin_"+number.ToString(),false);
								}
							}else if(label.StartsWith("BASK")){
								if(int.TryParse(label.Remove(0,4),out number)){
									EnablePurchasedItem("ballsskin_"+number.ToString(),false);
								}
							}else if(label.StartsWith("LEVP")){
								if(int.TryParse(label.Remove(0,4),out number)){
									EnablePurchasedItem("levelpack_"+number.ToString(),false);
								}
							}else if(label=="ALLCAT"){
								EnablePurchasedItem("allcatskins",false);
							}else if(label=="ALLNEC"){
								EnablePurchasedItem("allnecklaceskins",false);
							}else if(label=="ALLBAL"){
								EnablePurchasedItem("allballsskins",false);
							}else if(label=="LP2T10"){
								EnablePurchasedItem("levelpacks_2_10",false);
							}
							
						}
					}
					// One save covers every unlock the restored tickets caused.
					if(prefssave){
						ObscuredPrefs.Save();
						prefssave=false;
					}
				}
			}
			
			yield return null;
		}
	}
	
	/// <summary>
	/// Polls while WaitingForPurchase is true; once the dialog finishes, only the product whose
	/// label equals PSMBuyingITem is granted, using the same label mapping as the ticket restore.
	/// </summary>
	private IEnumerator PSVitaBuyProduct(){
		
		while(WaitingForPurchase){
			if(IAPDialog.State==UnityEngine.PSM.Environment.CommonDialogState.Finished){
				WaitingForPurchase=false;
				
				if(IAPDialog.Result==UnityEngine.PSM.Environment.CommonDialogResult.OK){
					
					for(int i=0;i<IAPDialog.ProductList.Count;i++){
					
						InAppPurchaseProduct product=IAPDialog.ProductList[i];
						string label=product.Label;	
						if(label==PSMBuyingITem){
							// ULOCK1 is consumed rather than kept: when it holds a ticket,
							// consumption starts and PSVitaConsumeProduct takes over.
							if(label=="ULOCK1"){
								if(product.ConsumableTicketCount>0){
									IAPDialog.Consume(label);
									WaitingForConsume=true;
									StartCoroutine(PSVitaConsumeProduct());
								}
							}else{
								if(product.IsTicketValid){
									int number=0;
									if(label.StartsWith("CASK")){
										if(int.TryParse(label.Remove(0,4),out number)){
											EnablePurchasedItem("catskin_"+number.ToString(),false);
										}
									}else if(label.StartsWith("NESK")){
										if(int.TryParse(label.Remove(0,4),out number)){
											EnablePurchasedItem("necklaceskin_"+number.ToString(),false);
										}
									}else if(label.StartsWith("BASK")){
										if(int.TryParse(label.Remove(0,4),out number)){
											EnablePurchasedItem("ballsskin_"+number.ToString(),false);
										}
									}else if(label.StartsWith("LEVP")){
										if(int.TryParse(label.Remove(0,4),out number)){
											EnablePurchasedItem("levelpack_"+number.ToString(),false);
										}
									}else if(label=="ALLCAT"){
										EnablePurchasedItem("allcatskins",false);
									}else if(label=="ALLNEC"){
										EnablePurchasedItem("allnecklaceskins",false);
									}else if(label=="ALLBAL"){
										EnablePurchasedItem("allballsskins",false);
									}else if(label=="LP2T10"){
										EnablePurchasedItem("levelpacks_2_10",false);
									}
								}
							}
						}
					}
					
					if(prefssave){
						ObscuredPrefs.Save();
						prefssave=false;
					}
					
					// With a consume pending, MenuTransition stays true and the consume step
					// reports the result; otherwise success is shown and the main menu is
					// restored.
					if(!WaitingForConsume){
						ShowSuccess("TXTPURCHASESUCCESS");
						
						MenuTransition=false;
						StartCoroutine(ReturnToMainMenu());
					}else{
						MenuTransition=true;
					}
				}else{
					// ShowError is started by name, with the text key as its argument.
					StartCoroutine("ShowError","TXTERRORINPURCHASE");
					MenuTransition=false;	
					StartCoroutine(ReturnToMainMenu());
				}	
			}
			yield return null;
		}
	}
	
	/// <summary>
	/// Polls the consume dialog; MenuTransition is released whether it succeeded or not, and only
	/// an OK result grants one level unlock through EnablePurchasedItem with true.
	/// </summary>
	private IEnumerator PSVitaConsumeProduct(){
		while(WaitingForConsume){
			if(IAPDialog.State==UnityEngine.PSM.Environment.CommonDialogState.Finished){
					WaitingForConsume=false;
					MenuTransition=false;
				
				if(IAPDialog.Result==UnityEngine.PSM.Environment.CommonDialogResult.OK){
					
					EnablePurchasedItem("unlockonelevel",true);
					ShowSuccess("TXTPURCHASESUCCESS");
					StartCoroutine(ReturnToMainMenu());
				}else{
					StartCoroutine("ShowError","TXTERRORINPURCHASE");
				}	
			}
			yield return null;
		}
	}

	/// <summary>
	/// True only when paused is set and no menu transition is running, so not while a consumable
	/// purchase is still being consumed.
	/// </summary>
	bool ShouldUniRatePromptForRating(){
		if(paused && !MenuTransition)
			return true;
		
		return false;
	}
}
