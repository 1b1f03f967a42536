// Stand-in for Unity's Animator and legacy Animation: nothing moves, but an Animator keeps its parameters and the state last played, whose normalized time grows by one a second at its speed.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		internal int fullPath, shortName;
		internal float time;

		public int nameHash { get { return fullPath; } }
		public float normalizedTime { get { return time; } }
	}

	public class Animator : Behaviour
	{
		static readonly Dictionary<int, string> names = new Dictionary<int, string>();
		static uint[] crcTable;

		float animSpeed = 1f;
		[NonSerialized] float normalized, lastTime = Time.time;
		[NonSerialized] int fullPath, shortName;
		[NonSerialized] readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
		[NonSerialized] readonly Dictionary<string, float> floats = new Dictionary<string, float>();

		/// <summary>Unity's hash of a state or parameter name: the CRC-32 of its UTF-8 bytes.</summary>
		public static int StringToHash(string name)
		{
			if (crcTable == null) {
				var table = new uint[256];
				for (uint n = 0; n < 256; n++) {
					uint c = n;
					for (int k = 0; k < 8; k++)
						c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					table[n] = c;
				}
				crcTable = table;
			}
			uint crc = 0xFFFFFFFFu;
			foreach (var b in Encoding.UTF8.GetBytes(name ?? ""))
				crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
			int hash = (int)(crc ^ 0xFFFFFFFFu);
			lock (names)
				names[hash] = name;
			return hash;
		}

		public float speed {
			get { return animSpeed; }
			set { Sync(); animSpeed = value; }
		}

		void Sync()
		{
			if (isActiveAndEnabled)
				normalized += (Time.time - lastTime) * animSpeed;
			lastTime = Time.time;
		}

		/// <summary>Plays the state (a name, or a path under "Base Layer."); the default time keeps a state already playing.</summary>
		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			string full = stateName.Contains(".") ? stateName : "Base Layer." + stateName;
			string shortPart = full.Substring(full.LastIndexOf('.') + 1);
			Enter(StringToHash(full), StringToHash(shortPart), normalizedTime);
		}

		/// <summary>Plays the state of that hash (full path or short name, as hashed by StringToHash or read from a state info).</summary>
		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			string name;
			lock (names)
				names.TryGetValue(stateNameHash, out name);
			if (name != null)
				Play(name, layer, normalizedTime);
			else
				Enter(stateNameHash, stateNameHash, normalizedTime);
		}

		void Enter(int full, int shortHash, float normalizedTime)
		{
			Sync();
			bool same = full == fullPath;
			fullPath = full;
			shortName = shortHash;
			if (!float.IsNegativeInfinity(normalizedTime))
				normalized = normalizedTime;
			else if (!same)
				normalized = 0f;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			Sync();
			return new AnimatorStateInfo { fullPath = fullPath, shortName = shortName, time = normalized };
		}

		public void SetBool(string name, bool value) { bools[name] = value; }
		public bool GetBool(string name) { bool b; return bools.TryGetValue(name, out b) && b; }
		public void SetFloat(string name, float value) { floats[name] = value; }
		public float GetFloat(string name) { float f; return floats.TryGetValue(name, out f) ? f : 0f; }

		/// <summary>There is no state machine to take a trigger, so it stays set (GetBool reads it) until ResetTrigger.</summary>
		public void SetTrigger(string name) { bools[name] = true; }
	}

	/// <summary>The legacy Animation: plays its clip automatically while its object is active, unless told not to.</summary>
	public class Animation : Behaviour
	{
		internal bool playAutomatically { get; set; } = true;

		public bool isPlaying { get { return playAutomatically && owner != null && owner.activeInHierarchy; } }
	}
}
