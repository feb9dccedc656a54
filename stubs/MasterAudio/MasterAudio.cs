// Stands in for Master Audio (DarkTonic.MasterAudio): MasterAudio, PlaySoundResult. Records what plays and stops, playlists and volumes; plays nothing.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio {
	public class PlaySoundResult {
		public string soundGroup;
		public float volume;
		public float? pitch;
		public Transform transform;
		public Vector3 position;
		public bool follows;
		public bool isPlaying = true;
	}

	/// <summary>
	/// Plays no audio: each call only records into the static lists below.
	/// </summary>
	public class MasterAudio : MonoBehaviour {
		public const int LOG_SIZE = 256;
		public static float MasterVolumeLevel = 1f;
		public static float PlaylistMasterVolume = 1f;
		public static readonly List<PlaySoundResult> playing = new List<PlaySoundResult>();
		public static readonly List<string> played = new List<string>();
		public static readonly List<string> stopped = new List<string>();
		public static readonly Dictionary<string, string> playlistClips = new Dictionary<string, string>();
		public static readonly HashSet<string> mutedPlaylists = new HashSet<string>();
		public static readonly Dictionary<string, float> groupPitch = new Dictionary<string, float>();

		static PlaySoundResult Play(string sType, float volume, float? pitch, Transform t, Vector3 pos, bool follows, bool keep) {
			Log(played, sType);
			if (pitch == null && groupPitch.ContainsKey(sType)) pitch = groupPitch[sType];
			PlaySoundResult r = new PlaySoundResult { soundGroup = sType, volume = volume * MasterVolumeLevel, pitch = pitch, transform = t, position = pos, follows = follows };
			if (keep) {
				playing.Add(r);
				if (playing.Count > LOG_SIZE) playing.RemoveAt(0);
			}
			return r;
		}

		static Vector3 Pos(Transform t) {
			return t != null ? t.position : Vector3.zero;
		}

		static void Log(List<string> log, string s) {
			log.Add(s);
			if (log.Count > LOG_SIZE) log.RemoveAt(0);
		}

		static void Stop(System.Predicate<PlaySoundResult> match) {
			foreach (PlaySoundResult r in playing.FindAll(match)) {
				r.isPlaying = false;
				Log(stopped, r.soundGroup);
			}
			playing.RemoveAll(match);
		}

		/// <summary>
		/// delaySoundTime, variationName and isChaining are ignored, while Master Audio delays
		/// playback and can pick a named variation.
		/// </summary>
		public static PlaySoundResult PlaySound(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null, bool isChaining = false) {
			return Play(sType, volumePercentage, pitch, null, Vector3.zero, false, true);
		}

		public static PlaySoundResult PlaySound3DAtVector3(string sType, Vector3 sourcePosition, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null) {
			return Play(sType, volumePercentage, pitch, null, sourcePosition, false, true);
		}

		public static bool PlaySound3DAtVector3AndForget(string sType, Vector3 sourcePosition, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null) {
			Play(sType, volumePercentage, pitch, null, sourcePosition, false, false);
			return true;
		}

		public static PlaySoundResult PlaySound3DAtTransform(string sType, Transform sourceTrans, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null) {
			return Play(sType, volumePercentage, pitch, sourceTrans, Pos(sourceTrans), false, true);
		}

		public static bool PlaySound3DAtTransformAndForget(string sType, Transform sourceTrans, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null) {
			Play(sType, volumePercentage, pitch, sourceTrans, Pos(sourceTrans), false, false);
			return true;
		}

		public static PlaySoundResult PlaySound3DFollowTransform(string sType, Transform sourceTrans, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null) {
			return Play(sType, volumePercentage, pitch, sourceTrans, Pos(sourceTrans), true, true);
		}

		public static bool PlaySound3DFollowTransformAndForget(string sType, Transform sourceTrans, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null) {
			Play(sType, volumePercentage, pitch, sourceTrans, Pos(sourceTrans), true, false);
			return true;
		}

		public static void StopAllOfSound(string sType) {
			Stop(r => r.soundGroup == sType);
		}

		public static void StopAllSoundsOfTransform(Transform sourceTrans) {
			Stop(r => r.transform == sourceTrans);
		}

		public static void StopSoundGroupOfTransform(Transform sourceTrans, string sType) {
			Stop(r => r.transform == sourceTrans && r.soundGroup == sType);
		}

		public static void ChangeVariationPitch(string sType, bool changeAllVariations, string variationName, float pitch) {
			groupPitch[sType] = pitch;
			foreach (PlaySoundResult r in playing) {
				if (r.soundGroup == sType) r.pitch = pitch;
			}
		}

		public static bool TriggerPlaylistClip(string playlistControllerName, string clipName) {
			playlistClips[playlistControllerName] = clipName;
			return true;
		}

		public static void StopPlaylist(string playlistControllerName) {
			playlistClips.Remove(playlistControllerName);
		}

		public static void MutePlaylist(string playlistControllerName) {
			mutedPlaylists.Add(playlistControllerName);
		}

		public static void UnmutePlaylist(string playlistControllerName) {
			mutedPlaylists.Remove(playlistControllerName);
		}
	}
}
