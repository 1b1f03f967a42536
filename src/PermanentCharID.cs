/*
 * Wraps a character type and rank as a fixed CharID for lookups.
 */
using UnityEngine;

public class PermanentCharID {
	CharID id;

	public PermanentCharID(CharType type, int rank) {
		id = new CharID(type, rank);
	}

	public CharID ToCharDBID() { return id; }
}
