/*
 * Explodes the assigned exploder object 1.9 seconds after start, then destroys itself a second
 * later.
 */
using UnityEngine;
using System.Collections;

public class SpecaFxTenchiKaibyaku : MonoBehaviour
{
    public Exploder.ExploderObject exploder;

    private IEnumerator Start()
    {
        yield return new WaitForSeconds(1.9f);
        exploder.Explode();
        yield return new WaitForSeconds(1.0f);
        Destroy(gameObject);
    }
}
