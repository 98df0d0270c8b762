// Stand-in for the online account service: its client (CBManager and the CB* classes) and, in
// process, its server. Accounts, contact requests and friends, the best score of each account
// (with its level) and each account's inventory items are kept in cbserver.json in the data
// folder, so a restart finds them. Replies come through the client's events a second later, as
// over a network.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using CBSimpleJSON;
using UnityEngine;

namespace CBSimpleJSON {
	/// <summary>String values by key; a missing key reads as null.</summary>
	public class JSONNode {
		internal Dictionary<string, string> values = new Dictionary<string, string>();

		public string this[string key] {
			get {
				string value;
				return values.TryGetValue(key, out value) ? value : null;
			}
			set { values[key] = value; }
		}
	}
}

public class CBUser {
	public int id;
	public string username;
}

/// <summary>The game has one leaderboard; the service keeps one best score an account.</summary>
public class CBLeaderboard {
	public CBLeaderboard(int id, string name, string description) {
	}
}

public class CBLeaderboardScore {
	public CBUser user;
	public int rank;
	public string score;
	public string level;
}

public enum CBLeaderboardInterval {
	Total
}

public class CBInventory {
	public string name { get; set; }
	public int quantity { get; set; }
	public JSONNode customData = new JSONNode();
}

public class CBManager : MonoBehaviour {
	public enum eContactType {
		Request,
		Friend,
		Ignore
	}

	public delegate void UserLoggedHandler(CBUser user, string error);
	public delegate void UserCreatedHandler(CBUser user, string error);
	public delegate void FriendAddedHandler(bool success, string error);
	public delegate void InventoryLoadedHandler(CBInventory[] items, string error);
	public delegate void LeaderboardScoreHandler(bool success, string error);
	public delegate void LeaderboardHighscoreForAccountHandler(CBLeaderboardScore score, int page, string error);
	public delegate void LeaderboardHandler(CBLeaderboardScore[] scores, int count, int pagesCount, string error);

	public event UserLoggedHandler OnLogin;
	public event UserCreatedHandler OnCreateUser;
	public event FriendAddedHandler OnContactAdded;
	public event Action<bool, string> OnContactRemoved;
	public event Action<CBUser[], string> OnContactsLoaded;
	public event InventoryLoadedHandler OnInventoryLoaded;
	public event Action<bool, string> OnInventoryUpdated;
	public event LeaderboardScoreHandler OnLeaderboardScore;
	public event LeaderboardHandler OnLeaderboardHighscore;
	public event LeaderboardHandler OnLeaderboardFriendHighscore;
	public event LeaderboardHighscoreForAccountHandler OnLeaderboardHighscoreForAccount;

	class Account {
		public int id;
		public string username, password, email, level;
		public int score;
		public Dictionary<string, Dictionary<string, string>> inventory = new Dictionary<string, Dictionary<string, string>>();
	}

	class ServerData {
		public List<Account> accounts = new List<Account>();
		public List<string[]> requests = new List<string[]>();
		public List<string[]> friends = new List<string[]>();
	}

	const string NotLoggedIn = "User not logged in";
	static readonly JsonSerializerOptions json = new JsonSerializerOptions { IncludeFields = true };
	static CBManager current;
	ServerData data;

	static CBManager() {
		Engine.onReset += delegate { current = null; };
	}

	public static CBManager instance {
		get {
			if (current == null)
				current = new GameObject("CBManager").AddComponent<CBManager>();
			return current;
		}
	}

	public CBUser loggedUser { get; private set; }

	static string FilePath {
		get { return Path.Combine(Application.persistentDataPath, "cbserver.json"); }
	}

	ServerData Data {
		get {
			if (data == null)
				data = File.Exists(FilePath) ? JsonSerializer.Deserialize<ServerData>(File.ReadAllText(FilePath), json) : new ServerData();
			return data;
		}
	}

	void Store() {
		File.WriteAllText(FilePath, JsonSerializer.Serialize(Data, json));
	}

	Account Find(string username) {
		return Data.accounts.Find(a => a.username == username);
	}

	Account Me() {
		return loggedUser == null ? null : Find(loggedUser.username);
	}

	static CBUser User(Account a) {
		return new CBUser { id = a.id, username = a.username };
	}

	static bool Pair(string[] pair, string first, string second) {
		return pair[0] == first && pair[1] == second;
	}

	bool Friends(string a, string b) {
		return Data.friends.Exists(p => Pair(p, a, b) || Pair(p, b, a));
	}

	/// <summary>The reply reaches the client's events a second later.</summary>
	void Reply(Action reply) {
		StartCoroutine(Deliver(reply));
	}

	IEnumerator Deliver(Action reply) {
		yield return new WaitForSeconds(1f);
		reply();
	}

	public void Login(string username, string password) {
		Account a = Find(username);
		CBUser user = a != null && a.password == password ? User(a) : null;
		Reply(delegate {
			if (user != null)
				loggedUser = user;
			if (OnLogin != null)
				OnLogin(user, user == null ? "Wrong username or password" : null);
		});
	}

	public void Logout() {
		loggedUser = null;
	}

	public void CreateUser(string username, string password, string email, string extra) {
		string error = null;
		if (username.Trim("0123456789".ToCharArray()) == "")
			error = "This username cannot be only numbers";
		else if (Find(username) != null)
			error = "This username has already been taken";
		else if (email != "" && Data.accounts.Exists(a => a.email == email))
			error = "Email already registered";
		CBUser user = null;
		if (error == null) {
			Account a = new Account { id = Data.accounts.Count + 1, username = username, password = password, email = email };
			Data.accounts.Add(a);
			Store();
			user = User(a);
		}
		Reply(delegate {
			if (OnCreateUser != null)
				OnCreateUser(user, error);
		});
	}

