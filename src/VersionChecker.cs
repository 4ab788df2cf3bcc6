/*
 * After a 1.5-second delay, downloads the text at versionURL with the legacy WWW class and loads
 * the UpdateEM scene if it differs from versionA.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class VersionChecker : MonoBehaviour
{
    public string versionA;
    public string versionURL = "https://updates.example/lmo/version.txt";
    void Start()
    {
        StartCoroutine(VersionCheck());
    }

    // Update is called once per frame
    void Update()
    {
        
    }

       private IEnumerator VersionCheck() {
        yield return new WaitForSeconds(1.5f);
        WWW www = new WWW(versionURL);
        yield return www;
        // The comparison is exact, so any extra whitespace or line ending in the downloaded text
        // counts as a mismatch.
        if(www.text != versionA) {
        SceneManager.LoadScene("UpdateEM");
        }
    }
}
