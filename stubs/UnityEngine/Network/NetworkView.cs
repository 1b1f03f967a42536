// Stand-in for Unity's NetworkView: names a GameObject on every peer of the session (its view ID),
// sends RPCs to it by method name, and keeps its observed component in step (OnSerializeNetworkView).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class NetworkView : Behaviour
	{
		/// <summary>The component whose state the owner sends (OnSerializeNetworkView, or a Transform's position and rotation).</summary>
		public Component observed;
		public NetworkStateSynchronization stateSynchronization = NetworkStateSynchronization.ReliableDeltaCompressed;
		public int group;

		[NonSerialized] NetworkViewID id;
		[NonSerialized] bool assigned;
		/// <summary>A scene view is named under the level prefix in force when it was made.</summary>
		[NonSerialized] readonly int createdPrefix = Network.levelPrefix;

		public NetworkView()
		{
			assigned = Network.TakeViewID(out id);
		}

		public NetworkViewID viewID {
			get {
				if (!assigned) {
					id = new NetworkViewID(SceneNumber(), 0, createdPrefix, true);
					assigned = true;
				}
				return id;
			}
			set {
				id = value;
				assigned = true;
			}
		}

		public bool isMine { get { return viewID.isMine; } }
		public NetworkPlayer owner { get { return viewID.owner; } }

		public void RPC(string name, RPCMode mode, params object[] args)
		{
			Network.SendRPC(this, name, (int)mode, -1, args);
		}

		public void RPC(string name, NetworkPlayer target, params object[] args)
		{
			Network.SendRPC(this, name, Network.ToPlayer, target.index, args);
		}

		/// <summary>
		/// A scene view's number comes from its place in the scene: the names of the GameObject and its
		/// ancestors, each with its rank among same-named siblings. Every peer builds the scene alike, so
		/// they give the same view the same number.
		/// </summary>
		int SceneNumber()
		{
			var parts = new List<string>();
			for (var t = transform; t != null; t = t.parent) {
				var siblings = t.parent != null
					? t.parent.children.Select(c => c.gameObject)
					: Engine.objects.Where(g => g.transform.parent == null && g.isAsset == gameObject.isAsset && !g.destroyed);
				int rank = siblings.Where(g => g.name == t.gameObject.name).ToList().IndexOf(t.gameObject);
				parts.Add(t.gameObject.name + "#" + rank);
			}
			parts.Reverse();
			uint hash = 2166136261;
			foreach (char c in string.Join("/", parts)) {
				hash ^= c;
				hash *= 16777619;
			}
			return (int)(hash & 0x3fffffff) | 1;
		}
	}
}
