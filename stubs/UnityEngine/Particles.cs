// Stand-in for Unity's particle systems (Shuriken and the legacy emitter and renderer): nothing is drawn, but each system keeps its settings and knows, from simulated time, whether it plays and how many particles live.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Runs on its own clock, which follows scaled time at playbackSpeed. Play emits (after startDelay) at
	/// emissionRate for duration, or until Stop when it loops; each particle lives startLifetime. A system
	/// that plays on awake starts when it was made, once it is first seen active.
	/// </summary>
	public class ParticleSystem : Component
	{
		const float Never = float.PositiveInfinity;

		float speed = 1f;
		[NonSerialized] float clock, lastTime = Time.time;
		[NonSerialized] float playStart = Never, stopTime = Never, clearTime = float.NegativeInfinity;
		[NonSerialized] bool playing, woken;
		[NonSerialized] readonly List<KeyValuePair<float, int>> bursts = new List<KeyValuePair<float, int>>();

		public bool playOnAwake { get; set; } = true;
		public bool loop { get; set; } = true;
		public float duration { get; internal set; } = 5f;
		public float startDelay { get; set; }
		public float startLifetime { get; set; } = 5f;
		public float startSpeed { get; set; } = 5f;
		public float startSize { get; set; } = 1f;
		public Color startColor { get; set; } = Color.white;
		internal float emissionRate { get; set; } = 10f;
		internal int maxParticles { get; set; } = 1000;

		public MainModule main { get { return new MainModule(this); } }

		public struct MainModule
		{
			readonly ParticleSystem system;
			internal MainModule(ParticleSystem system) { this.system = system; }
			public float duration { get { return system.duration; } }
		}

		public float playbackSpeed {
			get { return speed; }
			set { Sync(); speed = value; }
		}

		void Sync()
		{
			clock += (Time.time - lastTime) * speed;
			lastTime = Time.time;
			if (!woken && owner != null && owner.activeInHierarchy) {
				woken = true;
				if (playOnAwake)
					Begin(0f);
			}
		}

		void Begin(float at)
		{
			woken = true;
			playing = true;
			playStart = at;
			stopTime = Never;
		}

		float EmitStart { get { return playStart + startDelay; } }
		float EmitEnd { get { return Math.Min(stopTime, loop ? Never : EmitStart + duration); } }

		// Seconds of emission whose particles still live, and the particles of Emit calls that still live.
		float LiveSpan { get { return Math.Min(EmitEnd, clock) - Math.Max(Math.Max(EmitStart, clock - startLifetime), clearTime); } }
		int LiveBursts { get { return bursts.Where(b => b.Key > clock - startLifetime && b.Key >= clearTime).Sum(b => b.Value); } }

		public bool isPlaying {
			get {
				Sync();
				if (playing && !loop && clock >= EmitStart + duration + startLifetime)
					playing = false;
				return playing;
			}
		}

		public int particleCount {
			get {
				Sync();
				float span = LiveSpan;
				return Math.Min(maxParticles, (span > 0f ? (int)(span * emissionRate) : 0) + LiveBursts);
			}
		}

		IEnumerable<ParticleSystem> Systems(bool withChildren)
		{
			return withChildren && owner != null ? owner.GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
		}

		public void Play() { Play(true); }

		public void Play(bool withChildren)
		{
			foreach (var ps in Systems(withChildren))
				if (!ps.isPlaying)
					ps.Begin(ps.clock);
		}

		public void Stop() { Stop(true); }

		public void Stop(bool withChildren)
		{
			foreach (var ps in Systems(withChildren))
				if (ps.isPlaying) {
					ps.playing = false;
					ps.stopTime = Math.Min(ps.stopTime, ps.clock);
				} else
					ps.woken = true;
		}

		public void Clear() { Clear(true); }

		public void Clear(bool withChildren)
		{
			foreach (var ps in Systems(withChildren)) {
				ps.Sync();
				ps.clearTime = ps.clock;
				ps.bursts.Clear();
			}
		}

		public void Emit(int count)
		{
			Sync();
			bursts.Add(new KeyValuePair<float, int>(clock, count));
		}

		public bool IsAlive() { return IsAlive(true); }

		public bool IsAlive(bool withChildren)
		{
			return Systems(withChildren).Any(ps => ps.isPlaying || ps.LiveSpan > 0f && ps.emissionRate > 0f || ps.LiveBursts > 0);
		}
	}

	/// <summary>The legacy emitter: keeps whether it is enabled and emits.</summary>
	public class ParticleEmitter : Component
	{
		public bool enabled { get; set; } = true;
	}

	public class ParticleRenderer : Renderer { }
}
