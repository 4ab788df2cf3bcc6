using UnityEngine;
using Normal.Realtime;
using UnityEngine.SceneManagement;
using TMPro;

/// <summary>
/// Spawns the local player on connect and reloads the scene on disconnect.
/// </summary>
public class PlayerManager : MonoBehaviour
{
    private Realtime _realtime;

    void Awake()
    {
         _realtime = GetComponent<Realtime>();
         _realtime.didConnectToRoom += DidConnectToRoom;
         _realtime.didDisconnectFromRoom += DidDisconnectFromRoom;
    }

    public AudioSource Scherlock;
    public GameObject startMenuCamera;

    public void Start() {
        // Keeps the manager alive through scene loads; on disconnect it goes, as the reload brings
        // a new one.
        DontDestroyOnLoad(gameObject);
    }
    
    void DidConnectToRoom(Realtime realtime)
    {
        // The three true flags are ownership, takeover prevention and destroy when the owner
        // leaves.
        GameObject myObject = Realtime.Instantiate("Player Object",  // Prefab name is a string, must be in Resources folder
        true,
        true,
        true,
        realtime
        );
        // Name comes from the playernameHolder on the object tagged RealtimeComponent; it is set
        // locally and also pushed into the synced model.
        myObject.GetComponentInChildren<TextMeshPro>().text = GameObject.FindGameObjectWithTag("RealtimeComponent").GetComponent<playernameHolder>().name;
        myObject.GetComponent<PT_Script>().SetPlayername(GameObject.FindGameObjectWithTag("RealtimeComponent").GetComponent<playernameHolder>().name);

        Destroy(Scherlock);
        startMenuCamera.SetActive(false);
    }

    private void DidDisconnectFromRoom(Realtime realtime) 
    {
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
        // Reloading the active scene returns to the start state with the cursor freed.
        Destroy(gameObject);
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }
}
