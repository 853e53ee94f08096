// Stand-in for Master Audio (Dark Tonic): PlaylistController, a scene object that holds the current playlist and clip, tells SongChanged listeners and fades its volume; no music is heard headless.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace DarkTonic.MasterAudio
{
	public class PlaylistController : MonoBehaviour
	{
		public delegate void SongChangedEventHandler(string newSongName);

		public event SongChangedEventHandler SongChanged;

		/// <summary>
		/// isAutoAdvance is only stored here, and nothing moves on when a clip ends, whereas Master
		/// Audio starts the next song by itself when it is set.
		/// </summary>
		public bool isAutoAdvance = true;
		public float _playlistVolume = 1f;
		public AudioMixerGroup mixerChannel;

		internal static readonly List<PlaylistController> Instances = new List<PlaylistController>();

		private int clipIndex = -1;
		private float fadeFrom, fadeTo, fadeTime, fadeElapsed;
		private Action fadeFinished;

		public MasterAudio.Playlist CurrentPlaylist { get; private set; }

		public AudioClip CurrentPlaylistClip { get; private set; }

		public static PlaylistController InstanceByName(string playlistControllerName, bool errorIfNotFound)
		{
			var controller = Instances.Find(c => c.name == playlistControllerName);
			if (controller == null && errorIfNotFound)
				Debug.LogError("No Playlist Controller named '" + playlistControllerName + "' in the scene.");
			return controller;
		}

		private void Awake()
		{
			Instances.Add(this);
		}

		private void OnDestroy()
		{
			Instances.Remove(this);
		}

		internal void StartPlaylist(string playlistName)
		{
			ChangePlaylist(playlistName, true);
		}

		internal void ChangePlaylist(string playlistName, bool playFirstClip)
		{
			CurrentPlaylist = MasterAudio.FindPlaylist(playlistName);
			clipIndex = -1;
			CurrentPlaylistClip = null;
			if (playFirstClip)
				PlayNextSong();
		}

		internal void TriggerPlaylistClip(string clipName)
		{
			if (CurrentPlaylist == null)
				return;
			var index = CurrentPlaylist.MusicSettings.FindIndex(s => s.songName == clipName || (s.clip != null && s.clip.name == clipName));
			if (index >= 0)
				PlaySong(index);
		}

		internal void PlayNextSong()
		{
			if (CurrentPlaylist == null || CurrentPlaylist.MusicSettings.Count == 0)
				return;
			PlaySong((clipIndex + 1) % CurrentPlaylist.MusicSettings.Count);
		}

		private void PlaySong(int index)
		{
			clipIndex = index;
			CurrentPlaylistClip = CurrentPlaylist.MusicSettings[index].clip;
			if (CurrentPlaylistClip != null)
				SongChanged?.Invoke(CurrentPlaylistClip.name);
		}

		public void StopPlaylist(bool onlyFadingClip)
		{
			CurrentPlaylistClip = null;
			clipIndex = -1;
		}

		public void FadeToVolume(float targetVolume, float fadeTime, Action callback)
		{
			fadeFrom = _playlistVolume;
			fadeTo = targetVolume;
			this.fadeTime = fadeTime;
			fadeElapsed = 0f;
			fadeFinished = callback ?? delegate { };
		}

		private void Update()
		{
			if (fadeFinished == null)
				return;
			fadeElapsed += Time.deltaTime;
			_playlistVolume = Mathf.Lerp(fadeFrom, fadeTo, fadeTime > 0f ? fadeElapsed / fadeTime : 1f);
			if (fadeElapsed >= fadeTime)
			{
				var callback = fadeFinished;
				fadeFinished = null;
				callback();
			}
		}
	}
}
