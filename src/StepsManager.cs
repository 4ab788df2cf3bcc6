using UnityEngine;

/// <summary>
/// Holds the footstep sound; while isOn is false the steps are muted.
/// </summary>
public class StepsManager : MonoBehaviour
{
    public AudioSource steps;
    public bool isOn;

    void Update()
    {
        steps.mute = !isOn;
    }
}
