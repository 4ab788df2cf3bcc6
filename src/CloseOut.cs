/*
 * Holds a coroutine that waits seven seconds and then quits the application.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CloseOut : MonoBehaviour
{
    private IEnumerator CloseOutC() {
        yield return new WaitForSeconds(7f);
        Application.Quit();
    }
}
