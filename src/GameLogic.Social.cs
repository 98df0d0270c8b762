/*
 * Runs the online menus: the global and friends' leaderboards, incoming friend requests, the
 * friends list, login, account creation and logout, plus the sliding error and success banners.
 * Each request method subscribes one handler to a CBManager event and then starts the call, and
 * that handler removes itself when the reply arrives, so it runs once per request. LoadingMenu
 * holds the leaderboard page loads until the reply handler clears it, and MenuTransition blocks a
 * second contact, login or account action while one is pending. Every list screen despawns the
 * whole "Menus" pool and spawns fresh rows named by their list index, which the click handlers
 * parse back to find the entry. A failed load shows a banner, stops the pending menu change and
 * returns to the main menu.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public partial class GameLogic : MonoBehaviour {
	
	/*** For rankings ***/
	void OnGlobalRankingsLoaded(CBLeaderboardScore[] scores, int count, int pagesCount, string error)
	{
		// Handles CBManager's OnLeaderboardHighscore, which LoadGlobalRankingsPage subscribes to;
		// a non-null error means no page was loaded.
		if (error != null)
		{
			// A host resolution failure or an UnknownHostException text counts as no connection
			// and gets its own message; any other error gets the generic action message.
			if (error == "Could not resolve host: games.gamestudio.example; No data record of requested type" || error.Contains("UnknownHostException")) //No data connection
			{
				StartCoroutine("ShowError", "TXTERRORINCONNECTION");
			}
			else
			{
				StartCoroutine("ShowError", "TXTERRORINACTION");
			}
			// The menu change started by name in RequestGlobalRankings may still be running; it is
			// stopped and MenuTransition cleared so that ReturnToMainMenu takes over alone.
			StopCoroutine("ChangeMenu");
			MenuTransition = false;
			StartCoroutine(ReturnToMainMenu());
		}
		else
		{	
			
			GlobalRankingsScreen.gameObject.SetActive(true);
			
			// Pages here are 1-based, unlike the friend request and friends list pages, which
			// start at 0; Previous hides on page 1, and Next hides from the last page reported by
			// pagesCount onward.
			if (rankingsPage == 1)
				GlobalRankingsScreen.Find("BtnPrevious").gameObject.SetActive(false);
			else
				GlobalRankingsScreen.Find("BtnPrevious").gameObject.SetActive(true);
			if (rankingsPage >= pagesCount)
				GlobalRankingsScreen.Find("BtnNext").gameObject.SetActive(false);
			else
				GlobalRankingsScreen.Find("BtnNext").gameObject.SetActive(true);
				
			// Rows from the earlier page, or from any other screen using the same pool, are
			// despawned before the new rows spawn.
			PathologicalGames.PoolManager.Pools["Menus"].DespawnAll();
			
			// When the reply's count is zero the NoRankings label shows and no rows are drawn.
			if (count == 0) {
				GlobalRankingsScreen.Find("NoRankings").gameObject.SetActive(true);
			}else
			{
				GlobalRankingsScreen.Find("NoRankings").gameObject.SetActive(false);
				
				// At most ten rows are drawn, however many scores the reply holds.
				for (int i = 0; i < Mathf.Min(10, scores.Length); i++)
				{
					CBLeaderboardScore score = scores[i];
					
					Transform Rank = PathologicalGames.PoolManager.Pools["Menus"].Spawn("Rank");
					Rank.parent = GlobalRankingsScreen;
					// Rows are named by their index and stacked 0.15 units apart, so row 3 sits at
					// y = -0.45.
					Rank.gameObject.name = i.ToString();
					Rank.localPosition = new Vector3(0, -i*0.15f, -0.1f);
					tk2dTextMesh Pos = Rank.Find("1Number").GetComponent<tk2dTextMesh>();
					Pos.text = "#" + score.rank.ToString();
					tk2dTextMesh Player = Rank.Find("2User").GetComponent<tk2dTextMesh>();
					tk2dTextMesh Score = Rank.Find("3Score").GetComponent<tk2dTextMesh>();
					tk2dTextMesh Lvl = Rank.Find("4Level").GetComponent<tk2dTextMesh>();

					// A score with an empty username shows the localized unknown-user text
					// instead.
					if (score.user.username == string.Empty) {
						Player.text = Language.Get("TXTUNKNOWN");
					}else{
						Player.text = score.user.username;
					}
					Score.text = score.score;
					int num;
					// The level value is split into two 1-based numbers, the hundreds and the
					// remainder: 205 shows " (3 - 6)". A string that doesn't parse leaves the
					// column empty.
					if (Int32.TryParse(score.level, out num)) {
						Lvl.text = " (" + (num/100 + 1).ToString() + " - " + (num%100 + 1).ToString() + ")";
					}else{
						Lvl.text = string.Empty;
					}
					// Gradient 4 marks the logged-in user's own row, 1 a row with no username and
					// 0 any other row. Pooled rows keep their last gradient, so each branch sets
					// one; the inner checks only skip rewriting a value that is already right.
					if (score.user.id == CBManager.instance.loggedUser.id)
					{ //Mark user's own rankings
						Pos.textureGradient = 4;
						Player.textureGradient = 4;
						Score.textureGradient = 4;
						Lvl.textureGradient = 4;
					}else if (score.user.username == string.Empty) { //Not signed in
						if (Pos.textureGradient != 1) {
							Pos.textureGradient = 1;
							Player.textureGradient = 1;
							Score.textureGradient = 1;
							Lvl.textureGradient = 1;
						}
					}else{ //Default
						if (Pos.textureGradient != 0) {
							Pos.textureGradient = 0;
							Player.textureGradient = 0;
							Score.textureGradient = 0;
							Lvl.textureGradient = 0;
						}
					}
				}
			}
		}
		
		// Runs after both success and error, so LoadingMenu is always cleared. Without removing
		// the handler, the next page load would add a second subscription and each reply would be
		// handled twice.
		LoadingMenu = false;
		CBManager.instance.OnLeaderboardHighscore -= OnGlobalRankingsLoaded;
	}
	
	public void RequestRankings () {
		StartCoroutine("ChangeMenu", 23);
	}
	
	/// <summary>
	/// Ignored while a menu transition runs; page 1 is requested before the menu change starts.
	/// </summary>
	public void RequestGlobalRankings () {
        if (MenuTransition == true)
            return;

		LoadGlobalRankingsPage(1);
		StartCoroutine("ChangeMenu", 24);
	}
	
	public void NextGlobalRankingsPage()
	{
		MasterAudio.PlaySoundAndForget("Click",1f);
		// If a load is already pending, LoadGlobalRankingsPage returns before touching
		// rankingsPage, so a quick second click doesn't skip a page.
		LoadGlobalRankingsPage(rankingsPage+1);
	}
	
	public void PreviousGlobalRankingsPage()
	{
		MasterAudio.PlaySoundAndForget("Click",1f);
		LoadGlobalRankingsPage(rankingsPage-1);
	}
	
	/// <summary>
	/// LoadingMenu allows one leaderboard request at a time. The handler is subscribed before the
	/// call, so a reply raised during the call is still caught.
	/// </summary>
	public void LoadGlobalRankingsPage (int page) {
        // As for the friends' rankings: the flag is cleared in OnGlobalRankingsLoaded.
        if (LoadingMenu == true)
            return;
        LoadingMenu = true;

		// rankingsPage is shared by the global and friends' leaderboards; each reply handler reads
		// it to set its Previous and Next buttons.
		rankingsPage = page;
		
		CBManager.instance.OnLeaderboardHighscore += OnGlobalRankingsLoaded;
        CBManager.instance.LeaderboardHighscore(Rankings, CBLeaderboardInterval.Total, page);
	}
	
	/// <summary>
	/// Same flow as RequestGlobalRankings, with the friends' leaderboard and menu 14.
	/// </summary>
	public void RequestFriendRankings () {
        if (MenuTransition == true)
            return;

		LoadFriendRankingsPage(1);
		StartCoroutine("ChangeMenu", 14);
	}
	
	public void NextFriendRankingsPage()
	{
		MasterAudio.PlaySoundAndForget("Click",1f);
		LoadFriendRankingsPage(rankingsPage+1);
	}
	
	public void PreviousFriendRankingsPage()
	{
		MasterAudio.PlaySoundAndForget("Click",1f);
		LoadFriendRankingsPage(rankingsPage-1);
	}
	
	/// <summary>
	/// This shares LoadingMenu and rankingsPage with LoadGlobalRankingsPage, so a pending global
	/// load also blocks this one.
	/// </summary>
	public void LoadFriendRankingsPage (int page) {
        if (LoadingMenu == true)
            return;
        LoadingMenu = true;

		rankingsPage = page;
		
		CBManager.instance.OnLeaderboardFriendHighscore += OnFriendRankingsLoaded;
        CBManager.instance.LeaderboardFriendHighscore(Rankings, CBLeaderboardInterval.Total, page);
	}
	
	/// <summary>
	/// Mirrors OnGlobalRankingsLoaded, except for the RankingAlone notice and having no separate
	/// gradient for unnamed users.
	/// </summary>
	void OnFriendRankingsLoaded(CBLeaderboardScore[] scores, int count, int pagesCount, string error)
	{
		if (error != null)
		{
			if (error == "Could not resolve host: games.gamestudio.example; No data record of requested type" || error.Contains("UnknownHostException")) //No data connection
			{
				StartCoroutine("ShowError", "TXTERRORINCONNECTION");
			}
			else
			{
				StartCoroutine("ShowError", "TXTERRORINACTION");
			}
			StopCoroutine("ChangeMenu");
			MenuTransition = false;
			StartCoroutine(ReturnToMainMenu());
		}
		else
		{	
			FriendsRankingsScreen.gameObject.SetActive(true);
			
			if (rankingsPage == 1)
				FriendsRankingsScreen.Find("BtnPrevious").gameObject.SetActive(false);
			else
				FriendsRankingsScreen.Find("BtnPrevious").gameObject.SetActive(true);
			if (rankingsPage >= pagesCount)
				FriendsRankingsScreen.Find("BtnNext").gameObject.SetActive(false);
			else
				FriendsRankingsScreen.Find("BtnNext").gameObject.SetActive(true);
				
			PathologicalGames.PoolManager.Pools["Menus"].DespawnAll();
			
			// RankingAlone shows only on the first page and only for a count of one to three: a
			// count of 2 shows it, while 0 or 4 hides it.
			if (count >= 1 && count <= 3 && rankingsPage == 1) {
				FriendsRankingsScreen.Find("RankingAlone").gameObject.SetActive(true);
			}else
			{
				FriendsRankingsScreen.Find("RankingAlone").gameObject.SetActive(false);
			}
			
			if (count == 0) {
				FriendsRankingsScreen.Find("NoRankings").gameObject.SetActive(true);
			}else
			{
				FriendsRankingsScreen.Find("NoRankings").gameObject.SetActive(false);
				
				for (int i = 0; i < Mathf.Min(10, scores.Length); i++)
				{
					CBLeaderboardScore score = scores[i];
					
					Transform Rank = PathologicalGames.PoolManager.Pools["Menus"].Spawn("Rank");
					Rank.parent = FriendsRankingsScreen;
					Rank.gameObject.name = i.ToString();
					Rank.localPosition = new Vector3(0, -i*0.15f, -0.1f);
					tk2dTextMesh Pos = Rank.Find("1Number").GetComponent<tk2dTextMesh>();
					Pos.text = "#" + score.rank.ToString();
					tk2dTextMesh Player = Rank.Find("2User").GetComponent<tk2dTextMesh>();
					tk2dTextMesh Score = Rank.Find("3Score").GetComponent<tk2dTextMesh>();
					tk2dTextMesh Lvl = Rank.Find("4Level").GetComponent<tk2dTextMesh>();

					if (score.user.username == string.Empty) {
						Player.text = Language.Get("TXTUNKNOWN");
					}else{
						Player.text = score.user.username;
					}
					Score.text = score.score;
					int num;
					if (Int32.TryParse(score.level, out num)) {
						Lvl.text = " (" + (num/100 + 1).ToString() + " - " + (num%100 + 1).ToString() + ")";
					}else{
						Lvl.text = string.Empty;
					}

					// Only two gradients are used here: 4 for the logged-in user and 0 for
					// everyone else, named or not.
					if (score.user.id == CBManager.instance.loggedUser.id)
					{ //Mark user's own rankings
						Pos.textureGradient = 4;
						Player.textureGradient = 4;
						Score.textureGradient = 4;
						Lvl.textureGradient = 4;
					}else{ //Default
						if (Pos.textureGradient != 0) {
							Pos.textureGradient = 0;
							Player.textureGradient = 0;
							Score.textureGradient = 0;
							Lvl.textureGradient = 0;
						}
					}
				}
			}
		}
		
		// Cleared and unsubscribed on both paths, as in OnGlobalRankingsLoaded.
		LoadingMenu = false;
		CBManager.instance.OnLeaderboardFriendHighscore -= OnFriendRankingsLoaded;
	}
	
	/*** For finding friends ***/
	public void RequestAddFriends () {
		StartCoroutine("ChangeMenu", 15);
	}
	
	/// <summary>
	/// Loads the logged-in user's contacts of type Request and opens menu 16 at once;
	/// OnCheckFriendsLoaded draws the list when it arrives. LoadingMenu stays set until then.
	/// </summary>
	public void RequestCheckNewFriends () {
        if (MenuTransition == true)
            return;

		LoadingMenu = true;
		
		// Both this handler and OnFriendsLoaded listen to OnContactsLoaded, and each removes
		// itself on every reply. If both were subscribed at once, each would also receive the
		// other's reply.
		CBManager.instance.OnContactsLoaded += OnCheckFriendsLoaded;
		CBManager.instance.LoadContacts(CBManager.instance.loggedUser, CBManager.eContactType.Request);
		
		StartCoroutine("ChangeMenu", 16);
	}
	
	public void NextCheckFriendsPage()
	{
		MasterAudio.PlaySoundAndForget("Click",1f);
		// Pages out of range are clamped by LoadCheckFriendsPage, so no check is needed here.
		LoadCheckFriendsPage(checkFriendsPage+1);
	}
	
	public void PreviousCheckFriendsPage()
	{
		MasterAudio.PlaySoundAndForget("Click",1f);
		LoadCheckFriendsPage(checkFriendsPage-1);
	}
	
	public void IgnoreFriendClick(tk2dUIItem button) {
        if (MenuTransition == true)
            return;

		// The row's parent is named by its index into friendshipRequestList. That index is stored
		// in removingFriend for OnFriendIgnored, and a name that isn't a number does nothing.
		if (Int32.TryParse(button.transform.parent.gameObject.name, out removingFriend)) {
	        MasterAudio.PlaySoundAndForget("Click",1f);
            // MenuTransition blocks the other accept, ignore and remove clicks until the reply
            // handler clears it, so removingFriend can't change while a request is pending.
            MenuTransition = true;
			CBManager.instance.OnContactAdded += OnFriendIgnored;
			CBManager.instance.SaveContact(friendshipRequestList[removingFriend].username, CBManager.eContactType.Ignore);
		}
	}
	
	public void AcceptFriendClick(tk2dUIItem button) {
        if (MenuTransition == true)
            return;

		// Same as IgnoreFriendClick, but it saves the sender as a Friend contact and
		// OnFriendAccepted gets the reply.
		if (Int32.TryParse(button.transform.parent.gameObject.name, out removingFriend)) {
	        MasterAudio.PlaySoundAndForget("Click",1f);
            MenuTransition = true;
			CBManager.instance.OnContactAdded += OnFriendAccepted;
			CBManager.instance.SaveContact(friendshipRequestList[removingFriend].username, CBManager.eContactType.Friend);
		}
	}
	
	public void LoadCheckFriendsPage (int page) {
		// Pages are 0-based with six rows each, and the last page is (Length-1)/6: 13 requests
		// give pages 0 to 2, with page 2 holding only entry 12. An empty list gives -1/6, which C#
		// truncates to 0, so page 0 is used.
		if (page < 0)
			page = 0;
		if (page > (friendshipRequestList.Length-1)/6)
			page = (friendshipRequestList.Length-1)/6;
		
		checkFriendsPage = page;
		
		CheckNewFriendsScreen.gameObject.SetActive(true);
		
		if (page == 0)
			CheckNewFriendsScreen.Find("BtnPrevious").gameObject.SetActive(false);
		else
			CheckNewFriendsScreen.Find("BtnPrevious").gameObject.SetActive(true);
		// Next hides on the last page, so with a single page both buttons are hidden.
		if (page == (friendshipRequestList.Length-1)/6)
			CheckNewFriendsScreen.Find("BtnNext").gameObject.SetActive(false);
		else
			CheckNewFriendsScreen.Find("BtnNext").gameObject.SetActive(true);
			
		PathologicalGames.PoolManager.Pools["Menus"].DespawnAll();
		
		if (friendshipRequestList.Length == 0) {
			CheckNewFriendsScreen.Find("NoRequests").gameObject.SetActive(true);
		}else
		{
			CheckNewFriendsScreen.Find("NoRequests").gameObject.SetActive(false);
			
			int n = 0;
			// Draws entries from page*6 up to six more or the end of the list. n restarts at 0 so
			// that each page begins at the top, with rows 0.24 units apart.
			int countLimit = Mathf.Min(page*6 + 6, friendshipRequestList.Length);
			for (int i = page*6; i < countLimit; i++)
			{	
				CBUser request = friendshipRequestList[i];
				
				Transform Contact = PathologicalGames.PoolManager.Pools["Menus"].Spawn("NewFriendRequest");
				Contact.parent = CheckNewFriendsScreen;
				// The name holds the list index i, not the row n, so the first row on page 1 is
				// named "6"; the click handlers depend on this.
				Contact.gameObject.name = i.ToString();
				Contact.localPosition = new Vector3(0, -n*0.24f, -0.1f);
				Contact.Find("1User").GetComponent<tk2dTextMesh>().text = request.username;
	            // A pooled row may come back with its handlers, so they are removed before they are added.
	            Contact.Find("BtnIgnore").GetComponent<tk2dUIItem>().OnClickUIItem -= IgnoreFriendClick;
	            Contact.Find("BtnIgnore").GetComponent<tk2dUIItem>().OnClickUIItem += IgnoreFriendClick;
	            Contact.Find("BtnAdd").GetComponent<tk2dUIItem>().OnClickUIItem -= AcceptFriendClick;
	            Contact.Find("BtnAdd").GetComponent<tk2dUIItem>().OnClickUIItem += AcceptFriendClick;
				
				++n;
			}
		}
	}
	
	void OnCheckFriendsLoaded(CBUser[] users, string error)
	{
        // Handles the OnContactsLoaded reply subscribed in RequestCheckNewFriends.
        if (error != null)
        {
			if (error == "Could not resolve host: games.gamestudio.example; No data record of requested type" || error.Contains("UnknownHostException")) //No data connection
			{
				StartCoroutine("ShowError", "TXTERRORINCONNECTION");
			}
			else
			{
				StartCoroutine("ShowError", "TXTERRORINACTION");
			}
			StopCoroutine("ChangeMenu");
			MenuTransition = false;
			StartCoroutine(ReturnToMainMenu());
        }
        else
        {	
			// On success the reply replaces the whole request list, and page 0 is drawn.
			friendshipRequestList = users;
			LoadCheckFriendsPage(0);
        }
		
		// Cleared and unsubscribed on both paths.
		LoadingMenu = false;
		CBManager.instance.OnContactsLoaded -= OnCheckFriendsLoaded;
    }
	
	void OnFriendIgnored(bool success, string error) {
		// On success the handled request is dropped by copying every other entry into an array one
		// shorter, and the same page is redrawn. LoadCheckFriendsPage clamps the page if it
		// emptied: removing the only entry on page 2 of 13 leaves 12 entries, and page 1 shows.
		if (success)
        {
			ShowSuccess("TXTUSERIGNORED");
			CBUser[] users = new CBUser[friendshipRequestList.Length-1];
			int n = 0;
			for (int i = 0; i < friendshipRequestList.Length; i++) {
				if (i != removingFriend) {
					users[n] = friendshipRequestList[i];
					++n;
				}
			}
			friendshipRequestList = users;
			LoadCheckFriendsPage(checkFriendsPage);
        }
        else if (error == "Could not resolve host: games.gamestudio.example; No data record of requested type" || error.Contains("UnknownHostException")) //No data connection
		{
			StartCoroutine("ShowError", "TXTERRORINCONNECTION");
		}
		else
		{
			StartCoroutine("ShowError", "TXTERRORINACTION");
		}
		// Unsubscribed and MenuTransition cleared on every outcome, which frees the list buttons
		// again.
		CBManager.instance.OnContactAdded -= OnFriendIgnored;
		MenuTransition = false;
	}
	
	void OnFriendAccepted(bool success, string error) {
		// Same removal and redraw as OnFriendIgnored: the accepted user leaves the request list.
		if (success)
        {
			ShowSuccess("TXTADDEDANEWFRIEND");
			CBUser[] users = new CBUser[friendshipRequestList.Length-1];
			int n = 0;
			for (int i = 0; i < friendshipRequestList.Length; i++) {
				if (i != removingFriend) {
					users[n] = friendshipRequestList[i];
					++n;
				}
			}
			friendshipRequestList = users;
			LoadCheckFriendsPage(checkFriendsPage);
        }
        else if (error == "Could not resolve host: games.gamestudio.example; No data record of requested type" || error.Contains("UnknownHostException")) //No data connection
		{
			StartCoroutine("ShowError", "TXTERRORINCONNECTION");
		}
		else
		{
			StartCoroutine("ShowError", "TXTERRORINACTION");
		}
		CBManager.instance.OnContactAdded -= OnFriendAccepted;
		MenuTransition = false;
	}
	
	/*** For friends list ***/
	
	public void RequestFriendsList () {
        // Same pattern as RequestCheckNewFriends, loading Friend contacts into OnFriendsLoaded and
        // opening menu 17.
        if (MenuTransition == true)
            return;

		LoadingMenu = true;
		
		CBManager.instance.OnContactsLoaded += OnFriendsLoaded;
		CBManager.instance.LoadContacts(CBManager.instance.loggedUser,CBManager.eContactType.Friend);
		
		StartCoroutine("ChangeMenu", 17);
	}
	
	public void NextFriendsPage()
	{
		MasterAudio.PlaySoundAndForget("Click",1f);
		LoadFriendsPage(friendsListPage+1);
	}
	
	public void PreviousFriendsPage()
	{
		MasterAudio.PlaySoundAndForget("Click",1f);
		LoadFriendsPage(friendsListPage-1);
	}
	
	public void RemoveFriendClick(tk2dUIItem button) {
		if (MenuTransition == true)
            return;

		// Parses the row's index into friendsList and asks for that contact to be removed;
		// OnFriendRemoved updates the local list.
		if (Int32.TryParse(button.transform.parent.gameObject.name, out removingFriend)) {
	        MasterAudio.PlaySoundAndForget("Click",1f);
            MenuTransition = true;
			CBManager.instance.OnContactRemoved += OnFriendRemoved;
			CBManager.instance.RemoveContact(friendsList[removingFriend].username);
		}
	}
	
	public void LoadFriendsPage (int page) {
		// Same paging as LoadCheckFriendsPage: six rows per page, 0-based, clamped to the range 0
		// to (Length-1)/6.
		if (page < 0)
			page = 0;
		if (page > (friendsList.Length-1)/6)
			page = (friendsList.Length-1)/6;
		
		friendsListPage = page;
		
		FriendsListScreen.gameObject.SetActive(true);
		
		if (page == 0)
			FriendsListScreen.Find("BtnPrevious").gameObject.SetActive(false);
		else
			FriendsListScreen.Find("BtnPrevious").gameObject.SetActive(true);
		if (page == (friendsList.Length-1)/6)
			FriendsListScreen.Find("BtnNext").gameObject.SetActive(false);
		else
			FriendsListScreen.Find("BtnNext").gameObject.SetActive(true);
			
		PathologicalGames.PoolManager.Pools["Menus"].DespawnAll();
		
		if (friendsList.Length == 0) {
			FriendsListScreen.Find("NoFriends").gameObject.SetActive(true);
		}else
		{
			FriendsListScreen.Find("NoFriends").gameObject.SetActive(false);
			
			int n = 0;
			int countLimit = Mathf.Min(page*6 + 6, friendsList.Length);
			for (int i = page*6; i < countLimit; i++)
			{	
				CBUser friend = friendsList[i];
				
				Transform Contact = PathologicalGames.PoolManager.Pools["Menus"].Spawn("FriendListMember");
				Contact.parent = FriendsListScreen;
				Contact.gameObject.name = i.ToString();
				Contact.localPosition = new Vector3(0, -n*0.24f, -0.1f);
				Contact.Find("1User").GetComponent<tk2dTextMesh>().text = friend.username;
	            // Removing the handler before adding it keeps one subscription on a reused pooled
	            // row.
	            Contact.Find("BtnRemove").GetComponent<tk2dUIItem>().OnClickUIItem -= RemoveFriendClick;
	            Contact.Find("BtnRemove").GetComponent<tk2dUIItem>().OnClickUIItem += RemoveFriendClick;
				
				++n;
			}
		}
	}
	
	void OnFriendsLoaded(CBUser[] users, string error)
	{
        // Handles the OnContactsLoaded reply subscribed in RequestFriendsList; on success
        // friendsList is replaced and page 0 is drawn.
        if (error != null)
        {
			if (error == "Could not resolve host: games.gamestudio.example; No data record of requested type" || error.Contains("UnknownHostException")) //No data connection
			{
				StartCoroutine("ShowError", "TXTERRORINCONNECTION");
			}
			else
			{
				StartCoroutine("ShowError", "TXTERRORINACTION");
			}
			StopCoroutine("ChangeMenu");
			MenuTransition = false;
			StartCoroutine(ReturnToMainMenu());
        }
        else
        {	
			friendsList = users;
			LoadFriendsPage(0);
        }
		
		LoadingMenu = false;
		CBManager.instance.OnContactsLoaded -= OnFriendsLoaded;
    }
	
	void OnFriendRemoved(bool success, string error) {
		// On success the removed friend is copied out of friendsList, and the current page is
		// redrawn, clamped if it is now past the end.
		if (success)
        {
			ShowSuccess("TXTFRIENDREMOVED");
			CBUser[] users = new CBUser[friendsList.Length-1];
			int n = 0;
			for (int i = 0; i < friendsList.Length; i++) {
				if (i != removingFriend) {
					users[n] = friendsList[i];
					++n;
				}
			}
			friendsList = users;
			LoadFriendsPage(friendsListPage);
        }
        else if (error == "Could not resolve host: games.gamestudio.example; No data record of requested type" || error.Contains("UnknownHostException")) //No data connection
		{
			StartCoroutine("ShowError", "TXTERRORINCONNECTION");
		}
		else
		{
			StartCoroutine("ShowError", "TXTERRORINACTION");
		}
		// Unsubscribed and MenuTransition cleared on every outcome.
		CBManager.instance.OnContactRemoved -= OnFriendRemoved;
		MenuTransition = false;
	}
	
	public void RequestExit () {
		StartCoroutine("ChangeMenu", 5);
	}
	
	public void RequestPlay () {
		updateWorldSelector();
		StartCoroutine("ChangeMenu", CurrentMenus.CHOOSE_WORLD_SCREEN);
	}
	
	public void RequestCustomize () {
		StartCoroutine("ChangeMenu", 1);
	}
	
	public void RequestOptions () {
		StartCoroutine("ChangeMenu", 2);
	}
	
	public void RequestLanguages () {
		StartCoroutine("ChangeMenu", 6);
	}
	
	// Social needs an account: without one, the login screen opens from the main menu.
	public void RequestSocial () {
		if (CBManager.instance.loggedUser != null)
			StartCoroutine("ChangeMenu", 4);
		else
			StartCoroutine("ChangeMenu", 9);
	}
	
	// The options' account button: the account screen when logged in, else the login screen.
	public void RequestAccount () {
		if (CBManager.instance.loggedUser != null)
			StartCoroutine("ChangeMenu", 8);
		else
			StartCoroutine("ChangeMenu", 7);
	}
	
	/// <summary>
	/// Does nothing unless a user is logged in. It logs out, deletes the stored EPUsername and
	/// EPPass keys, rebuilds the account and star data, reloads skins and returns to the main menu.
	/// </summary>
	public void SolbeLixLogOut()
	{
		//We need to re-initialize the game.
        if (CBManager.instance.loggedUser != null)
        {
            CBManager.instance.Logout();
			
			ObscuredPrefs.DeleteKey("EPUsername");
			ObscuredPrefs.DeleteKey("EPPass");
			
			// accountLevelPack gets ten new packs numbered 1 to 10, while totalStars and each
			// pack's starsnumber are rebuilt from the local levelPack.
			accountLevelPack = new LevelPack[10];
			
			totalStars = 0;
			for (int i = 0; i < 10; i++)
			{
				int j;
				byte packNumber = (byte)(i+1);
				accountLevelPack[i] = new LevelPack(packNumber);
				LevelPack levelPkg = levelPack[i];
				// Stars are recounted from the local levelPack: a level value v of at least 2 adds
				// v-1, so 4 adds 3 stars and 2 adds 1, to the total and to the pack's count.
				levelPkg.starsnumber = 0;
				// Each pack is scanned over exactly 100 level slots.
				for (j = 0; j < 100; j++)
				{
					if (levelPkg.levels[j] >= 2)
					{
						totalStars += levelPkg.levels[j] - 1;
						levelPkg.starsnumber += levelPkg.levels[j] - 1;
					}
				}
			}
			
			ReloadSkins();
			
			StartCoroutine(ReturnToMainMenu());
			
			ShowSuccess("TXTLOGGEDOUTOK");
        }
	}
	
	public IEnumerator DismissError() {
		// A banner at x of -1.8 or less counts as hidden, and nothing happens. Otherwise it slides
		// left in seven fixed steps of 10*fixedDeltaTime, which is 1.4 units at a 0.02 step, then
		// snaps to -5.74.
		if (MenuError.localPosition.x <= -1.8f) {
			yield break;
		}else {
			// showingError is cleared before the slide starts.
			showingError = false;
			MasterAudio.PlaySoundAndForget("Click",1f);
			for (int i = 0; i < 7; i++) {
				MenuError.Translate(new Vector3(-10*Time.fixedDeltaTime, 0, 0));
				yield return new WaitForFixedUpdate();
			}
			MenuError.localPosition = new Vector3(-5.74f, MenuError.localPosition.y, MenuError.localPosition.z); //Faster fix to IOS crash
		}
	}
	
	public IEnumerator ShowError(string Err) {
		// A banner that is already showing first slides out as in DismissError, so the new message
		// replaces it rather than appearing over it.
		if (MenuError.localPosition.x >= -1.8f) {
			for (int i = 0; i < 7; i++) {
				MenuError.Translate(new Vector3(-10*Time.fixedDeltaTime, 0, 0));
				yield return new WaitForFixedUpdate();
			}
			MenuError.localPosition = new Vector3(-5.74f, MenuError.localPosition.y, MenuError.localPosition.z); //Faster fix to IOS crash
		}

		MenuErrorTXT.text = Language.Get(Err);
		
		// The banner starts off-screen at -4.14 and slides in to -1.74, which the threshold above,
		// -1.8 as in DismissError, takes as visible.
		MenuError.localPosition = new Vector3(-4.14f, MenuError.localPosition.y, MenuError.localPosition.z); //Faster fix to IOS crash
		
		// At a 0.02 fixed step, the seven steps move 1.4 units, from -4.14 to about -2.74, before
		// the snap to -1.74.
		for (int i = 0; i < 7; i++) {
			MenuError.Translate(new Vector3(10*Time.fixedDeltaTime, 0, 0));
			yield return new WaitForFixedUpdate();
		}
		MenuError.localPosition = new Vector3(-1.74f, MenuError.localPosition.y, MenuError.localPosition.z); //Faster fix to IOS crash
		showingError = true;
	}
	
	public IEnumerator DismissSuccess() {
		// A banner at y 0.1 or more counts as hidden, and the yield break then ends the coroutine,
		// so showNewContent is reached only after a visible banner is raised to y 2.
		if (MenuSuccess.localPosition.y >= 0.1f) {
			yield break;
		}else {
			for (int i = 0; i < 7; i++) {
				MenuSuccess.Translate(new Vector3(0, 3.4f*Time.fixedDeltaTime, 0));
				yield return new WaitForFixedUpdate();
			}
			MenuSuccess.localPosition = new Vector3(MenuSuccess.localPosition.x, 2, MenuSuccess.localPosition.z); //Faster fix to IOS crash
		}
		StartCoroutine(showNewContent());
	}
	
	/// <summary>
	/// Content unlocked while a banner was up is announced, once, with a banner of its own.
	/// </summary>
	private IEnumerator showNewContent() {
		// The flag is cleared before ShowSuccess, so when the announcement's own banner is
		// dismissed it doesn't announce again.
		if (newcontentunlocked) {
			newcontentunlocked = false;
			ShowSuccess("TXTNEWCONTENTUNLOCKED");
		}
		yield break;
	}
	
	public void ShowSuccess(string Msg)
	{
		// f_ShowSuccess is started by name, so stopping it by name ends any banner still running
		// before the new one starts.
		StopCoroutine("f_ShowSuccess");
		StopCoroutine("DismissSuccess");
		
		StartCoroutine("f_ShowSuccess", Msg);
		
	}

	public IEnumerator f_ShowSuccess(string Msg) {
		if (MenuSuccess.localPosition.y >= 0.1f) {
			for (int i = 0; i < 7; i++) {
				MenuSuccess.Translate(new Vector3(0, 3.4f*Time.fixedDeltaTime, 0));
				yield return new WaitForFixedUpdate();
			}
			MenuSuccess.localPosition = new Vector3(MenuSuccess.localPosition.x, 2, MenuSuccess.localPosition.z); //Faster fix to IOS crash
		}

		// The banner text is looked up through Language.Get.
		MenuSuccessTXT.text = Language.Get(Msg);
		
		// The banner is placed at y 0.8 and dropped in seven steps of 3.4*fixedDeltaTime, about
		// 0.48 units at a 0.02 step, then snapped to 0.
		MenuSuccess.localPosition = new Vector3(MenuSuccess.localPosition.x, 0.8f, MenuSuccess.localPosition.z); //Faster fix to IOS crash

		for (int i = 0; i < 7; i++) {
			MenuSuccess.Translate(new Vector3(0, -3.4f*Time.fixedDeltaTime, 0));
			yield return new WaitForFixedUpdate();
		}
		MenuSuccess.localPosition = new Vector3(MenuSuccess.localPosition.x, 0, MenuSuccess.localPosition.z); //Faster fix to IOS crash
		//Wait some seconds to dismiss
		yield return new WaitForSeconds(4f);
		// After four seconds on screen, DismissSuccess raises the banner again.
		StartCoroutine(DismissSuccess());
	}
	
	public void SolbeLixNewAccount () {
		// From menu 7, the login screen that RequestAccount opens, this goes to menu 10; from any
		// other menu it goes to 11.
		switch (CurrentMenu) {
		case 7:
			StartCoroutine("ChangeMenu", 10);
			break;
		default:
			StartCoroutine("ChangeMenu", 11);
			break;
		}
	}
	
	public void SolbeLixLogin () {
		// Both fields are reset before the MenuTransition check, so even an ignored click clears
		// them.
		loginUsername = "";
		loginPassword = "";
		
		GameObject UserInput = null;
		if (MenuTransition == true)
			return;
		MasterAudio.PlaySoundAndForget("Click",1f);
		
		// A missing tagged input object leaves its field empty.
		UserInput = GameObject.FindWithTag ("SolbeLixUsernameLogin");
		if (UserInput != null) {
			tk2dUITextInput input = UserInput.transform.GetComponent<tk2dUITextInput>();
			loginUsername = input.Text;
		}
		
		UserInput = GameObject.FindWithTag ("SolbeLixPasswordLogin");
		if (UserInput != null) {
			tk2dUITextInput input = UserInput.transform.GetComponent<tk2dUITextInput>();
			loginPassword = input.Text;
		}
        
        // Login starts only with both fields filled, and MenuTransition blocks repeat clicks.
        // Otherwise the username check comes first, so with both fields empty only TXTLOGINBLANK
        // shows.
        if (loginUsername != string.Empty && loginPassword != string.Empty)
        {
			MenuTransition = true;
			CBManager.instance.OnLogin += OnUserLogin;
            CBManager.instance.Login(loginUsername, loginPassword);
        }
		else if (loginUsername == string.Empty) {
			StartCoroutine("ShowError", "TXTLOGINBLANK");
		}
        else if (loginPassword == string.Empty) {
			StartCoroutine("ShowError", "TXTPASSWORDBLANK");
		}
	}
	
	public void ForgotPassword () {
		Application.OpenURL("https://www.gamestudio.example/password/forgot");
	}
	
	/// <summary>
	/// Only the first failing check shows an error. Unlike SolbeLixLogin, loginUsername and
	/// loginPassword are not reset here, so a missing input object keeps their last values.
	/// </summary>
	public void SolbeLixConfirmNewAccount () {
		string  Email = string.Empty;
		
		GameObject UserInput = null;
		if (MenuTransition == true)
			return;
		MasterAudio.PlaySoundAndForget("Click",1f);
		
		UserInput = GameObject.FindWithTag ("SolbeLixUsernameNewAcc");
		if (UserInput != null) {
			tk2dUITextInput input = UserInput.transform.GetComponent<tk2dUITextInput>();
			loginUsername = input.Text;
		}
		
		UserInput = GameObject.FindWithTag ("SolbeLixPasswordNewAcc");
		if (UserInput != null) {
			tk2dUITextInput input = UserInput.transform.GetComponent<tk2dUITextInput>();
			loginPassword = input.Text;
		}
		
		UserInput = GameObject.FindWithTag ("SolbeLixEmailNewAcc");
		if (UserInput != null) {
			tk2dUITextInput input = UserInput.transform.GetComponent<tk2dUITextInput>();
			Email = input.Text;
		}
		
		// Only printable ASCII from space to tilde passes: "jo rg" is accepted, while "café" is
		// refused.
		if (loginUsername != string.Empty && !Regex.IsMatch(loginUsername, @"^[\u0020-\u007e]*$")) // not just ASCII
		{
			StartCoroutine("ShowError", "TXTLOGINNOTASCII");
		}else if (loginUsername != string.Empty && Regex.IsMatch(loginUsername, @"^[0-9]*$")) // not just numbers
		{
			StartCoroutine("ShowError", "TXTUSERCANTBENUMBER");
		}
        else if (Email != string.Empty && !Regex.IsMatch(Email, @".+\@.+\..+")) //Prevent various errors
		{
			StartCoroutine("ShowError", "TXTEMAILWRONG");
		}
		else if (loginUsername != string.Empty && loginPassword != string.Empty)
        {
			MenuTransition = true;
			CBManager.instance.OnCreateUser += OnCreateUser;
            // The email goes to CreateUser with null as its last argument, and OnCreateUser
            // receives the reply.
            CBManager.instance.CreateUser(loginUsername, loginPassword, Email, null);
        }
		else if (loginUsername == string.Empty) {
			StartCoroutine("ShowError", "TXTLOGINBLANK");
		}
        else if (loginPassword == string.Empty) {
			StartCoroutine("ShowError", "TXTPASSWORDBLANK");
		}
	}
	
	public void AddFriend () {
		string  FriendUsername = string.Empty;
		
		GameObject UserInput = null;
		if (MenuTransition == true)
			return;
		MasterAudio.PlaySoundAndForget("Click",1f);
		
		// Reads the name from the object tagged InputAddFriend. If the name is empty, or no such
		// object exists, no request is made.
		UserInput = GameObject.FindWithTag ("InputAddFriend");
		if (UserInput != null) {
			tk2dUITextInput input = UserInput.transform.GetComponent<tk2dUITextInput>();
			FriendUsername = input.Text;
		}
		
		// A filled name is saved as a Friend contact with MenuTransition set, and OnAddFriend
		// receives the reply.
		if (FriendUsername != string.Empty) {
			MenuTransition = true;
			CBManager.instance.OnContactAdded += OnAddFriend;
			CBManager.instance.SaveContact(FriendUsername, CBManager.eContactType.Friend);
		}
		else { //Prevent various errors
			StartCoroutine("ShowError", "TXTUSERNOTFOUND");
		}
	}
	
	
}
