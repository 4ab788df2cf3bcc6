/*
 * Drives a joined local player through World's helpers and checks what the player scripts change:
 * name tag, camera and cursor on joining, movement and look from keys and mouse, the reset after a
 * fall, knockout ragdoll timing, the copy another client sees, and quality cycling. Each test sets
 * input or state, runs frames with Host.Frame or Frames, then asserts.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PlayerTests : World
{
    [Fact]
    public void Joining_spawns_the_named_player_and_hides_the_menu()
    {
        var music = Find<AudioSource>("Menu Music");
        var menuCamera = GameObject.Find("Start Menu Camera");
        var player = Join();
        Assert.Equal(("Eric", "Eric"), (player.playernametag.text, player.pt._playername));
        Assert.False(player.mask.activeSelf);
        // The implicit bool conversion is false once the source is destroyed, so the menu music is
        // gone after joining.
        Assert.False(music);
        Assert.False(menuCamera.activeSelf);
    }

    [Fact]
    public void Leaving_frees_the_cursor_and_reloads_the_scene_with_one_manager()
    {
        var player = Join();
        var cat = GameObject.Find("Cat");
        realtime.Disconnect();
        Host.Frame();
        Assert.Equal((CursorLockMode.None, true), (Cursor.lockState, Cursor.visible));
        // All three objects were destroyed by the reload; the Find calls then see the new scene's
        // Realtime and Cat.
        Assert.False(player.gameObject || cat || realtime.gameObject);
        Assert.True(GameObject.Find("Realtime") && GameObject.Find("Cat"));
    }

    [Fact]
    public void The_local_player_takes_the_camera_tags_layer_and_cursor()
    {
        var player = Join();
        Assert.True(player.playerCamera.GetComponent<AudioListener>().enabled);
        Assert.Equal((1f, "Player", "MainCamera"), (player.playerCamera.depth, player.tag, player.playerCamera.tag));
        Assert.Same(player.gameObject, Find<cafeLoader>("CoffeMachine").player);
        Assert.Same(player.anim2, player.anim.runtimeAnimatorController);
        Assert.Equal(6, player.playerCamera.transform.GetChild(0).gameObject.layer);
        Assert.Equal((CursorLockMode.Locked, false), (Cursor.lockState, Cursor.visible));
    }

    [Fact]
    public void Keys_and_mouse_move_turn_and_animate_the_player()
    {
        var player = Join();
        player.characterController.isGrounded = true;
        Input.held.Add(KeyCode.W);
        Frames(1);
        // One second of walking lands near z 7.5, the same speed the remote copy reports as
        // _zvelocity.
        Assert.InRange(player.transform.position.z, 7.3f, 7.7f);
        Assert.Equal((1, true), (player.playerMoveMode, player.anim.GetBool("isWalking")));
        Assert.InRange(player.playerCamera.fieldOfView, 77, 78);
        Input.held.Add(KeyCode.LeftShift);
        Frames(1);
        // After a second of running on top of that, z near 19 means about 11.5 more units were
        // covered at the run pace.
        Assert.InRange(player.transform.position.z, 18.6f, 19.4f);
        Assert.Equal((2, true), (player.playerMoveMode, player.anim.GetBool("isRunning")));
        Input.held.Clear();
        Input.held.Add(KeyCode.Space);
        Host.Frame();
        player.characterController.isGrounded = false;
        float y = player.transform.position.y;
        Frames(0.1f);
        // Once airborne the player rises, the footsteps are muted and the move mode drops to 0.
        Assert.True(player.transform.position.y > y && player.stepsManager.steps.mute);
        Assert.Equal((0, false), (player.playerMoveMode, player.anim.GetBool("isRunning")));
        Input.mouseX = 45;
        Input.mouseY = -100;
        Host.Frame();
        // These mouse deltas turn the body a quarter turn to +x and pitch the camera 45 degrees
        // down, since sin 45° ≈ 0.707.
        Near(new Vector3(1, 0, 0), player.transform.forward);
        Assert.Equal(-0.707f, player.playerCamera.transform.forward.y, 2);
        Near(player.playerCamera.transform.rotation * Quaternion.Euler(0, 90, -90) * Vector3.forward, player.head.forward);
    }

    [Fact]
    public void Falling_below_the_day_or_night_height_resets_the_player()
    {
        var player = Join();
        player.transform.position = new Vector3(3, -46, 0);
        Host.Frame();
        // In day mode a fall to y -46 puts the player back at (0, 10, 0) and resets the field of
        // view to 100.
        Near(new Vector3(0, 10, 0), player.transform.position);
        Assert.Equal(100, player.playerCamera.fieldOfView);
        Find<TNZScript>("TNZScript").dayMode = "night";
        player.transform.position = new Vector3(3, -60, 0);
        Host.Frame();
        // At night -60 is still above the limit, so the player keeps falling; -71 is below it and
        // resets.
        Assert.True(player.transform.position.y < -60);
        player.transform.position = new Vector3(3, -71, 0);
        Host.Frame();
        Near(new Vector3(0, 10, 0), player.transform.position);
    }

    [Fact]
    public void The_name_move_mode_and_velocity_arrive_in_the_other_clients_copy()
    {
        var player = Join();
        OtherPlayer("SamplePlayer");
        var mirror = Game.players.First(p => p != player && p.realtimeView.owner == player.realtimeView.owner).pt;
        player.characterController.isGrounded = true;
        Input.held.Add(KeyCode.W);
        Frames(0.1f);
        Assert.Equal(("Eric", 1, 0f), (mirror._playername, mirror._playermovemode, mirror._zvelocity));
        Frames(0.2f);
        Assert.Equal(7.5f, mirror._zvelocity, 3);
    }

    [Fact]
    public void A_remote_copy_animates_from_the_model_and_shows_the_owners_name()
    {
        Join();
        var other = OtherPlayer("samplePLAYER");
        var remote = Game.players.First(p => p.gameObject.activeSelf && !p.realtimeView.isOwnedLocallyInHierarchy);
        other.SetPlayermovemode(2);
        Input.held.Add(KeyCode.W);
        Frames(0.1f);
        Assert.Equal((2, true, false), (remote.playerMoveMode, remote.anim.GetBool("isRunning"), remote.anim.GetBool("isWalking")));
        Assert.Equal(0, remote.transform.position.z);
        Assert.Equal("samplePLAYER", remote.playernametag.text);
        Assert.True(remote.mask.activeSelf);
    }

    [Fact]
    public void A_knockout_shows_the_ragdoll_for_five_seconds()
    {
        var player = Join();
        player.pt._isknocked = true;
        Host.Frame();
        Assert.True(player.ragModel.activeSelf && !player.normModel.activeSelf);
        Assert.True(player.objectsToRequestOwnership[0].GetComponent<Normal.Realtime.RealtimeTransform>().enabled);
        Frames(4.8f);
        // Still knocked out at 4.8 s; by 5.1 s the normal model is back and _isknocked has been
        // cleared.
        Assert.True(player.ragModel.activeSelf);
        Frames(0.3f);
        Assert.True(player.normModel.activeSelf && !player.ragModel.activeSelf && !player.pt._isknocked);
        player.pt._isknocked = true;
        Frames(1);
        Assert.True(player.ragModel.activeSelf);
    }

    [Fact]
    public void Q_cycles_the_quality_level()
    {
        Join();
        // The Select is lazy: each press and frame happens only as Assert.Equal enumerates the
        // sequence, so the levels read 1, 2, then wrap to 0.
        var levels = Enumerable.Range(0, 3).Select(_ => { Input.Press(KeyCode.Q); Host.Frame(); return QualitySettings.GetQualityLevel(); });
        Assert.Equal(new[] { 1, 2, 0 }, levels);
    }
}
