/*
 * Streams a party root's x and z over a NetworkView. The writer sends only while the party is
 * movable and the position has changed. Readers apply packets under 0.2 s old and leave y
 * unchanged.
 */
using UnityEngine;

[RequireComponent(typeof(NetworkView))]
public class BattleCharSync : MonoBehaviour {

	public PartyBehaviour party;
	public Transform root;

	private float lastX, lastZ;

	private void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info) {
		Vector3 p = root.position;
		if (stream.isWriting) {
			if (!party.isMovable) {
				return;
			}
			if (p.x == lastX && p.z == lastZ) {
				return;
			}
			lastX = p.x;
			lastZ = p.z;
			stream.Serialize(ref p.x);
			stream.Serialize(ref p.z);
		} else {
			if (Network.time - info.timestamp < 0.2) {
				stream.Serialize(ref p.x);
				stream.Serialize(ref p.z);
				root.position = p;
			}
		}
	}
}
