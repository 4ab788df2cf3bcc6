/*
 * Turns this object toward the main camera each frame, then spins it 180 degrees so its forward
 * axis points away from the camera.
 */
using UnityEngine;

public class nameTagStyleScript : MonoBehaviour
{
    void Update()
    {
        if (Camera.main == null)
        {
            return;
        }
        transform.LookAt(Camera.main.transform);
        transform.Rotate(0, 180, 0);
    }
}
