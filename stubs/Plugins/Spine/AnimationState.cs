// Stand-in for the Spine runtime (Esoteric Software): AnimationState plays animations on tracks; Update advances them, fires Complete when an entry reaches its end (each loop) and then starts the entry queued after it.
using System.Collections.Generic;
using UnityEngine;

namespace Spine
{
	public class TrackEntry
	{
		internal TrackEntry next;
		internal float delay;
		internal bool completed;

		internal TrackEntry(int trackIndex, Animation animation, bool loop)
		{
			TrackIndex = trackIndex;
			Animation = animation;
			Loop = loop;
			AnimationEnd = animation.Duration;
		}

		public int TrackIndex { get; private set; }
		public Animation Animation { get; private set; }
		public bool Loop { get; set; }
		public float TimeScale { get; set; } = 1;
		public float TrackTime { get; set; }
		public float AnimationStart { get; set; }
		public float AnimationEnd { get; set; }
	}

	public class AnimationState
	{
		public delegate void TrackEntryDelegate(TrackEntry trackEntry);

		public event TrackEntryDelegate Complete;

		// played in place of a missing (null) animation: it ends at once, so Complete handlers still run
		private static readonly Animation empty = new Animation("<empty>", 0f);

		private readonly List<TrackEntry> tracks = new List<TrackEntry>();

		public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
		{
			while (tracks.Count <= trackIndex)
				tracks.Add(null);
			var entry = new TrackEntry(trackIndex, animation ?? empty, loop);
			tracks[trackIndex] = entry;
			return entry;
		}

		// delay <= 0: after the previous entry ends (plus delay); delay > 0: that long after the previous entry starts
		public TrackEntry AddAnimation(int trackIndex, Animation animation, bool loop, float delay)
		{
			var last = trackIndex < tracks.Count ? tracks[trackIndex] : null;
			if (last == null)
				return SetAnimation(trackIndex, animation, loop);
			while (last.next != null)
				last = last.next;
			last.next = new TrackEntry(trackIndex, animation ?? empty, loop) { delay = delay };
			return last.next;
		}

		public void ClearTrack(int trackIndex)
		{
			if (trackIndex < tracks.Count)
				tracks[trackIndex] = null;
		}

		public void Update(float delta)
		{
			for (var i = 0; i < tracks.Count; ++i)
			{
				var entry = tracks[i];
				if (entry == null)
					continue;

				var before = entry.TrackTime;
				entry.TrackTime += delta * entry.TimeScale;
				var duration = entry.AnimationEnd - entry.AnimationStart;
				bool complete;
				if (entry.Loop && duration > 0)
					complete = Mathf.Floor(entry.TrackTime / duration) > Mathf.Floor(before / duration);
				else
					complete = !entry.completed && entry.TrackTime >= duration;
				if (complete)
				{
					entry.completed = true;
					Complete?.Invoke(entry);
				}

				// a handler may have changed the track
				var next = entry.next;
				if (tracks[i] != entry || next == null)
					continue;
				var startAt = next.delay > 0 ? next.delay : duration + next.delay;
				if (entry.TrackTime >= startAt)
				{
					next.TrackTime = entry.TrackTime - startAt;
					tracks[i] = next;
				}
			}
		}
	}
}
