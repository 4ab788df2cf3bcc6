/*
 * Drives a networked first-person player. Update runs LocalUpdate on the client that owns the
 * player's RealtimeView and calls LocalStart once, straight after the first LocalUpdate. Other
 * clients instead copy the move mode published through PT_Script into the animator. LocalUpdate
 * turns keyboard and mouse into CharacterController motion, camera look, field of view and
 * animation. It also publishes the move mode and delayed velocities to PT_Script, starts the
 * ragdoll knockout and cycles quality on Q. StartKnockout swaps in the ragdoll model for five
 * seconds, then clears PT_Script's knock flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Normal.Realtime;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(CharacterController))]
public class PlayerController : MonoBehaviour
{
    public Camera playerCamera;
    public RealtimeView realtimeView;
    public List<GameObject> objectsToRequestOwnership;

    public float walkingSpeed = 7.5f;
    public float runningSpeed = 11.5f;
    public float jumpSpeed = 8.0f;
    public float gravity = 20.0f;
    public float lookSpeed = 2f;
    public float lookXLimit = 45f;

    public Animator anim;
    public RuntimeAnimatorController anim2;

    public Transform head;
    public PT_Script pt;
    public bool dynamicFOV;
    public TMP_Text playernametag;
    public GameObject mask;
    public StepsManager stepsManager;

    public GameObject normModel;
    public GameObject ragModel;

    private bool isGrounded1 = false;
    private bool isGrounded2 = false;
    private Rigidbody rbo;
    /// <summary>
    /// 0 is idle, 1 is walking on any WASD key, and 2 is running with Left Shift plus a WASD key;
    /// remote copies read it from PT_Script.
    /// </summary>
    public int playerMoveMode = 0;

    Vector3 moveDirection = Vector3.zero;
    [HideInInspector]
    public bool canMove = true;

    public bool hasReset;

    public CharacterController characterController;
    float rotationX = 0;

    /// <summary>
    /// Marks this copy as the local player. It enables the audio listener, raises the camera depth
    /// and tags it MainCamera, so Camera.main elsewhere resolves to it. The Player tag lets
    /// triggers such as cafeLoader and portalScript react. It also registers with the
    /// CoffeMachine's cafeLoader, requests ownership of its own transform and each listed object,
    /// puts the whole hierarchy on layer 6 and locks the cursor.
    /// </summary>
    private void LocalStart() {
        playerCamera.GetComponent<AudioListener>().enabled = true;
        playerCamera.depth = 1;
        gameObject.tag = "Player";
        playerCamera.gameObject.tag = "MainCamera";
        GameObject.Find("CoffeMachine").GetComponent<cafeLoader>().SetPlayer(gameObject);
        GetComponent<RealtimeTransform>().RequestOwnership();
        foreach(GameObject item in objectsToRequestOwnership) {
            item.GetComponent<RealtimeTransform>().RequestOwnership();
        }
        anim.runtimeAnimatorController = anim2;
        characterController = GetComponent<CharacterController>();
        SetGameLayerRecursive(gameObject, 6);
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    /// <summary>
    /// Makes sure LocalStart runs only once per local player.
    /// </summary>
    bool ranStart;

    void Update()
    {
        // A name tag containing "sampleplayer" in any letter case turns the mask on; nothing here
        // turns it off again.
        if(playernametag.text.ToLower().Contains("sampleplayer")) {
            mask.SetActive(true);
        }
        if(realtimeView.isOwnedLocallyInHierarchy) {
            LocalUpdate();
            if (ranStart == false)
            {
            LocalStart();
            ranStart = true;
            }
        }
        else if (!realtimeView.isOwnedLocallyInHierarchy) {
            // Remote copies set the walk and run animator flags from the mode the owner published:
            // 1 walks, 2 runs, anything else is idle.
            playerMoveMode = pt._playermovemode;
            
        if(playerMoveMode == 1) {
        anim.SetBool("isWalking", true);
        anim.SetBool("isRunning", false);
        }
        else if(playerMoveMode == 2) {
        anim.SetBool("isWalking", false);
        anim.SetBool("isRunning", true);
        }
        else {
        anim.SetBool("isWalking", false);
        anim.SetBool("isRunning", false);
        }
        }
        
    }

    private void LocalUpdate() {
            Vector3 forward = transform.TransformDirection(Vector3.forward);
            Vector3 right = transform.TransformDirection(Vector3.right);

            // Shift alone picks the running speed, while move mode 2 also needs a movement key.
            bool isRunning = Input.GetKey(KeyCode.LeftShift);
            if(canMove == true && (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.D))) {
                playerMoveMode = 1;
            }
            else {
                playerMoveMode = 0;
            }
            if(canMove == true)
            {
            if(Input.GetKey(KeyCode.LeftShift)) {
                if(Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.D)) {
                playerMoveMode = 2;
                }
                }
            }
            float curSpeedX = canMove ? (isRunning ? runningSpeed : walkingSpeed) * Input.GetAxis("Vertical") : 0;
            float curSpeedY = canMove ? (isRunning ? runningSpeed : walkingSpeed) * Input.GetAxis("Horizontal") : 0;
            // Only the vertical part of moveDirection carries over between frames; the horizontal
            // part is rebuilt from input each frame.
            float movementDirectionY = moveDirection.y;
            moveDirection = (forward * curSpeedX) + (right * curSpeedY);

            if (Input.GetButton("Jump") && canMove && characterController.isGrounded)
            {
                moveDirection.y = jumpSpeed;
            }
            else
            {
                moveDirection.y = movementDirectionY;
            }

            isGrounded1 = false;
            if (!characterController.isGrounded)
            {
                // Gravity builds up only while airborne: at 20 and 60 fps, y falls by about 0.33
                // per frame. On the ground y keeps its last value, which keeps pressing the
                // controller down.
                moveDirection.y -= gravity * Time.deltaTime;
                stepsManager.isOn = false;
            }
            else
            {
                stepsManager.isOn = true;
            }

            if(isGrounded2 != isGrounded1) {
            isGrounded2 = isGrounded1;
            moveDirection.y = 0;
            }
            
            // Scaling by deltaTime turns the speeds into units per second; for example, walking
            // forward at full Vertical input moves 7.5 units each second.
            characterController.Move(moveDirection * Time.deltaTime);

            if (canMove)
            {
                // Pitch builds up on the camera alone and is clamped to plus or minus lookXLimit
                // (45 by default); yaw turns the whole body.
                rotationX += -Input.GetAxis("Mouse Y") * lookSpeed;
                rotationX = Mathf.Clamp(rotationX, -lookXLimit, lookXLimit);
                playerCamera.transform.localRotation = Quaternion.Euler(rotationX, 0, 0);
                transform.rotation *= Quaternion.Euler(0, Input.GetAxis("Mouse X") * lookSpeed, 0);
            }

            if (playerMoveMode == 0) {
                anim.SetBool("isWalking", false);
                anim.SetBool("isRunning", false);
                // The field of view eases toward 70 when idle, 80 when walking and 90 when
                // running, at rates of 5, 2 and 3 times deltaTime.
                playerCamera.fieldOfView = Mathf.Lerp(playerCamera.fieldOfView, 70f, Time.deltaTime * 5);
            }
            else if (playerMoveMode == 1) {
                anim.SetBool("isWalking", true);
                anim.SetBool("isRunning", false);
                playerCamera.fieldOfView = Mathf.Lerp(playerCamera.fieldOfView, 80f, Time.deltaTime * 2);
            }
            else if (playerMoveMode == 2) {
                anim.SetBool("isWalking", false);
                anim.SetBool("isRunning", true);
                playerCamera.fieldOfView = Mathf.Lerp(playerCamera.fieldOfView, 90f, Time.deltaTime * 3);
            }

            // The fall height that triggers a reset depends on TNZScript's dayMode: below -45 in
            // "day" and below -70 in "night". The controller is off during the teleport because an
            // enabled CharacterController would overwrite a direct position change. The field of
            // view jumps to 100 and then eases back.
            if (transform.position.y < -45 && GameObject.Find("TNZScript").GetComponent<TNZScript>().dayMode == "day"){
            characterController.enabled = false;
            playerCamera.fieldOfView = 100;
            transform.position = new Vector3(0f, 10f, 0f);
            characterController.enabled = true;
            }
            else if (transform.position.y < -70 && GameObject.Find("TNZScript").GetComponent<TNZScript>().dayMode == "night")
            {
            characterController.enabled = false;
            playerCamera.fieldOfView = 100;
            transform.position = new Vector3(0f, 10f, 0f);
            characterController.enabled = true;
            }

            // The head copies the camera's rotation plus a fixed (0, 90, -90) offset.
            head.rotation = playerCamera.transform.rotation;
            head.Rotate(0,90,-90);
            // A new pair of coroutines starts every frame, and each sends the velocity read now,
            // 0.2 seconds later.
            StartCoroutine(PublishVelocityX(characterController.velocity.x));
            StartCoroutine(PublishVelocityZ(characterController.velocity.z));
            pt.SetPlayermovemode(playerMoveMode);

            // A knock flag on PT_Script switches to the ragdoll, unless a knockout already shows it.
            if(GetComponent<PT_Script>()._isknocked == true && ragModel.activeSelf == false) {
                StartKnockout();
            }


            // Q cycles quality levels 0, 1, 2 and back to 0; each return ends LocalUpdate for that
            // frame, and any other level is left as it is.
            if (Input.GetKeyDown(KeyCode.Q))
            {
                if (QualitySettings.GetQualityLevel() == 0)
                {
                    QualitySettings.SetQualityLevel(1, true);
                    return;
                }
                else if (QualitySettings.GetQualityLevel() == 1)
                {
                    QualitySettings.SetQualityLevel(2, true);
                    return;
                }
                else if (QualitySettings.GetQualityLevel() == 2)
                {
                    QualitySettings.SetQualityLevel(0, true);
                    return;
                }
            }
    }

    /// <summary>
    /// GetComponentInChildren also returns the child's own Transform, so the null check always
    /// passes and the recursion reaches every descendant.
    /// </summary>
    void SetGameLayerRecursive(GameObject _go, int _layer)
    {
        _go.layer = _layer;
        foreach (Transform child in _go.transform)
        {
            child.gameObject.layer = _layer;
            Transform _HasChildren = child.GetComponentInChildren<Transform>();
            if (_HasChildren != null)
                SetGameLayerRecursive(child.gameObject, _layer);
        }
    }

    private IEnumerator PublishVelocityX(float velocityX) {
            yield return new WaitForSeconds(.2f);
            pt.SetVelocityX(velocityX);
    }

    private IEnumerator PublishVelocityZ(float velocityZ) {
            yield return new WaitForSeconds(.2f);
            pt.SetVelocityZ(velocityZ);
    }

    /// <summary>
    /// Hides the normal model, shows the ragdoll and enables the RealtimeTransform on each listed
    /// object so their poses sync; these stay enabled after the knockout ends.
    /// </summary>
    public void StartKnockout() {
      normModel.SetActive(false);
      ragModel.SetActive(true);
      foreach(GameObject item in objectsToRequestOwnership) {
                item.GetComponent<RealtimeTransform>().enabled = true;
            }
      StartCoroutine(Knockout());
    }

    /// <summary>
    /// Clearing _isknocked after the models swap back keeps LocalUpdate from starting a second
    /// knockout straight away.
    /// </summary>
    private IEnumerator Knockout() {
      yield return new WaitForSeconds(5f);
            ragModel.SetActive(false);
            normModel.SetActive(true);
            GetComponent<PT_Script>()._isknocked = false;
    }
}
