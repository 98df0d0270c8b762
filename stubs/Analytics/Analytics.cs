// Stand-in for the Google Universal Analytics plug-in: nothing is sent. Scene 0 makes the
// instance gua; the player's opt-out is the PlayerPrefs key that the game's Awake reads.
using UnityEngine;

public class Analytics {
	public static Analytics gua;

	static Analytics() {
		Engine.onReset += delegate { gua = null; };
	}

	public static void setPlayerPref_disableAnalyticsByUserOptOut(bool disable) {
		PlayerPrefs.SetInt("GoogleUniversalAnalytics_optOut", disable ? 1 : 0);
	}
}
