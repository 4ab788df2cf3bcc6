/*
 * Moves a Rigidbody player on the X axis only. Each frame the horizontal velocity comes from the
 * raw Horizontal axis times playerSpeed, Y is kept and Z is forced to zero, and space jumps.
 */
using UnityEngine;

public class ddplayer : MonoBehaviour
{
    [SerializeField] private float playerSpeed = 17f;
    [SerializeField] private float jumpPower = 10f;
    private Rigidbody _playerRigidbody;

    void Start()
    {
        _playerRigidbody = GetComponent<Rigidbody>();
    }

    void Update()
    {
        MovePlayer();
        if(Input.GetKeyDown("space")) {
            Jump();
        }
    }

    private void MovePlayer() {
        // The raw axis gives -1, 0 or 1 on keys with no smoothing, so with the default speed the
        // player moves at exactly 17 units per second or stands still.
        float x = Input.GetAxisRaw("Horizontal");
        _playerRigidbody.velocity = new Vector3(x * playerSpeed, _playerRigidbody.velocity.y, 0);
    }

    private void Jump() {
        // Jump replaces the whole velocity, dropping horizontal speed for that frame.
        _playerRigidbody.velocity = new Vector3(0, jumpPower, 0);
    }
}
