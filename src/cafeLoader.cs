/*
 * Starts a minigame. When a Player-tagged object enters this trigger, it disables the registered
 * player's movement and loads the Super Gario scene on top of the current one. Once that scene is
 * no longer loaded and at least one second has passed, Update turns movement back on.
 * PlayerController supplies the player through SetPlayer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Normal.Realtime;

public class cafeLoader : MonoBehaviour
{
    public bool hasStarted;
    public bool isAbleToStop;
    public GameObject player;
    public GameObject lobby;

    public void SetPlayer(GameObject p){
        player = p;
    }

    void OnTriggerEnter(Collider other) {
        if (other.gameObject.tag == "Player" && !hasStarted)
        {
            player.GetComponent<PlayerController>().enabled = false;
            player.GetComponent<CharacterController>().enabled = false;
            isAbleToStop = false;
            // The one-second wait stops Update from re-enabling movement in the frames before the
            // added scene reports that it is loaded.
            StartCoroutine(isAbleToStopC());
            hasStarted = true;
            SceneManager.LoadScene("Super Gario", LoadSceneMode.Additive);
        }
    }
    
    void OnTriggerExit(Collider other) {
        // Any object leaving the trigger resets hasStarted, whatever its tag.
        hasStarted = false;
    }

    void Update() {
        if(SceneManager.GetSceneByName("Super Gario").isLoaded == false) {
            if(hasStarted == true) {
                if(isAbleToStop == true) {
                player.GetComponent<PlayerController>().enabled = true;
                player.GetComponent<CharacterController>().enabled = true;
                }
            }
        }        
    }

    private IEnumerator isAbleToStopC() {
        yield return new WaitForSeconds(1f);
        isAbleToStop = true;
    }
}
