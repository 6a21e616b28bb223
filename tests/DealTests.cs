/*
 * Has a second device act as the friend in a private room and post trades straight to the room's
 * action endpoint, then checks how the player's screen shows, confirms and times out the offer.
 * Accepting swaps the deeds and the cash, and an open offer freezes the turn clock until it
 * lapses.
 */
using System;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Jaltador.Tests;

public class DealTests
{
    /// <summary>
    /// The caller's JObject is changed in place to carry the trade action before it is posted as
    /// the friend.
    /// </summary>
    static void Offer(Device friend, JObject trade)
    {
        trade["action"] = "trade";
        friend.Send("POST", "/api/rooms/" + Game.Room.Id + "/action", trade);
    }

    [Fact]
    public void TradeFromAFriendIsAcceptedAfterConfirmation()
    {
        var p = Game.Start().Home();
        var friend = p.Private();
        var room = Game.Room;
        var (me, other) = (room.Players[0], room.Players[1]);
        room.Deeds[1] = new() { Owner = other.Id };
        room.Deeds[3] = new() { Owner = me.Id };
        room.Turn = 1;
        // The friend gives tile 1, asks for tile 3 and adds 10, so after acceptance the player
        // holds 1500 + 10 = 1510.
        Offer(friend, new JObject { ["target"] = me.Id, ["giveTiles"] = new JArray(1), ["takeTiles"] = new JArray(3), ["amount"] = 10, ["takeCash"] = 0 });
        p.See("پیشنهاد معامله از " + other.Name);
        p.See("مهلت پاسخ: ");
        Assert.True(p.Shows("واگذاری: بازار تبریز") && p.Shows("دریافت: ائل\u200Cگلی") && p.Shows("اعتبار پرداختی پیشنهاددهنده: ۱۰"));
        p.Press("پذیرش");
        p.See("معامله را تأیید می\u200Cکنید؟");
        p.Press("تأیید");
        p.Until(() => room.Deeds[1].Owner == me.Id && room.Deeds[3].Owner == other.Id);
        Assert.Equal(1510, me.Cash);
        p.See("معامله پذیرفته شد");
        p.Press("Tile 1");
        Assert.False(p.Controls().Find(c => c.Label == "رهن به بانک").Enabled);
        // Turn was set to 1, the friend's turn, so the player's own trade offer is refused.
        p.Press("پیشنهاد معامله");
        p.See("معامله فقط در نوبت شما ممکن است.");
    }

    [Fact]
    public void TradeOfferFreezesTheTurnClockAndClosesWhenItExpires()
    {
        var p = Game.Start().Home();
        var friend = p.Private();
        var room = Game.Room;
        room.Turn = 1;
        p.See("نوبت " + room.Players[1].Name);
        Offer(friend, new JObject { ["target"] = room.Players[0].Id, ["amount"] = 10 });
        p.See("پیشنهاد معامله از ");
        string frozen = Persian.Digits(room.Trade.RemainingTurnSeconds);
        // Game.Clock moves game time forward: at five seconds the friend's card must still show
        // the frozen count, and at eleven the offer has lapsed and Trade is cleared.
        Game.Clock = TimeSpan.FromSeconds(5);
        p.Frames(120);
        Assert.Equal(frozen, GameTests.TurnTimer(1));
        Game.Clock = TimeSpan.FromSeconds(11);
        p.Until(() => !p.Shows("پیشنهاد معامله از "));
        Assert.Null(room.Trade);
    }
}
