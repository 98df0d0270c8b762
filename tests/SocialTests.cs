/*
 * Exercises the social menus against accounts made by GameTest helpers: global and friend
 * rankings, friend requests, and adding, ignoring and removing friends. List rows are child
 * objects with numeric names that hold text meshes. Row reads one cell by its path, and Rows
 * counts only the active numerically named children, so buttons such as BtnNext are left out.
 * Request stages a friend request from another account before the player logs in.
 */
using UnityEngine;
using Xunit;

public class SocialTests : GameTest {
	string Row(Transform screen, string row, string text) {
		return screen.Find(row + "/" + text).GetComponent<tk2dTextMesh>().text;
	}

	int Rows(Transform screen) {
		int rows = 0, n;
		for (int i = 0; i < screen.childCount; i++) {
			if (screen.GetChild(i).gameObject.activeSelf && int.TryParse(screen.GetChild(i).name, out n))
				rows++;
		}
		return rows;
	}

	bool Shown(Transform screen, string child) {
		return screen.Find(child).gameObject.activeSelf;
	}

	/// <summary>Before the player logs in: another account asks to be a friend.</summary>
	void Request(string from, string to) {
		// SaveContact stores the contact for the account logged in here, so the request is
		// recorded as coming from the given sender.
		CBManager.instance.Login(from, "secret");
		Wait(1.1f);
		CBManager.instance.SaveContact(to, CBManager.eContactType.Friend);
		CBManager.instance.Logout();
	}

	[Fact]
	public void RankingsArePagedByTen() {
		// Twelve accounts score 10 to 120, so p12 ranks first and p1 last.
		for (int i = 1; i <= 12; i++)
			Account("p" + i, i * 10);
		Account("ann");
		Request("p3", "ann");
		LogIn("ann");
		Do("click RequestSocial", "click RequestRankings", "click RequestGlobalRankings");
		Transform screen = game.GlobalRankingsScreen;
		Assert.Equal("#1", Row(screen, "0", "1Number"));
		Assert.Equal("p12", Row(screen, "0", "2User"));
		Assert.Equal("120", Row(screen, "0", "3Score"));
		Assert.Equal(" (1 - 6)", Row(screen, "0", "4Level"));
		Assert.False(Shown(screen, "BtnPrevious"));
		Assert.True(Shown(screen, "BtnNext"));
		// Global rankings show ten to a page and name rows per page, so page two starts again at
		// row 0 with #11 and holds just two rows.
		Do("click NextGlobalRankingsPage");
		Assert.Equal("p2", Row(screen, "0", "2User"));
		Assert.Equal("#11", Row(screen, "0", "1Number"));
		Assert.Equal("p1", Row(screen, "1", "2User"));
		Assert.Equal(2, Rows(screen));
		Assert.True(Shown(screen, "BtnPrevious"));
		Assert.False(Shown(screen, "BtnNext"));
		Do("click PreviousGlobalRankingsPage");
		Assert.Equal("p12", Row(screen, "0", "2User"));
		Do("b", "click RequestCheckNewFriends");
		// Accepting p3's request makes p3 the only friend, so the friend ranking has a single row
		// and shows RankingAlone.
		game.CheckNewFriendsScreen.Find("0/BtnAdd").GetComponent<tk2dUIItem>().Release();
		Program.Settle();
		Do("b", "click RequestRankings", "click RequestFriendRankings");
		screen = game.FriendsRankingsScreen;
		Assert.Equal("p3", Row(screen, "0", "2User"));
		Assert.Equal("#1", Row(screen, "0", "1Number"));
		Assert.True(Shown(screen, "RankingAlone"));
		Assert.False(Shown(screen, "BtnNext"));
	}

	[Fact]
	public void FriendsAreAddedAcceptedIgnoredAndRemoved() {
		Account("ann");
		Account("bob");
		// Each f account only asks ann, while each g account and ann ask each other. The requests
		// list ends up holding f1 to f7 only, and the g accounts appear among the friends.
		for (int i = 1; i <= 7; i++) {
			Account("f" + i);
			Request("f" + i, "ann");
			Account("g" + i);
			Request("g" + i, "ann");
			Request("ann", "g" + i);
		}
		LogIn("ann");
		Do("click RequestSocial", "click RequestAddFriends", "type InputAddFriend ann", "click AddFriend");
		// Adding yourself and adding an unknown name both show error text; adding bob succeeds and
		// clears the input.
		Assert.Equal("You can't add yourself as a friend", Tagged("MenuErrorTXT"));
		Do("type InputAddFriend nobody", "click AddFriend");
		Assert.Equal("User not found", Tagged("MenuErrorTXT"));
		Do("type InputAddFriend bob", "click AddFriend");
		Assert.Equal("You have a new friend", Tagged("MenuSuccessTXT"));
		Assert.Equal("", GameObject.FindWithTag("InputAddFriend").GetComponent<tk2dUITextInput>().Text);
		Do("b", "click RequestCheckNewFriends");
		Transform requests = game.CheckNewFriendsScreen;
		// The requests list shows six rows to a page, named by their index in the whole list, so
		// f6 is row 5 and page two starts at row 6.
		Assert.Equal("f6", Row(requests, "5", "1User"));
		Assert.True(Shown(requests, "BtnNext"));
		Do("click NextCheckFriendsPage");
		Assert.Equal("f7", Row(requests, "6", "1User"));
		Assert.False(Shown(requests, "BtnNext"));
		// Accepting f7 brings back the first page, and ignoring f1 there leaves f2 to f6 as five
		// rows.
		requests.Find("6/BtnAdd").GetComponent<tk2dUIItem>().Release();
		Program.Settle();
		Assert.Equal("You have a new friend", Tagged("MenuSuccessTXT"));
		Assert.False(Shown(requests, "BtnPrevious"));
		requests.Find("0/BtnIgnore").GetComponent<tk2dUIItem>().Release();
		Program.Settle();
		Assert.Equal("Request ignored", Tagged("MenuSuccessTXT"));
		Assert.Equal("f2", Row(requests, "0", "1User"));
		Assert.Equal(5, Rows(requests));
		Do("b", "click RequestFriendsList", "click NextFriendsPage");
		Transform friends = game.FriendsListScreen;
		// On the friends list's second page, f7 and g7 follow the first six g accounts. Removing
		// them one at a time empties that page and hides BtnNext, and reopening the list starts at
		// g1 with six rows.
		Assert.Equal("f7", Row(friends, "6", "1User"));
		Assert.Equal("g7", Row(friends, "7", "1User"));
		friends.Find("7/BtnRemove").GetComponent<tk2dUIItem>().Release();
		Program.Settle();
		Assert.Equal("Friend removed", Tagged("MenuSuccessTXT"));
		Assert.Equal(1, Rows(friends));
		friends.Find("6/BtnRemove").GetComponent<tk2dUIItem>().Release();
		Program.Settle();
		Assert.False(Shown(friends, "BtnNext"));
		Assert.Equal("g6", Row(friends, "5", "1User"));
		Do("b", "click RequestFriendsList");
		Assert.Equal("g1", Row(friends, "0", "1User"));
		Assert.Equal(6, Rows(friends));
	}
}
