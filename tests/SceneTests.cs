/*
 * Runs whole scene behaviours through the frame loop: the launcher and ragdolls, the cat, the
 * timed quit, the version check, the loudness sprite, the coffee machine's minigame with its goal
 * and controls, the disco light, the name tag and the portal. Tests that need a player call Join
 * first; the rest work on the objects already in the scene.
 */
using System.Linq;
using Normal.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SceneTests : World
{
    [Fact]
    public void The_launcher_is_picked_up_fires_a_ragdoll_and_is_dropped()
    {
        var copies = new System.Collections.Generic.List<GameObject>();
        // Replaces the ragdoll prefab factory so every spawned copy is recorded and can be checked
        // for destruction later.
        Realtime.prefabs["Ragdoll Body"] = () => { copies.Add(Game.RagdollBody()); return copies[^1]; };
        var player = Join();
        OtherPlayer("SamplePlayer");
        var launcher = Find<EricLauncherScript>("Launcher");
        player.characterController.isGrounded = true;
        Trigger("Launcher", "OnTriggerEnter", player.characterController);
        Input.Click(0);
        Host.Frame();
        // Picking up sets the launcher's owner ID to 0, makes it kinematic and turns its collider
        // off.
        Assert.Equal((true, 0), (launcher.hasInHand, launcher.GetComponent<RealtimeTransform>().ownerIDInHierarchy));
        Assert.True(launcher.GetComponent<Rigidbody>().isKinematic && !launcher.GetComponent<CapsuleCollider>().enabled);
        Frames(0.5f);
        Near(player.playerCamera.transform.GetChild(0).position, launcher.transform.position);
        var muzzle = launcher.transform.GetChild(2).position;
        Input.Click(0);
        Host.Frame();
        var ragdoll = GameObject.Find("Ragdoll Body");
        Near(muzzle, ragdoll.transform.position);
        // The shot spawns the ragdoll at the muzzle, the launcher's third child, and the body of
        // its first grandchild flies along the camera's forward at 800.
        Near(player.playerCamera.transform.forward * 800, ragdoll.transform.GetChild(0).GetChild(0).GetComponent<Rigidbody>().velocity);
        Frames(15);
        // The implicit bool is false for destroyed objects, so after 15 s every ragdoll copy has
        // been removed.
        Assert.Equal(new[] { false, false }, copies.Select(copy => (bool)copy));
        Input.Click(1);
        Host.Frame();
        // The right button drops it, handing it back to physics.
        Assert.False(launcher.hasInHand || launcher.GetComponent<Rigidbody>().isKinematic);
    }

    [Fact]
    public void A_ragdoll_requests_ownership_of_its_parts()
    {
        Join();
        var body = Realtime.Instantiate("Ragdoll Body", Vector3.zero, Quaternion.identity, new Realtime.InstantiateOptions());
        Host.Frame();
        Assert.All(body.GetComponent<ragdollOwnershipment>().myObjects, part => Assert.Equal(0, part.ownerIDInHierarchy));
    }

    [Fact]
    public void The_cat_meows_while_a_player_is_inside()
    {
        var player = Join();
        var meow = Find<BlehCatScript>("Cat").meow;
        Trigger("Cat", "OnTriggerEnter", player.characterController);
        Assert.True(meow.isPlaying);
        Trigger("Cat", "OnTriggerExit", player.characterController);
        Assert.False(meow.isPlaying);
    }

    [Fact]
    public void The_application_quits_seven_seconds_after_the_close_out()
    {
        Find<CloseOut>("Close Out").StartCoroutine("CloseOutC");
        Frames(6.9f);
        // At 6.9 s the application still runs; 0.2 s more passes the seven-second mark and Frame
        // returns false.
        Assert.True(Host.Frame());
        Frames(0.2f);
        Assert.False(Host.Frame());
    }

    [Fact]
    public void Only_the_exact_version_keeps_the_lobby()
    {
        // Starting and stopping a listener yields a port with nothing on it, so that case fails to
        // download.
        var closed = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        closed.Start();
        closed.Stop();
        foreach (var (url, version, scene) in new[] { (server.url, Game.version, "Lobby"), (server.url, "1.0 ", "UpdateEM"), ($"http://127.0.0.1:{((System.Net.IPEndPoint)closed.LocalEndpoint).Port}/", Game.version, "UpdateEM") })
        {
            SceneManager.LoadScene("Lobby");
            var checker = Find<VersionChecker>("Version Checker");
            (checker.versionURL, checker.versionA) = (url, version);
            // The lobby stays until at least 1.4 s and the verdict lands before 1.6 s; a trailing
            // space in the version already counts as a mismatch.
            Frames(1.4f);
            Assert.Equal("Lobby", SceneManager.GetActiveScene().name);
            Frames(0.2f);
            Assert.Equal(scene, SceneManager.GetActiveScene().name);
        }
    }

    [Fact]
    public void The_sprite_follows_the_loudness_at_the_playhead()
    {
        var loudness = Find<audloudness>("Loudness Sprite");
        Frames(0.1f);
        Assert.Same(loudness.sprite1, loudness.mat.sprite);
        // Moving the playhead to sample 1024 puts the measured loudness at 0.02, enough to show
        // sprite2.
        loudness.audioSource.timeSamples = 1024;
        Frames(0.1f);
        Assert.Equal(0.02f, loudness.clipLoudness, 5);
        Assert.Same(loudness.sprite2, loudness.mat.sprite);
    }

    [Fact]
    public void The_coffee_machine_freezes_the_player_until_the_minigame_is_gone()
    {
        var player = Join();
        Trigger("CoffeMachine", "OnTriggerEnter", player.characterController);
        Assert.False(player.enabled || player.characterController.enabled);
        Assert.True(SceneManager.GetSceneByName("Super Gario").isLoaded);
        Frames(1.1f);
        Assert.False(player.enabled);
        SceneManager.UnloadScene("Super Gario");
        Host.Frame();
        Assert.True(player.enabled && player.characterController.enabled);
    }

    [Fact]
    public void Reaching_the_goal_unloads_the_minigame()
    {
        SceneManager.LoadScene("Super Gario", LoadSceneMode.Additive);
        var gario = GameObject.Find("Gario");
        Input.held.Add(KeyCode.D);
        Frames(0.1f);
        Assert.True(SceneManager.GetSceneByName("Super Gario").isLoaded);
        Frames(0.2f);
        // Holding D reaches the goal between 0.1 and 0.3 s, and Gario is destroyed one frame after
        // the unload.
        Assert.False(SceneManager.GetSceneByName("Super Gario").isLoaded);
        Host.Frame();
        Assert.False(gario);
    }

    [Fact]
    public void The_minigame_player_runs_and_jumps()
    {
        SceneManager.LoadScene("Super Gario", LoadSceneMode.Additive);
        var body = Find<Rigidbody>("Gario");
        Host.Frame();
        body.velocity = new Vector3(0, -3, 0);
        Input.held.Add(KeyCode.A);
        Host.Frame();
        // A sets x to -17 and keeps the falling y; a press of Space then gives (0, 10, 0), and
        // holding it without a new press leaves y alone.
        Near(new Vector3(-17, -3, 0), body.velocity);
        Input.held.Add(KeyCode.Space);
        Input.Press(KeyCode.Space);
        Host.Frame();
        Near(new Vector3(0, 10, 0), body.velocity);
        body.velocity = new Vector3(0, -3, 0);
        Host.Frame();
        Assert.Equal(-3, body.velocity.y);
    }

    [Fact]
    public void The_disco_light_keeps_changing_colour_and_rotation()
    {
        var light = Find<Light>("Disco Light");
        Frames(1.1f);
        var (color, forward) = (light.color, light.transform.forward);
        // After a second the colour has a red part between 0 and 40, and the light has turned away
        // from its start.
        Assert.True(color.r > 0 && color.r <= 40 && color.g <= 40 && color.b <= 40);
        Assert.NotEqual(Vector3.forward, forward);
        Frames(2.1f);
        Assert.NotEqual((color.r, forward), (light.color.r, light.transform.forward));
    }

    [Fact]
    public void The_name_tag_turns_away_from_the_main_camera()
    {
        GameObject.Find("Start Menu Camera").SetActive(false);
        var tag = Game.PlayerObject().GetComponentInChildren<nameTagStyleScript>().transform;
        Host.Frame();
        // With no camera tagged MainCamera the tag keeps facing +z; a camera at x 5 turns it to
        // face -x, away from the camera.
        Near(Vector3.forward, tag.forward);
        var camera = new GameObject("Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        camera.transform.position = new Vector3(5, 2.2f, 0);
        Host.Frame();
        Near(new Vector3(-1, 0, 0), tag.forward);
    }

    [Fact]
    public void The_portal_turns_the_player_and_moves_it_to_knobl()
    {
        var player = Join();
        Trigger("Portal", "OnTriggerEnter", player.characterController);
        Near(Find<portalScript>("Portal").knobl, player.transform.position);
        // The portal places the player at knobl facing -z and leaves the character controller on.
        Near(new Vector3(0, 0, -1), player.transform.forward);
        Assert.True(player.characterController.enabled);
    }
}
