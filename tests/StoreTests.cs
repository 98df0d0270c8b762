/*
 * Walks the skin, world and level stores, first with purchases unpaid and then after
 * InAppPurchaseDialog.MarkPaid. It checks star prices, the unlocked state saved in ObscuredPrefs,
 * and the messages shown. An unpaid purchase shows "The purchase was not completed" and closes the
 * store or unlock dialog.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.PSM.Services;
using Xunit;

public class StoreTests : GameTest {
	[Fact]
	public void SkinStoresShowTheFirstLockedSkinAndSellAllOfThem() {
		Do("click RequestCustomize", "click RequestCustomizeStore", "click RequestCatSkinsStore");
		// The store previews the first locked skin, texture 1, at 200 stars; the next skin costs
		// 600.
		Assert.Same(game.catTextures[1], game.catMaterial.mainTexture);
		Assert.Equal("200", game.CatSkinsStoreUnlockStars.text);
		Do("click NextStoreCat");
		Assert.Equal("600", game.CatSkinsStoreUnlockStars.text);
		Do("click BuyAllCats");
		Assert.Equal("The purchase was not completed", Tagged("MenuErrorTXT"));
		Assert.Equal("CustomizeStore", Screens);
		// After the failed purchase, the cat's own texture 0 is put back.
		Assert.Same(game.catTextures[0], game.catMaterial.mainTexture);
		InAppPurchaseDialog.MarkPaid("ALLCAT");
		Do("click RequestCatSkinsStore", "click BuyAllCats");
		Assert.Equal("Thank you for your purchase", Tagged("MenuSuccessTXT"));
		// Buying all skins marks them as owned, up to catSkin_9.
		Assert.True(ObscuredPrefs.GetBool("catSkin_9", false));
		Assert.True(game.CatSkinsStoreAllUnlocked.activeSelf);
		Do("click RequestBallsSkinsStore");
		Assert.Equal("100", game.BallsSkinsStoreUnlockStars.text);
		Do("click ReturnToMainMenu", "click RequestNecklaceSkinsStore");
		Assert.Equal("200", game.NecklaceSkinsStoreUnlockStars.text);
		Assert.True(game.catNecklace.enabled);
	}

	[Fact]
	public void ALockedWorldOffersItsStarsAndPacks() {
		Do("click RequestPlay", "click ChooseWorld 3");
		Assert.Equal("ChooseWorldScreen, UnlockWorldScreen", Screens);
		// World 3 needs 390 stars, which an empty save does not have.
		Assert.Equal("Get 390 stars to unlock this world", game.unlockWorldStarCost.text);
		Do("click BuyThisWorld");
		Assert.Equal("The purchase was not completed", Tagged("MenuErrorTXT"));
		Assert.Equal("ChooseWorldScreen", Screens);
		InAppPurchaseDialog.MarkPaid("LEVP03");
		Do("click ChooseWorld 3", "click BuyThisWorld");
		Assert.False(Locked(3));
		Assert.Equal("New content unlocked!", Tagged("MenuSuccessTXT"));
		Do("click ChooseWorld 3");
		Assert.Equal("ChooseLevelScreen", Screens);
		Do("b", "click ChooseWorld 2");
		InAppPurchaseDialog.MarkPaid("LP2T10");
		// A single LP2T10 purchase opens every world from 2 to 10.
		Do("click BuyAllWorlds");
		for (int world = 2; world <= 10; world++)
			Assert.False(Locked(world));
	}

	[Fact]
	public void ALockedLevelIsSoldAlone() {
		Do("click RequestPlay", "click ChooseWorld 1", "click ChooseLevel 4");
		Assert.Equal("ChooseLevelScreen, UnlockLevelScreen", Screens);
		Assert.Equal("Unlock it now for ", game.unlockLevelPrice.text);
		// Without payment, the dialog closes and the level stays locked.
		Do("click BuyThisLevel");
		Assert.Equal("ChooseLevelScreen", Screens);
		InAppPurchaseDialog.MarkPaid("ULOCK1");
		Do("click ChooseLevel 4", "click BuyThisLevel");
		// The purchase sets level 4's byte (index 3) to 1, the value an opened level has, so the
		// level then starts.
		Assert.Equal(1, ObscuredPrefs.GetByteArray("LevelPackLevels_1", 0, 100)[3]);
		Do("click ChooseLevel 4");
		Assert.Equal("4", game.txtLevel.text);
	}
}
