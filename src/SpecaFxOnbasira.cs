/*
 * A projectile effect that flies forward 60 units per battle second and is destroyed after 0.2
 * seconds of Unity time.
 */
using UnityEngine;
using System.Collections;

public class SpecaFxOnbasira : MonoBehaviour
{
    private IEnumerator Start()
    {
        yield return new WaitForSeconds(0.2f);

        Destroy(gameObject);
    }

    private void Update()
    {
        transform.Translate(Vector3.forward * BattleTime.deltaTime * 60.0f, Space.Self);
    }
}
