// Stand-in for Master Audio (Dark Tonic): the static sound and playlist calls; nothing is heard headless, so no sound group plays and PlaySound returns null (as for an unknown group); playlists go to the PlaylistControllers in the scene.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public class MasterAudio : MonoBehaviour
	{
		public class Playlist
		{
			public string playlistName;
			public List<MusicSetting> MusicSettings = new List<MusicSetting>();
		}

		public List<Playlist> musicPlaylists = new List<Playlist>();
		public List<GroupBus> groupBuses = new List<GroupBus>();

		private static MasterAudio instance;

		private void Awake()
		{
			instance = this;
		}

		public static List<Playlist> MusicPlaylists => instance != null ? instance.musicPlaylists : new List<Playlist>();

		public static List<GroupBus> GroupBuses => instance != null ? instance.groupBuses : new List<GroupBus>();

		internal static Playlist FindPlaylist(string playlistName)
		{
			return MusicPlaylists.Find(p => p.playlistName == playlistName);
		}

		public static PlaySoundResult PlaySound(string sType, float volumePercentage, float? pitch, float delaySoundTime)
		{
			return null;
		}

		public static PlaySoundResult PlaySound3DAtVector3(string sType, Vector3 sourcePosition)
		{
			return null;
		}

		public static bool IsSoundGroupPlaying(string sType)
		{
			return false;
		}

		public static void StopAllOfSound(string sType)
		{
		}

		/// <summary>
		/// Empty in this stub, so nothing is muted, whereas Master Audio mutes the sound groups on
		/// the named bus.
		/// </summary>
		public static void MuteBus(string busName)
		{
		}

		public static void UnmuteBus(string busName, bool shouldCheckMuteStatus)
		{
		}

		/// <summary>
		/// Empty in this stub, whereas Master Audio mutes the named playlist controller.
		/// </summary>
		public static void MutePlaylist(string playlistControllerName)
		{
		}

		public static void UnmutePlaylist(string playlistControllerName)
		{
		}

		// on the first playlist controller
		public static void StartPlaylist(string playlistName)
		{
			if (PlaylistController.Instances.Count > 0)
				PlaylistController.Instances[0].StartPlaylist(playlistName);
		}

		public static void StartPlaylist(string playlistControllerName, string playlistName)
		{
			var controller = PlaylistController.InstanceByName(playlistControllerName, false);
			if (controller != null)
				controller.StartPlaylist(playlistName);
		}

		public static void ChangePlaylistByName(string playlistControllerName, string playlistName, bool playFirstClip)
		{
			var controller = PlaylistController.InstanceByName(playlistControllerName, false);
			if (controller != null)
				controller.ChangePlaylist(playlistName, playFirstClip);
		}

		public static void TriggerPlaylistClip(string clipName)
		{
			foreach (var controller in PlaylistController.Instances)
				controller.TriggerPlaylistClip(clipName);
		}

		public static void TriggerNextPlaylistClip()
		{
			foreach (var controller in PlaylistController.Instances)
				controller.PlayNextSong();
		}

		public static void StopPlaylist()
		{
			foreach (var controller in PlaylistController.Instances)
				controller.StopPlaylist(false);
		}
	}

	public class MusicSetting
	{
		public string songName;
		public AudioClip clip;
	}

	public class GroupBus
	{
		public string busName;
	}

	public class PlaySoundResult
	{
		public SoundGroupVariation ActingVariation;
	}

	public class SoundGroupVariation : MonoBehaviour
	{
		public delegate void SoundFinishedEventHandler();

		public event SoundFinishedEventHandler SoundFinished;
	}
}
