/*
 * At random intervals of 0.1 to 1 seconds, gives the attached Light a random color and a random
 * rotation; the coroutine restarts itself, so this repeats for the object's lifetime.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class lightrandom : MonoBehaviour
{
     void Start()
    {
        StartCoroutine(ChangeLight());
    }

    // Update is called once per frame
    void Update()
    {
       
    }

       private IEnumerator ChangeLight() {
         yield return new WaitForSeconds(Random.Range(0.1f, 1f));
         // Each color channel is drawn from 0 to 40, far beyond the usual 0 to 1 range.
         GetComponent<Light>().color = new Color(Random.Range(0f, 40f), Random.Range(0f, 40f), Random.Range(0f, 40f));
         transform.rotation = Quaternion.Euler(Random.Range(0f, 360f), Random.Range(0f, 360f), Random.Range(0f, 360f));
         StartCoroutine(ChangeLight());
    }
}
