using UnityEngine;

/// <summary>
/// Sits on a music spell card's effect and holds the note effects its notes are shown with, one
/// per character slot of the player (leader 0, fellow 1). Fire uses the effect that came out last.
/// </summary>
public class SpecaFxChord : MonoBehaviour
{
	public GameObject[] chordPrefabs = new GameObject[2];

	static SpecaFxChord current;

	void Awake()
	{
		current = this;
	}

	void OnDestroy()
	{
		if (current == this)
			current = null;
	}

	/// <summary>
	/// Puts a note of the player's slot charIndex at position.
	/// </summary>
	public static GameObject Fire(int charIndex, Vector3 position)
	{
		return (GameObject)Object.Instantiate(current.chordPrefabs[charIndex], position, Quaternion.identity);
	}
}
