/*
 * Holds the player name that PlayerManager reads when it spawns the player object.
 */
using UnityEngine;

public class playernameHolder : MonoBehaviour
{
    public string name;
}
