/*
 * Identifies a character by type and rank, copyable through Clone or Apply. isValid excludes None
 * and NonPlayable; isPlayable also needs the type's numeric value below NonPlayable, so types past
 * NonPlayable are valid but not playable. Equality treats rank -1 on either side as a wildcard.
 */
using System;
using UnityEngine;

[Serializable]
public sealed class CharID : IEquatable<CharID> {
	/// <summary> 種族コード </summary>
	public CharType type;

	public int rank;

	/// <summary>
	/// 既定値でオブジェクトを作る
	/// </summary>
	public CharID ()
	{
		type = CharType.None;
		rank = 0;
	}

	public CharID (CharID src)
	{
		Apply (src);
	}

	public CharID (CharType type, int rank)
	{
		this.type = type;
		this.rank = rank;
	}

	/// <summary> 有効な値 </summary>
	public bool isValid { get { return type != CharType.None && type != CharType.NonPlayable; } }
	/// <summary> プレイヤー使用可能な値 </summary>
	public bool isPlayable { get { return type != CharType.None && (int)type < (int)CharType.NonPlayable; } }

	/*************/
	// じぇねれ１

	public CharID Clone ()
	{
		return new CharID (this);
	}
	public void Apply (CharID src)
	{
		// A null source resets to type None and rank 0 instead of throwing.
		if (src == null) {
			type = CharType.None;
			rank = 0;
		} else {
			type = src.type;
			rank = src.rank;
		}
	}

	public bool Equals (CharID other)
	{
		if (object.ReferenceEquals (other, null)) { return false; }
		if (object.ReferenceEquals (other, this)) { return true; }
		// Example: (T, 2) equals (T, -1) and (T, 2) but not (T, 3); the types must always match.
		return type == other.type && (rank == -1 || other.rank == -1 || rank == other.rank);
	}

	public override bool Equals (object obj)
	{
		if (object.ReferenceEquals (obj, null)) { return false; }
		if (object.ReferenceEquals (obj, this)) { return true; }
		var o = obj as CharID;
		if (o == null) { return false; }
		return type == o.type && (rank == -1 || o.rank == -1 || rank == o.rank);
	}
		
	public override int GetHashCode ()
	{
		return type.GetHashCode () ^ rank.GetHashCode ();
	}

	public override string ToString ()
	{
		// Formats as the type name, a space, then the rank, e.g. "None 0".
		return type.ToString () + " " + rank.ToString ();
	}
}
