/*
 * Unloads the Super Gario scene while the assigned player is inside a fixed box: x between 0.25
 * and 1.6 and y between 493.79 and 496.13.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class cafescript : MonoBehaviour
{
    public GameObject player;
    public void Update() {
        if (player.transform.position.x > 0.25f && player.transform.position.x < 1.6f && player.transform.position.y > 493.79f && player.transform.position.y < 496.13f)
        {
         SceneManager.UnloadScene("Super Gario");
        }
    }
}
