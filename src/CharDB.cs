/*
 * Holds every character's CharStatus in one asset array, looked up by index, CharID or name; ID
 * lookups use CharID.Equals, where rank -1 matches any rank.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;


public sealed class CharDB : ScriptableObject {
	/// <summary> 全キャラクターのステータスを一斉格納 </summary>
	public CharStatus[] db;

	/// <summary>
	/// Out-of-range indexes return null instead of throwing.
	/// </summary>
	public CharStatus this [int charIndex] {
		get { return isValid (charIndex) ? db [charIndex] : null; }
	}
	public IEnumerable<CharStatus> allPlayableChar {
		get { return db.Where (status => !status.disabled && status.charID.isPlayable); }
	}
	public IEnumerable<CharStatus> allNonplayableChar {
		get { return db.Where (status => !status.disabled && !status.charID.isPlayable); }
	}

	/// <summary> 引数の正当性検証用 </summary>
	public bool isValid (int charIndex)
	{
		return (charIndex >= 0 && charIndex < db.Length);
	}

	/***********/

	public int GetCharIndex (CharID id)
	{
		// Returns -1 when nothing matches; the first match in array order wins.
		return Array.FindIndex (db, o => o.charID.Equals (id));
	}

	/***********/
	public CharStatus GetCharStatus (CharID id)
	{
		return id.isValid ? db.FirstOrDefault (o => o.charID.Equals (id)) : null;
	}
	public CharStatus FindChar (string charName, int rank)
	{
		if (string.IsNullOrEmpty (charName)) return null;

		// Substring match on charName; a negative rank accepts any rank, and the first match in
		// array order is returned.
		return db.FirstOrDefault (s => s.charName.Contains (charName) && (rank < 0 || s.charID.rank == rank));
	}
}
