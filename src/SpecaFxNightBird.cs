/*
 * A visual effect whose sphere stays hidden for half a second. After that its scale jitters
 * randomly between 1.8 and 2.2 on each axis every frame.
 */
using UnityEngine;
using System.Collections;

public class SpecaFxNightBird : MonoBehaviour
{
    public Renderer sphere;
    public AudioClip startSE, biteSE;
    public ParticleSystem biteFx;
      
    private IEnumerator Start()
    {
        sphere.enabled = false;
        yield return new WaitForSeconds(0.5f);
        sphere.enabled = true;
    }

    private void Update()
    {
        // A time scale of zero skips the jitter, so the sphere holds still during a pause.
        if (Time.timeScale == 0.0f) return;
        
        sphere.transform.localScale = new Vector3(Random.Range(1.8f, 2.2f),
                                                  Random.Range(1.8f, 2.2f),
                                                  Random.Range(1.8f, 2.2f));
    }
}
