/*
 * A networked launcher that a player picks up and fires ragdolls from. While a Player-tagged
 * object is in its trigger, left click takes network ownership and holds it in front of the
 * camera. A later left click while it is held also spawns a networked ragdoll and pushes it along
 * the camera's forward direction. Right click drops it, and so does losing ownership to another
 * client. With no owner it is parked at a fixed spot, and it is sent back there if it falls below
 * y -100.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Normal.Realtime;

public class EricLauncherScript : MonoBehaviour
{
    private bool canSchies = true;
    public bool isPickupable;
    public bool hasInHand;
    public GameObject ragdollObject;
    public Realtime realtime;

    void Awake()
    {
      hasInHand = false;
      isPickupable = false;
    }

    void OnTriggerEnter(Collider other) {
      if (other.gameObject.tag == "Player")
      {
      isPickupable = true;
      }
    }

    void OnTriggerExit(Collider other) {
      if (other.gameObject.tag == "Player")
      {
       isPickupable = false;
      }
    }

    void Update()
    {
        if (Camera.main == null)
        {
            return;
        }
        // The first left click in range only picks the launcher up; a later one, with hasInHand
        // already true, fires and then runs the same pickup steps again.
        if(Input.GetMouseButtonDown(0) && isPickupable) {
            if(hasInHand)
            {
                if(canSchies == true)
                {
                Realtime.InstantiateOptions options = new Realtime.InstantiateOptions();
                options.ownedByClient = true;
                options.preventOwnershipTakeover = true;
                options.destroyWhenOwnerLeaves = true;
                // The ragdoll spawns at the launcher's third child with the launcher's rotation;
                // the options make this client its owner and remove it if this client leaves.
                GameObject ragdoll = Realtime.Instantiate("Ragdoll Body", transform.GetChild(2).transform.position, transform.rotation, options);  
                // The push goes to the Rigidbody on the ragdoll's first child's first child,
                // scaled by the camera's unit forward vector.
                ragdoll.transform.GetChild(0).transform.GetChild(0).GetComponent<Rigidbody>().AddForce(Camera.main.transform.forward * 40000f);
                // After 15 seconds the ragdoll is destroyed on every client.
                StartCoroutine(destroyer(ragdoll));
                StartCoroutine(timeouter());
                canSchies = false;
                }
            }
            // Clearing and then requesting ownership makes this client the owner of the launcher's
            // transform, so its held position is what other clients see.
            GetComponent<RealtimeTransform>().ClearOwnership();
            GetComponent<RealtimeTransform>().RequestOwnership();
            hasInHand = true;
            canSchies = true;
        }
        if(Input.GetMouseButtonDown(1) && isPickupable) {
            hasInHand = false;
        }

        // While held, the collider is off and the body is kinematic so physics cannot pull it
        // away; each frame it moves halfway toward the camera's first child.
        if(hasInHand) {        
            gameObject.GetComponent<CapsuleCollider>().enabled = false;
            gameObject.GetComponent<Rigidbody>().isKinematic = true;
            transform.position = Vector3.Lerp(transform.position, Camera.main.transform.GetChild(0).transform.position, .5f);
            transform.rotation = Quaternion.Lerp(transform.rotation, Camera.main.transform.GetChild(0).transform.rotation, .5f);
        }
        else {
            gameObject.GetComponent<CapsuleCollider>().enabled = true;
            gameObject.GetComponent<Rigidbody>().isKinematic = false;
        }

        // Once another client owns the launcher, this copy lets go of it.
        if(GetComponent<RealtimeTransform>().isOwnedLocallyInHierarchy == false) {
            hasInHand = false;
        }

        // An owner ID of -1 means no client owns it, so every frame it is held at a fixed position
        // and rotation.
        if(GetComponent<RealtimeTransform>().ownerIDInHierarchy == -1) {
            transform.position = new Vector3(-7.46f, -57.606f, 10016.17f);
            transform.rotation = Quaternion.Euler(-90f, 0, 0);
        }

        if(transform.position.y <= -100f) {
            transform.position = new Vector3(-7.46f, -57.606f, 10016.17f);
        }
    }

    /// <summary>
    /// Yielding a plain float waits a single frame, because Unity treats any value other than a
    /// yield instruction as a one-frame wait.
    /// </summary>
    private IEnumerator timeouter() {
        yield return .05f;
        canSchies = true;
    }

    private IEnumerator destroyer(GameObject ragdoll) {
        yield return new WaitForSeconds(15f);
        Realtime.Destroy(ragdoll);
    }
}
