// Stand-in for Unity's audio: clips with a length, and sources that play nothing but record what they play and for how long.
using System;

namespace UnityEngine
{
	/// <summary>A blank placeholder clip lasts 1 second unless its length is set.</summary>
	public class AudioClip : Object
	{
		public float length { get; internal set; } = 1f;
		public int frequency { get; internal set; } = 44100;
	}

	public static class AudioSettings
	{
		public static double dspTime { get { return Time.realtimeSinceStartup; } }
	}

	/// <summary>Plays on the real-time clock (Time.realtimeSinceStartup, which dspTime follows), not on scaled time, as Unity's audio does.</summary>
	public class AudioSource : Behaviour
	{
		enum State { Stopped, Playing, Paused }

		[NonSerialized] State state;
		[NonSerialized] float position, startedAt, oneShotsEnd;
		[NonSerialized] bool woken;
		[NonSerialized] readonly float createdAt = Time.realtimeSinceStartup;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;

		/// <summary>Stand-in record: the clip last started by Play or PlayScheduled, and how many times they were called.</summary>
		[field: NonSerialized] public AudioClip playedClip { get; private set; }
		[field: NonSerialized] public int playCount { get; private set; }

		static float Now { get { return Time.realtimeSinceStartup; } }

		// A source that plays on awake starts when it was made, once it is first seen active with a clip.
		void Wake()
		{
			if (woken || owner == null || !isActiveAndEnabled)
				return;
			woken = true;
			if (playOnAwake && clip != null)
				Begin(createdAt, 0f);
		}

		void Begin(float at, float from)
		{
			woken = true;
			state = State.Playing;
			startedAt = at;
			position = from;
			playedClip = clip;
			playCount++;
		}

		// Where the clip is, and whether it has run to its end.
		float Position(out bool ended)
		{
			ended = false;
			if (state != State.Playing)
				return position;
			float p = position + Math.Max(0f, Now - startedAt) * pitch;
			float len = clip != null ? clip.length : 0f;
			if (len <= 0f || p < len)
				return p;
			if (loop)
				return p % len;
			ended = true;
			return 0f;
		}

		public bool isPlaying {
			get {
				Wake();
				bool ended;
				Position(out ended);
				if (ended) {
					state = State.Stopped;
					position = 0f;
				}
				bool main = state == State.Playing && clip != null;
				return isActiveAndEnabled && (main || Now < oneShotsEnd);
			}
		}

		public float time {
			get {
				Wake();
				bool ended;
				return Position(out ended);
			}
			set {
				Wake();
				position = Math.Max(0f, value);
				if (state == State.Playing)
					startedAt = Math.Max(Now, startedAt);
			}
		}

		public int timeSamples {
			get { return (int)(time * (clip != null ? clip.frequency : 44100)); }
			set { time = value / (float)(clip != null ? clip.frequency : 44100); }
		}

		bool CanPlay()
		{
			if (isActiveAndEnabled)
				return true;
			Debug.LogWarning("Can not play a disabled audio source");
			return false;
		}

		// Where a new start begins: the paused or set place, or the beginning.
		float From()
		{
			Wake();
			bool ended;
			Position(out ended);
			return state == State.Playing || ended ? 0f : position;
		}

		/// <summary>Starts the clip from the beginning, or resumes it where Pause left it.</summary>
		public void Play()
		{
			if (CanPlay())
				Begin(Now, From());
		}

		public void PlayScheduled(double dspTime)
		{
			if (CanPlay())
				Begin(Math.Max(Now, (float)dspTime), From());
		}

		public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip == null || !CanPlay())
				return;
			if (pitch > 0f)
				oneShotsEnd = Math.Max(oneShotsEnd, Now + clip.length / pitch);
		}

		public void Pause()
		{
			Wake();
			bool ended;
			float p = Position(out ended);
			if (state == State.Playing && !ended) {
				position = p;
				state = State.Paused;
			}
		}

		public void Stop()
		{
			woken = true;
			state = State.Stopped;
			position = 0f;
			oneShotsEnd = 0f;
		}
	}
}
