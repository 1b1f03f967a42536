/*
 * A clock effect that pops in, turns its hands, and after 6.6 battle seconds shrinks away and
 * destroys its parent. Its audio follows the sound-effect volume every frame and pauses whenever
 * the object is disabled.
 */
using UnityEngine;
using System.Collections;

public class SpecaFxTheWorld : MonoBehaviour
{
    public Transform longHand, shortHand;
    public AudioClip startSE;

    private IEnumerator Start()
    {
        SoundManager.PlaySE(startSE);
        audio.volume = SoundManager.volumeSE * SoundManager.masterVolume;
        iTween.ScaleFrom(gameObject,
            iTween.Hash("scale", Vector3.zero, "easeType", iTween.EaseType.easeOutBack,
                        "time", 0.4f, "delay", 0.05f));
        // These are battle-time waits, so a pause in battle time lengthens the effect.
        yield return StartCoroutine(BattleTime.WaitForSeconds(6.6f));
        iTween.ScaleTo(gameObject,
            iTween.Hash("scale", Vector3.zero, "easeType", iTween.EaseType.easeInBack, "time", 0.4f));
        yield return StartCoroutine(BattleTime.WaitForSeconds(0.4f));
        // Destroying the parent takes this object with it.
        Destroy(transform.parent.gameObject);
    }

    private void OnEnable()
    {
        audio.Play();
    }

    private void OnDisable()
    {
        audio.Pause();
    }

    private void Update()
    {
        audio.volume = SoundManager.volumeSE * SoundManager.masterVolume;

        transform.Rotate(0.0f, -Time.deltaTime * 5.0f, 0.0f);
        longHand.Rotate(0.0f, Time.deltaTime * 60.0f, 0.0f);
        shortHand.Rotate(0.0f, -Time.deltaTime * 20.0f, 0.0f);
    }
}
