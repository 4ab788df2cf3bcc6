using UnityEngine;

/// <summary>
/// Time of day for the scene, "day" or "night"; PlayerController's fall reset height depends on it.
/// </summary>
public class TNZScript : MonoBehaviour
{
    public string dayMode = "day";
}
