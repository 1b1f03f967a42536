/*
 * Plays an optional pre-match event sequence and then loads the Matching scene; without an
 * EventManager it goes there at once. Music fades out for half a second before a sequence starts
 * and again after it ends.
 */
using UnityEngine;
using System.Collections;

public class PreMatchMenu : MonoBehaviour
{
	// instance methods
	
	IEnumerator Start()
	{
		if (!EventManager.exists) {
			SoundManager.FadeOut(0.5f);
			StageDB.GotoScene("Matching");
			yield break;
		}
		
		EventManager eveman = EventManager.instance;
		eveman.LoadEvent();
		
		while (!eveman.isLoaded) {
			yield return null;
		}

		EventManager.EventSequence seq = eveman.GetPreMatchSequence();
		if (seq != null) {
			SoundManager.FadeOut(0.5f);
			yield return new WaitForSeconds(0.5f);
			SoundManager.StartDefaultBGM();
			FadeManager.Fade(Color.clear);
			StartCoroutine(seq.Action());
			while (!seq.isDone) {
				yield return null;
			}
			SoundManager.FadeOut(0.5f);
		}

		StageDB.GotoScene("Matching");
	}
}
