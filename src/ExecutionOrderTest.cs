/*
 * Logs from Start, a nested coroutine, Update and LateUpdate so the console shows the order Unity
 * runs them across frames.
 */
using UnityEngine;
using System.Collections;

public class ExecutionOrderTest : MonoBehaviour
{
    private IEnumerator TestCoroutine()
    {
        Debug.Log("TestCoroutine 1");
        yield return null;
        Debug.Log("TestCoroutine 2");
    }

    /// <summary>
    /// Start returns IEnumerator, so Unity runs it as a coroutine; TestCoroutine runs up to its
    /// first yield at once, logging before "Start 1".
    /// </summary>
    IEnumerator Start()
    {
        StartCoroutine(TestCoroutine());
        Debug.Log("Start 1");
        yield return null;
        Debug.Log("Start 2");
    }

    int updatecount = 0;

    void Update()
    {
        // Only the first two frames log.
        if (updatecount < 2)
        {
            updatecount++;
            Debug.Log("Update");
        }
    }

    int lateupdatecount = 0;
    void LateUpdate()
    {
        if (lateupdatecount < 2)
        {
            lateupdatecount++;
            Debug.Log("LateUpdate");
        }
    }
}
