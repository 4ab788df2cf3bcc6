/*
 * When a Player-tagged object enters the trigger, teleports the object found by the Player tag to
 * knobl and turns it 180 degrees. Its CharacterController is off during the move so the controller
 * cannot override the new position.
 */
using UnityEngine;

public class portalScript : MonoBehaviour
{
    public Vector3 knobl;
    void OnTriggerEnter(Collider other) {
        if (other.gameObject.tag == "Player")
        {
            GameObject.FindGameObjectWithTag("Player").GetComponent<CharacterController>().enabled = false;
            GameObject.FindGameObjectWithTag("Player").transform.Rotate(0f, 180f, 0f);
            GameObject.FindGameObjectWithTag("Player").transform.position = knobl;
            GameObject.FindGameObjectWithTag("Player").GetComponent<CharacterController>().enabled = true;
        }
    }
}
