/*
 * Builds and runs a headless session of the game. Register installs builders for the two networked
 * prefabs and for the scenes. Lobby and SuperGario put their scenes together from bare GameObjects
 * and components. Main drives the frame loop: it loads the lobby, connects the lobby's Realtime,
 * then connects a second, inactive Realtime for another game and spawns a player owned by it, so
 * the room holds copies of players from two clients. Main then walks the local player, reads the
 * remote copy, waits for the version check and starts the close-out. Main stops stepping frames
 * only when Host.Frame returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Normal.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The engine's part: the prefabs and scenes that the Unity editor's assets would hold, and a run of
/// the game from the lobby to the close-out.
/// </summary>
public static class Game
{
    /// <summary>
    /// Lobby reads this only while it builds, so a change takes effect only if it is made before
    /// the lobby scene loads.
    /// </summary>
    public static string playerName = "Eric";
    /// <summary>
    /// Passed both to the UpdateServer constructor in Main and to the VersionChecker as versionA.
    /// </summary>
    public static string version = "1.0";
    /// <summary>
    /// Filled in by Main before the lobby loads; Lobby copies whatever value it holds at build
    /// time, null if Main has not run first.
    /// </summary>
    public static string versionURL;
    /// <summary>Every Player Object built, so the host can find the remote copies.</summary>
    public static readonly List<PlayerController> players = new();

    /// <summary>
    /// Must run before any scene load or Realtime.Instantiate, because both look their builders up
    /// by name. Scenes are registered in build order, so Lobby is index 0, Super Gario 1 and
    /// UpdateEM 2. Clearing players drops entries left from an earlier run.
    /// </summary>
    public static void Register()
    {
        players.Clear();
        Realtime.prefabs["Player Object"] = PlayerObject;
        Realtime.prefabs["Ragdoll Body"] = RagdollBody;
        SceneManager.Register("Lobby", Lobby);
        SceneManager.Register("Super Gario", SuperGario);
        // UpdateEM builds nothing of its own; Main takes UpdateEM being the active scene as the
        // outcome of the version check.
        SceneManager.Register("UpdateEM", () => { });
    }

    /// <summary>
    /// Parents first and then sets a world position up units above the parent's current position,
    /// for example a Camera at up 1.6 on a root at the origin sits at (0, 1.6, 0).
    /// </summary>
    static GameObject Child(GameObject parent, string name, float up = 0)
    {
        var child = new GameObject(name);
        child.transform.parent = parent.transform;
        child.transform.position = parent.transform.position + new Vector3(0, up, 0);
        return child;
    }

    /// <summary>
    /// The room calls this once for each client in it, so every client's copy is a separate object
    /// tree, and each copy is added to players.
    /// </summary>
    public static GameObject PlayerObject()
    {
        var root = new GameObject("Player Object");
        var player = root.AddComponent<PlayerController>();
        player.characterController = root.AddComponent<CharacterController>();
        player.pt = root.AddComponent<PT_Script>();
        player.realtimeView = root.AddComponent<RealtimeView>();
        root.AddComponent<RealtimeTransform>();
        player.anim = root.AddComponent<Animator>();
        player.anim2 = new RuntimeAnimatorController();
        player.stepsManager = root.AddComponent<StepsManager>();
        player.stepsManager.steps = root.AddComponent<AudioSource>();
        player.playerCamera = Child(root, "Camera", 1.6f).AddComponent<Camera>();
        player.playerCamera.gameObject.AddComponent<AudioListener>().enabled = false;
        Child(player.playerCamera.gameObject, "Hand Slot");
        player.head = Child(root, "Head", 1.6f).transform;
        var nameTag = Child(root, "Name Tag", 2.2f);
        player.playernametag = nameTag.AddComponent<TextMeshPro>();
        nameTag.AddComponent<nameTagStyleScript>();
        player.mask = Child(root, "Mask", 1.6f);
        // Starts hidden; Main reports whether the remote copy's mask is shown once the walk is
        // over.
        player.mask.SetActive(false);
        player.normModel = Child(root, "Normal Model");
        player.ragModel = Child(root, "Ragdoll Model");
        // Hips at height 1 and Spine at 1.3 are the parts listed for ownership requests; each gets
        // a RealtimeTransform that starts disabled.
        player.objectsToRequestOwnership = new List<GameObject> { Child(player.ragModel, "Hips", 1), Child(player.ragModel, "Spine", 1.3f) };
        player.objectsToRequestOwnership.ForEach(part => part.AddComponent<RealtimeTransform>().enabled = false);
        player.ragModel.SetActive(false);
        // Copies made for the inactive second game land here too; Main tells them apart by
        // activeSelf and by ownership.
        players.Add(player);
        return root;
    }

    /// <summary>
    /// The pelvis and spine RealtimeTransforms are handed to ragdollOwnershipment in that order;
    /// only the spine, 0.3 above the pelvis, has a Rigidbody.
    /// </summary>
    public static GameObject RagdollBody()
    {
        var root = new GameObject("Ragdoll Body");
        root.AddComponent<RealtimeView>();
        var pelvis = Child(root, "Pelvis");
        var spine = Child(pelvis, "Spine", 0.3f);
        spine.AddComponent<Rigidbody>();
        root.AddComponent<ragdollOwnershipment>().myObjects = new List<RealtimeTransform>
        {
            pelvis.AddComponent<RealtimeTransform>(),
            spine.AddComponent<RealtimeTransform>(),
        };
        return root;
    }

    public static void Lobby()
    {
        // Main finds this object by the name Realtime, so the name must stay.
        var realtimeObject = new GameObject("Realtime") { tag = "RealtimeComponent" };
        var realtime = realtimeObject.AddComponent<Realtime>();
        var manager = realtimeObject.AddComponent<PlayerManager>();
        realtimeObject.AddComponent<playernameHolder>().name = playerName;
        manager.Scherlock = Child(realtimeObject, "Menu Music").AddComponent<AudioSource>();
        manager.startMenuCamera = Child(realtimeObject, "Start Menu Camera");
        // Tagged MainCamera so that Camera.main returns this camera while its object is active and
        // the camera is enabled.
        manager.startMenuCamera.tag = "MainCamera";
        manager.startMenuCamera.AddComponent<Camera>();

        new GameObject("CoffeMachine").AddComponent<cafeLoader>();
        new GameObject("TNZScript").AddComponent<TNZScript>();
        new GameObject("Portal").AddComponent<portalScript>().knobl = new Vector3(40, 2, -15);

        var launcher = new GameObject("Launcher");
        // The launcher is a scene object rather than a spawned one, so no room sets its Realtime;
        // it is assigned by hand, both to its transform and to its script.
        launcher.AddComponent<RealtimeTransform>().realtime = realtime;
        launcher.AddComponent<CapsuleCollider>();
        launcher.AddComponent<Rigidbody>();
        Child(launcher, "Grip");
        Child(launcher, "Barrel");
        Child(launcher, "Muzzle");
        launcher.AddComponent<EricLauncherScript>().realtime = realtime;

        var cat = new GameObject("Cat");
        cat.AddComponent<BlehCatScript>().meow = cat.AddComponent<AudioSource>();

        var disco = new GameObject("Disco Light");
        disco.AddComponent<Light>();
        disco.AddComponent<lightrandom>();

        var speaker = new GameObject("Loudness Sprite");
        var loudness = speaker.AddComponent<audloudness>();
        loudness.audioSource = speaker.AddComponent<AudioSource>();
        // 2048 samples: the first 1024 are 0.5 and the other 1024 are 0.02, so a read at
        // timeSamples 0 gets the loud level and one at 1024 gets the quiet one; the changeValue of
        // 0.1 lies between the two levels.
        loudness.audioSource.clip = new AudioClip(Enumerable.Range(0, 2048).Select(i => i < 1024 ? 0.5f : 0.02f).ToArray());
        loudness.mat = speaker.AddComponent<SpriteRenderer>();
        loudness.sprite1 = new Sprite { name = "loud" };
        loudness.sprite2 = new Sprite { name = "quiet" };
        loudness.changeValue = 0.1f;

        // Main waits until two seconds of game time have passed and then checks whether UpdateEM
        // became the active scene.
        var checker = new GameObject("Version Checker").AddComponent<VersionChecker>();
        checker.versionA = version;
        checker.versionURL = versionURL;
        // Main later starts this object's CloseOutC coroutine by name.
        new GameObject("Close Out").AddComponent<CloseOut>();
    }

    /// <summary>
    /// Gario starts at height 495 with a Rigidbody, and the Goal's cafescript receives Gario as its
    /// player.
    /// </summary>
    public static void SuperGario()
    {
        var gario = new GameObject("Gario");
        gario.transform.position = new Vector3(-3, 495, 0);
        gario.AddComponent<Rigidbody>();
        gario.AddComponent<ddplayer>();
        new GameObject("Goal").AddComponent<cafescript>().player = gario;
    }

    public static void Main()
    {
        // The URL must exist before the lobby loads, because Lobby copies versionURL into the
        // checker while it builds.
        versionURL = new UpdateServer(version).url;
        Register();
        // Called outside a frame, so the lobby is built at once rather than queued to a frame's
        // end.
        SceneManager.LoadScene("Lobby");
        Host.Frame();

        var realtime = GameObject.Find("Realtime").GetComponent<Realtime>();
        // The first client of a new room gets id 0.
        realtime.Connect("Lobby");
        var otherGame = new GameObject("SamplePlayer's game");
        // Made inactive before its Realtime is added, so every copy the room makes for this client
        // is inactive.
        otherGame.SetActive(false);
        var other = otherGame.AddComponent<Realtime>();
        other.Connect("Lobby");
        // The player is owned by the second client, cannot be taken over and is destroyed when
        // that client leaves. The room returns the second client's copy; the name set on its model
        // reaches the other copy when a later frame relays it.
        Realtime.Instantiate("Player Object", true, true, true, other).GetComponent<PT_Script>().SetPlayername("SamplePlayer");
        Console.WriteLine($"joined room Lobby as client {realtime.clientID}; SamplePlayer joined as client {other.clientID}");

        Host.Frame();
        // Looked up only after a frame has run since connecting.
        var player = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerController>();
        // Set by hand, because CharacterController has no collision world that could set it.
        player.characterController.isGrounded = true;
        Input.held.Add(KeyCode.W);
        // While W is held and S is not, the Vertical axis is 1 - 0 = 1 on each of the 60 frames.
        for (int i = 0; i < 60; i++) Host.Frame();
        Console.WriteLine($"player {player.pt._playername} walked to {player.transform.position}, " +
            $"move mode {player.playerMoveMode}, field of view {player.playerCamera.fieldOfView:F1}");
        // Held keys stay held until cleared, unlike presses, which EndFrame drops after every
        // frame.
        Input.held.Clear();

        // An active copy that this client does not own can only be the one made in this game for
        // the second client's player, because that client's own copies are inactive.
        var remote = players.First(p => p.gameObject.activeSelf && !p.realtimeView.isOwnedLocallyInHierarchy);
        Console.WriteLine($"remote copy: name tag \"{remote.playernametag.text}\", mask {(remote.mask.activeSelf ? "shown" : "hidden")}");

        while (Time.time < 2) Host.Frame();
        Console.WriteLine(SceneManager.GetActiveScene().name == "UpdateEM"
            ? "version check: not current, UpdateEM loaded"
            : $"version check: {version} is current, the lobby stays");

        // Started by name, so renaming CloseOutC breaks this only at run time.
        GameObject.Find("Close Out").GetComponent<CloseOut>().StartCoroutine("CloseOutC");
        while (Host.Frame()) { }
        Console.WriteLine($"application quit at {Time.time:F1} s");
    }
}
