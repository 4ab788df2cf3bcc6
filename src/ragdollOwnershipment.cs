/*
 * On start, requests network ownership of every listed RealtimeTransform for this client.
 */
using System.Collections.Generic;
using UnityEngine;
using Normal.Realtime;

public class ragdollOwnershipment : MonoBehaviour
{
    public List<RealtimeTransform> myObjects;

    void Start()
    {
        foreach(RealtimeTransform item in myObjects) {
            item.RequestOwnership();
        }
    }
}
