using System.Linq;
using UnityEngine;
using Xunit;

public class NetworkTests : World
{
    [Fact]
    public void J6_the_name_move_mode_and_velocity_arrive_in_the_other_clients_copy()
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
}
