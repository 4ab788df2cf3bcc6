/*
 * Plays the meow sound while an object tagged Player is inside this trigger, and stops it when
 * that object leaves.
 */
using UnityEngine;

public class BlehCatScript : MonoBehaviour
{
    public AudioSource meow;
    void OnTriggerEnter(Collider other) {
        if (other.gameObject.tag == "Player")
        {
            meow.Play();
        }
    }

    void OnTriggerExit(Collider other) {
        if (other.gameObject.tag == "Player")
        {
            meow.Stop();
        }
    }
}
