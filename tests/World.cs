using System.Linq;
using Normal.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test begins from a fresh world: the example's lobby, loaded and run for one frame.</summary>
public abstract class World
{
    protected static readonly UpdateServer server = new(Game.version);
    protected readonly Realtime realtime;

    protected World()
    {
        Host.Reset();
        Game.versionURL = server.url;
        Game.Register();
        SceneManager.LoadScene("Lobby");
        Host.Frame();
        realtime = Find<Realtime>("Realtime");
    }

    protected static void Frames(float seconds)
    {
        for (float end = Time.time + seconds; Time.time < end && Host.Frame();) { }
    }

    protected static T Find<T>(string name) => GameObject.Find(name).GetComponent<T>();
    protected static void Trigger(string name, string message, Component other) => GameObject.Find(name).SendMessage(message, other);
    protected static void Near(Vector3 expected, Vector3 actual) =>
        Assert.True(System.Numerics.Vector3.Distance(expected, actual) < 0.05f, $"expected {expected}, got {actual}");

    /// <summary>Connects, and runs the first frame of the local player.</summary>
    protected PlayerController Join()
    {
        realtime.Connect("Lobby");
        Host.Frame();
        return Game.players.First(p => p.realtimeView.isOwnedLocallyInHierarchy);
    }

    /// <summary>A second client, whose game is not simulated here, joins and spawns its player.</summary>
    protected static PT_Script OtherPlayer(string name)
    {
        var game = new GameObject("other game");
        game.SetActive(false);
        var other = game.AddComponent<Realtime>();
        other.Connect("Lobby");
        var pt = Realtime.Instantiate("Player Object", true, true, true, other).GetComponent<PT_Script>();
        pt.SetPlayername(name);
        return pt;
    }
}
