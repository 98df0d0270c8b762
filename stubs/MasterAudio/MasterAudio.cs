// Stand-in for Dark Tonic's Master Audio: no sound is made. It keeps the playlist (its clip,
// volume and pause) and the names of the sounds played; a sound's acting variation is named after it.
using System.Collections.Generic;
using UnityEngine;

public class MasterAudio {
	public static float PlaylistMasterVolume = 1f;
	public static float MasterVolumeLevel = 1f;
	public static float playlistVolume = 1f;
	public static bool playlistPaused;
	public static readonly List<string> soundsPlayed = new List<string>();

	static MasterAudio() {
		Engine.onReset += delegate {
			PlaylistMasterVolume = MasterVolumeLevel = playlistVolume = 1f;
			playlistPaused = false;
			soundsPlayed.Clear();
			PlaylistController.Instances[0].CurrentPlaylistClip = null;
		};
	}

	public static void TriggerPlaylistClip(string clipName) {
		PlaylistController.Instances[0].CurrentPlaylistClip = new AudioClip { name = clipName };
	}

	public static PlaySoundResult PlaySound(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f) {
		soundsPlayed.Add(sType);
		return new PlaySoundResult { ActingVariation = new Object { name = sType } };
	}

	public static bool PlaySoundAndForget(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null) {
		PlaySound(sType, volumePercentage, pitch, delaySoundTime);
		// Always true here, where Master Audio gives false when the sound does not play.
		return true;
	}

	/// <summary>
	/// Sets the volume at once and ignores fadeTime, where Master Audio fades to it over that time.
	/// </summary>
	public static void FadePlaylistToVolume(float targetVolume, float fadeTime) {
		playlistVolume = targetVolume;
	}

	public static void PausePlaylist() {
		playlistPaused = true;
	}

	public static void ResumePlaylist() {
		playlistPaused = false;
	}
}

public class PlaySoundResult {
	public Object ActingVariation;
}

public class PlaylistController {
	public static readonly List<PlaylistController> Instances = new List<PlaylistController> { new PlaylistController() };
	public AudioClip CurrentPlaylistClip;
}
