using System.Linq;
using UnityEngine;
using Xunit;

namespace Jaltador.Tests;

public class GameTests
{
    [Fact]
    public void RollMovesTheTokenStepByStep()
    {
        var p = Game.Start().Home();
        p.Press("Region 0");
        p.See("نوبت شماست");
        var token = GameObject.Find("Token " + Game.Room.Players[0].Id).transform;
        var start = token.position;
        Game.Roll(1, 2);
        p.Press("Dice action");
        p.Until(() => token.position != start);
        var board = Object.FindFirstObjectByType<Board3D>();
        Assert.True(board.IsAnimating);
        p.See("خرید ملک");
        Assert.False(board.IsAnimating);
        Assert.Equal(3, Game.Room.Players[0].Position);
    }
}
