/*
 * Pins down rule edges: how PT_Model reads an unknown property, the one-second hold at the coffee
 * machine, the loudness threshold and its missing-source log, the launcher's parking and respawn,
 * and that non-players leave the triggers alone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Normal.Realtime;
using Normal.Realtime.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class RuleTests : World
{
    [Fact]
    public void PT_Model_skips_a_property_it_does_not_know_and_reads_the_rest()
    {
        var bytes = new List<byte>();
        // Writes one property as its id, its byte length and its bytes, each number in the
        // machine's byte order, the layout Read is fed below.
        void Property(uint id, byte[] value)
        {
            bytes.AddRange(BitConverter.GetBytes(id));
            bytes.AddRange(BitConverter.GetBytes(value.Length));
            bytes.AddRange(value);
        }
        Property(9, new byte[] { 1, 2, 3 });
        Property(5, BitConverter.GetBytes(2));
        var model = new PT_Model();
        int changed = 0;
        model.playermovemodeDidChange += (m, value) => changed = value;
        // Read is not public, so reflection calls it; property 9 is skipped by its length, and
        // property 5 must set playermovemode to 2 and fire the event.
        typeof(PT_Model).GetMethod("Read", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(model, new object[] { new ReadStream(bytes.ToArray()), new StreamContext() });
        Assert.Equal((2, 2), (model.playermovemode, changed));
    }

    [Fact]
    public void The_coffee_machine_gives_control_back_no_sooner_than_a_second_and_any_exit_resets_it()
    {
        var player = Join();
        Trigger("CoffeMachine", "OnTriggerEnter", player.characterController);
        SceneManager.UnloadScene("Super Gario");
        // The minigame is gone at once, yet control stays off at 0.9 s and returns by 1.1 s.
        Frames(0.9f);
        Assert.False(player.enabled);
        Frames(0.2f);
        Assert.True(player.enabled);
        Trigger("CoffeMachine", "OnTriggerExit", new GameObject("crate").AddComponent<CapsuleCollider>());
        Assert.False(Find<cafeLoader>("CoffeMachine").hasStarted);
    }

    [Fact]
    public void The_loudness_sprite_switches_at_changeValue_and_logs_a_missing_audio_source()
    {
        var loudness = Find<audloudness>("Loudness Sprite");
        // Just above 0.5 shows sprite2 and exactly 0.5 shows sprite1, so the switch sits right at
        // changeValue.
        loudness.changeValue = 0.50001f;
        Frames(0.1f);
        Assert.Same(loudness.sprite2, loudness.mat.sprite);
        loudness.changeValue = 0.5f;
        Host.Frame();
        Assert.Same(loudness.sprite1, loudness.mat.sprite);
        var (console, errors) = (Console.Error, new StringWriter());
        // Console.Error is swapped for a writer to capture the logged error, and restored before
        // asserting on its text.
        Console.SetError(errors);
        new GameObject("silent").AddComponent<audloudness>();
        Host.Frame();
        Console.SetError(console);
        Assert.Contains("audloudness.Awake: there was no audioSource set.", errors.ToString());
    }

    [Fact]
    public void The_launcher_is_dropped_and_parked_without_an_owner_and_comes_back_from_below()
    {
        var player = Join();
        var launcher = Find<EricLauncherScript>("Launcher");
        var spawn = new Vector3(-7.46f, -57.606f, 10016.17f);
        Trigger("Launcher", "OnTriggerEnter", player.characterController);
        Input.Click(0);
        Host.Frame();
        launcher.GetComponent<RealtimeTransform>().ClearOwnership();
        Host.Frame();
        Assert.False(launcher.hasInHand);
        // Released with no owner, the launcher is parked at the spawn point pointing straight up.
        Near(spawn, launcher.transform.position);
        Near(new Vector3(0, 1, 0), launcher.transform.forward);
        launcher.GetComponent<RealtimeTransform>().RequestOwnership();
        launcher.transform.position = new Vector3(0, -100, 0);
        Host.Frame();
        // With an owner again, sinking to y -100 sends it back to the spawn point.
        Near(spawn, launcher.transform.position);
    }

    [Fact]
    public void Non_players_entering_the_triggers_change_nothing()
    {
        var player = Join();
        var position = player.transform.position;
        var crate = new GameObject("crate").AddComponent<CapsuleCollider>();
        foreach (var name in new[] { "Cat", "Portal", "CoffeMachine", "Launcher" }) Trigger(name, "OnTriggerEnter", crate);
        Assert.False(Find<BlehCatScript>("Cat").meow.isPlaying || Find<EricLauncherScript>("Launcher").isPickupable);
        Near(position, player.transform.position);
        Assert.True(player.enabled && !SceneManager.GetSceneByName("Super Gario").isLoaded);
    }
}
