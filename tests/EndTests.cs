/*
 * Covers the close of a place visit and of a game: full-screen place media with pinch zoom, a
 * gallery and a video, the solo clock pause that open media sets, bankruptcy handing deeds to the
 * creditor, and the results page. Game.Arrange and Game.Roll fix the room and the dice before the
 * screen is checked.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

namespace Jaltador.Tests;

public class EndTests
{
    [Fact]
    public void PlaceMediaShowsFullScreenWithZoomGalleryAndVideoWhileTheSoloClockWaits()
    {
        var p = Game.Start().Home().Solo();
        p.Press("Tile 1");
        p.Until(() => GameObject.Find("Place image"));
        // The place image shows only the middle three quarters of its texture: 0.125 is cut on the
        // left, and 0.125 + 0.75 leaves 0.125 cut on the right.
        Assert.Equal(new Rect(.125f, 0, .75f, 1), GameObject.Find("Place image").GetComponent<RawImage>().uvRect);
        p.Press("Place media thumbnail");
        p.See("بستن");
        // In a solo game, opening media sets MediaPause and closing it clears it again.
        Assert.NotNull(Game.Room.MediaPause);
        var picture = (RectTransform)GameObject.Find("Full screen picture").transform;
        p.Until(() => picture.sizeDelta.x > 100);
        var fitted = picture.sizeDelta;
        // A pinch of 2 must double the fitted width, within 1.9 to 2.1, while a pinch of 5 stops
        // at four times the fitted width, so zoom is expected to top out at 4.
        p.Pinch(2);
        p.Frames(15);
        Assert.InRange(picture.sizeDelta.x / fitted.x, 1.9f, 2.1f);
        p.Pinch(5);
        p.Frames(15);
        Assert.Equal(4 * fitted.x, picture.sizeDelta.x, 1);
        // On the first picture the previous button is off; moving to the next picture turns it on.
        Assert.False(p.Controls().First(c => c.Label == "قبلی").Enabled);
        p.Press("بعدی");
        Assert.True(p.Controls().First(c => c.Label == "قبلی").Enabled);
        p.Press("بستن");
        p.Until(() => Game.Room.MediaPause == null);
        Assert.Null(GameObject.Find("Full screen place media"));
        p.Press("بازگشت");
        p.Press("Tile 39");
        // Game.Output captures the console, where the video player prints its playing and paused
        // lines.
        string shown = Game.Output(() =>
        {
            p.Press("Place media thumbnail");
            p.Until(() => Object.FindFirstObjectByType<VideoPlayer>() is { isPlaying: true });
            p.Press("پخش / توقف");
        });
        Assert.Contains("[video] playing http://127.0.0.1", shown);
        Assert.Contains("[video] paused", shown);
        p.Press("بستن");
        p.Until(() => Game.Room.MediaPause == null);
    }

    [Fact]
    public void PlaceMediaInAGameWithOthersOpensWithoutStoppingTheClock()
    {
        var p = Game.Start().Home();
        p.Private();
        p.Press("Tile 3");
        p.Press("Place media thumbnail");
        p.See("زمان بازی چندنفره ادامه دارد.");
    }

    [Fact]
    public void BankruptPlayersCardFallsAndItsDeedsGoToTheCreditor()
    {
        var p = Game.Start().Home().Solo();
        var room = Game.Room;
        GameServer.Player me = room.Players[0], loser = room.Players[1];
        // The loser, left with 1, owns tile 6 and the player owns tile 3; after the rolled dice
        // the loser must go out and tile 6 must pass to the player.
        Game.Arrange(r =>
        {
            r.Deeds[3] = new GameServer.Deed { Owner = me.Id };
            r.Deeds[6] = new GameServer.Deed { Owner = loser.Id };
            loser.Cash = 1;
        });
        Game.Roll(4, 6, 1, 2, 2, 3);
        p.Press("Dice action");
        p.Until(() => GameObject.Find("Departing player card"));
        p.See("دارایی\u200Cهای " + loser.Name + " به " + me.Name + " منتقل شد: ۱ ملک");
        var deed = GameObject.Find("Transferred deed");
        Assert.Equal(GameServer.Data.Board[6].Name, deed.GetComponentInChildren<Text>().name);
        p.See(loser.Name + " • خارج");
        Assert.Equal(me.Id, room.Deeds[6].Owner);
    }

    [Fact]
    public void ResultsPageNamesTheWinnerAndGoesBackHome()
    {
        var p = Game.Start().Home().Solo();
        var room = Game.Room;
        // Marking every other player out and lost leaves the player as the last survivor, which is
        // expected to open the results page.
        Game.Arrange(r => { foreach (var bot in r.Players.Skip(1)) { bot.Out = true; bot.Status = "lost"; } });
        p.See("نتیجه بازی");
        Assert.True(p.Shows(room.Players[0].Name + " • برنده") && p.Shows("آخرین بازمانده"));
        p.Press("بازگشت به خانه");
        p.See("درود، ");
        Assert.False(p.Shows("نتیجه بازی"));
    }
}