	/// <summary>
	/// Friend: makes both friends when the other had asked first, else sends a request. Ignore:
	/// drops the other's request.
	/// </summary>
	public void SaveContact(string username, eContactType type) {
		Account me = Me();
		Account other = Find(username);
		string error = me == null ? NotLoggedIn : (other == null ? "This user does not exist" : (other == me ? "You cannot add yourself as contact" : null));
		if (error == null) {
			int asked = Data.requests.RemoveAll(p => Pair(p, other.username, me.username));
			if (type == eContactType.Friend && asked > 0)
				Data.friends.Add(new string[] { me.username, other.username });
			else if (type == eContactType.Friend && !Friends(me.username, other.username) && !Data.requests.Exists(p => Pair(p, me.username, other.username)))
				Data.requests.Add(new string[] { me.username, other.username });
			Store();
		}
		Reply(delegate {
			if (OnContactAdded != null)
				OnContactAdded(error == null, error);
		});
	}

	public void RemoveContact(string username) {
		Account me = Me();
		if (me != null) {
			Data.friends.RemoveAll(p => Pair(p, me.username, username) || Pair(p, username, me.username));
			Store();
		}
		Reply(delegate {
			if (OnContactRemoved != null)
				OnContactRemoved(me != null, me == null ? NotLoggedIn : null);
		});
	}

	/// <summary>Request: those who asked the user; Friend: the user's friends.</summary>
	public void LoadContacts(CBUser user, eContactType type) {
		List<CBUser> users = new List<CBUser>();
		foreach (Account a in Data.accounts) {
			if (type == eContactType.Request ? Data.requests.Exists(p => Pair(p, a.username, user.username)) : Friends(a.username, user.username))
				users.Add(User(a));
		}
		Reply(delegate {
			if (OnContactsLoaded != null)
				OnContactsLoaded(users.ToArray(), null);
		});
	}

	public void LoadInventory(CBUser user, string game) {
		List<CBInventory> items = new List<CBInventory>();
		foreach (KeyValuePair<string, Dictionary<string, string>> item in Find(user.username).inventory) {
			CBInventory inventory = new CBInventory { name = item.Key };
			inventory.customData.values = new Dictionary<string, string>(item.Value);
			items.Add(inventory);
		}
		Reply(delegate {
			if (OnInventoryLoaded != null)
				OnInventoryLoaded(items.ToArray(), null);
		});
	}

	public void UpdateInventory(CBInventory item) {
		Account me = Me();
		if (me != null) {
			me.inventory[item.name] = new Dictionary<string, string>(item.customData.values);
			Store();
		}
		Reply(delegate {
			if (OnInventoryUpdated != null)
				OnInventoryUpdated(me != null, me == null ? NotLoggedIn : null);
		});
	}

	/// <summary>Keeps the account's best score, with the level sent with it.</summary>
	public void LeaderboardScore(CBLeaderboard leaderboard, string score, string level) {
		Account me = Me();
		if (me != null && int.Parse(score) > me.score) {
			me.score = int.Parse(score);
			me.level = level;
			Store();
		}
		Reply(delegate {
			if (OnLeaderboardScore != null)
				OnLeaderboardScore(me != null, me == null ? NotLoggedIn : null);
		});
	}

	/// <summary>The accounts with a score, best first, ranked from 1.</summary>
	List<CBLeaderboardScore> Ranking(Predicate<Account> filter) {
		List<Account> ranked = Data.accounts.FindAll(a => a.score > 0 && filter(a));
		ranked.Sort((a, b) => b.score.CompareTo(a.score));
		return ranked.ConvertAll(a => new CBLeaderboardScore { user = User(a), rank = ranked.IndexOf(a) + 1, score = a.score.ToString(), level = a.level });
	}

	/// <summary>Page (from 1) of ten; count is all the entries, pagesCount the pages.</summary>
	void ReplyPage(List<CBLeaderboardScore> ranking, int page, bool friends) {
		CBLeaderboardScore[] scores = ranking.GetRange(Math.Min((page - 1) * 10, ranking.Count), Math.Max(0, Math.Min(10, ranking.Count - (page - 1) * 10))).ToArray();
		int pages = (ranking.Count + 9) / 10;
		Reply(delegate {
			LeaderboardHandler handler = friends ? OnLeaderboardFriendHighscore : OnLeaderboardHighscore;
			if (handler != null)
				handler(scores, ranking.Count, pages, null);
		});
	}

	public void LeaderboardHighscore(CBLeaderboard leaderboard, CBLeaderboardInterval interval, int page) {
		ReplyPage(Ranking(a => true), page, false);
	}

	/// <summary>The ranking of the logged user and its friends.</summary>
	public void LeaderboardFriendHighscore(CBLeaderboard leaderboard, CBLeaderboardInterval interval, int page) {
		string me = loggedUser == null ? null : loggedUser.username;
		ReplyPage(Ranking(a => a.username == me || Friends(a.username, me)), page, true);
	}

	public void LeaderboardHighscoreForAccount(CBLeaderboard leaderboard, CBLeaderboardInterval interval, CBUser user) {
		CBLeaderboardScore score = Ranking(a => true).Find(s => s.user.id == user.id) ?? new CBLeaderboardScore { user = user, score = "0" };
		Reply(delegate {
			if (OnLeaderboardHighscoreForAccount != null)
				OnLeaderboardHighscoreForAccount(score, Math.Max(1, (score.rank + 9) / 10), null);
		});
	}
}
