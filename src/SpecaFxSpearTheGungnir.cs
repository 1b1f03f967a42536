/*
 * A spear effect that waits 1.2 seconds, then flies forward for 0.3 seconds while spinning its
 * trail. It lingers another 1.5 seconds before it is destroyed.
 */
using UnityEngine;
using System.Collections;

public class SpecaFxSpearTheGungnir : MonoBehaviour
{
    public Transform trail;

    private bool alive;
    private float speed = 100.0f;

    private IEnumerator Start()
    {
        yield return new WaitForSeconds(1.2f);
        alive = true;
        yield return new WaitForSeconds(0.3f);
        alive = false;
        yield return new WaitForSeconds(1.5f);
        Destroy(gameObject);
    }

    private void Update()
    {
        if (alive)
        {
            // Speed drops by 100 per second while the spear flies, so over 0.3 seconds it falls
            // from 100 to about 70.
            transform.Translate(Vector3.forward * (speed -= (100.0f * Time.deltaTime)) * Time.deltaTime);
            trail.localRotation = Quaternion.AngleAxis(720.0f * Time.realtimeSinceStartup, Vector3.forward);
        }
    }
}
