/*
 * Plays the main board screen end to end through Game and the Player driver: the turn dock and
 * timers, dice movement, buying, auctions, jail, turn ending, tile details and trades. Tests set
 * deeds, positions and dice on Game.Room directly, move the fake clock with Game.Clock, and then
 * wait until the screen or the room matches. Dice given to Game.Roll are used in order, two per
 * roll, as the cash traces below show.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Jaltador.Tests;

public class GameTests
{
    /// <summary>
    /// The prompt that asks whether the player is finishing the turn.
    /// </summary>
    const string FinishPrompt = "نوبتت رو تموم می‌کنی؟";

    /// <summary>
    /// Reads the single unnamed, visible Text on a player card, which holds the turn countdown; it
    /// gives null when that card shows none, and SingleOrDefault throws if two are visible.
    /// </summary>
    internal static string TurnTimer(int card) =>
        GameObject.Find("Player card " + card).GetComponentsInChildren<Text>().SingleOrDefault(t => t.name == "" && Host.Visible(t))?.text;

    // A modal opened as a presentation ends takes actions one frame later.
    static void Answer(Player p, string button)
    {
        p.See(button);
        p.Frames(2);
        p.Press(button);
    }

    /// <summary>
    /// Counts the images on a card tinted exactly #43E2A0; the first test expects three on the
    /// player's card and none on the friend's.
    /// </summary>
    static int Online(int card) =>
        GameObject.Find("Player card " + card).GetComponentsInChildren<Image>().Count(i => i.color == App.Hex("#43E2A0"));

    [Fact]
    public void GamePageShowsPlayersBoardTurnDockAndPrize()
    {
        var p = Game.Start().Home();
        p.Private();
        var room = Game.Room;
        var (me, friend) = (room.Players[0], room.Players[1]);
        room.Pot = 99;
        room.Deeds[16] = new() { Owner = me.Id, Level = 2 };
        room.Deeds[6] = new() { Owner = me.Id, Mortgaged = true };
        // Seconds left to the turn deadline after the fake clock offset, rounded up and written in
        // Persian digits, so 16.2 seconds shows as ۱۷.
        string Remaining() => Persian.Digits((int)Math.Ceiling((room.TurnDeadline.Value - DateTimeOffset.UtcNow - Game.Clock).TotalSeconds));
        p.See("دارایی: ۱۹۳۰");
        Assert.True(p.Shows("جایزه: ۷۹ سکه") && p.Shows("پول: ۱۵۰۰") && p.Shows(friend.Name));
        Assert.Equal(40, Enumerable.Range(0, 40).Count(i => GameObject.Find("Tile " + i)));
        Assert.True(GameObject.Find("Token " + me.Id) && GameObject.Find("Token " + friend.Id));
        Assert.All(new[] { "Assets", "Events", "Dice action", "Chat", "Menu" }, name => Assert.Contains(p.Controls(), c => c.Name == name && c.Enabled));
        p.Until(() => TurnTimer(0) == Remaining());
        // After 16 seconds on the clock, handing the turn to the friend must move the countdown to
        // card 1, leave card 0 without one, and turn the dice button off.
        Game.Clock = TimeSpan.FromSeconds(16);
        room.Turn = 1;
        p.See("نوبت " + friend.Name);
        p.Until(() => TurnTimer(1) == Remaining());
        Assert.Null(TurnTimer(0));
        Assert.False(p.Controls().Single(c => c.Name == "Dice action").Enabled);
        Assert.Equal((3, 0), (Online(0), Online(1)));
    }

    [Fact]
    public void RollMovesTheTokenStepByStep()
    {
        var p = Game.Start().Home();
        p.Press("Region 0");
        p.See("نوبت شماست");
        var token = GameObject.Find("Token " + Game.Room.Players[0].Id).transform;
        var start = token.position;
        // A roll of 1 and 2 must end on position 3, with the token moving while the board animates
        // and the animation done by the time the buy offer shows.
        Game.Roll(1, 2);
        p.Press("Dice action");
        p.Until(() => token.position != start);
        var board = UnityEngine.Object.FindFirstObjectByType<Board3D>();
        Assert.True(board.IsAnimating);
        p.See("خرید ملک");
        Assert.False(board.IsAnimating);
        Assert.Equal(3, Game.Room.Players[0].Position);
    }

    [Fact]
    public void IdleReminderInTheLastSecondsThenDoublesNotice()
    {
        var p = Game.Start().Home().Solo();
        const string reminder = "برای تاس ریختن، دکمه وسط پایین صفحه رو بزن.";
        // No reminder appears in the first 120 frames; it is expected only once 16 seconds have
        // passed on the clock, near the turn's end.
        p.Frames(120);
        Assert.False(p.Shows(reminder));
        Game.Clock = TimeSpan.FromSeconds(16);
        p.See(reminder);
        Game.Roll(2, 2);
        p.Press("Dice action");
        p.See("جفت آوردی! دوباره تاس بریز.");
    }

    [Fact]
    public void BuyTheOfferedTileThenWinTheNextAtAuction()
    {
        var p = Game.Start().Home().Solo();
        var me = Game.Room.Players[0];
        // 3+3 lands on tile 6, bought for 100; the double allows a 1+2 roll to tile 9, won at
        // auction for 25, so cash is 1500 − 100 − 25 = 1375.
        Game.Roll(3, 3, 1, 2);
        p.Press("Dice action");
        Answer(p, "خرید • ۱۰۰");
        p.Until(() => Game.Room.Deeds.ContainsKey(6));
        p.Press("Dice action");
        Answer(p, "مزایده");
        // Choosing auction must not bring up the finish prompt; bidding is then opened from the
        // dice button.
        p.Frames(30);
        Assert.False(p.Shows(FinishPrompt));
        p.Press("Dice action");
        p.See("فرصت پیشنهاد: ");
        // Setting text on the InputField raises its value event, and the final cash proves the
        // Persian digits were taken as a bid of 25.
        UnityEngine.Object.FindFirstObjectByType<InputField>().text = "۲۵";
        p.Press("ثبت پیشنهاد");
        p.Until(() => Game.Room.Deeds.TryGetValue(9, out var deed) && deed.Owner == me.Id);
        p.See(FinishPrompt);
        Assert.Equal(1375, me.Cash);
    }

    [Fact]
    public void AuctionOnAFriendsTurnTakesABidFromTheDiceButton()
    {
        var p = Game.Start().Home();
        var friend = p.Private();
        var room = Game.Room;
        room.Turn = 1;
        p.See("نوبت " + room.Players[1].Name);
        Game.Roll(1, 2);
        string action = "/api/rooms/" + room.Id + "/action";
        // The friend rolls 1 and 2 onto tile 3 and starts an auction; the player's dice button
        // bids 10, and at 11 seconds the auction closes with the player paying 1500 − 10 = 1490.
        friend.Send("POST", action, new JObject { ["action"] = "roll" });
        friend.Send("POST", action, new JObject { ["action"] = "auction" });
        p.See("مزایده «ائل\u200Cگلی» آغاز شد");
        p.Press("Dice action");
        p.Press("ثبت پیشنهاد");
        p.Until(() => room.LastBid == 10);
        Game.Clock = TimeSpan.FromSeconds(11);
        p.Until(() => room.Deeds.TryGetValue(3, out var deed) && deed.Owner == room.Players[0].Id);
        p.See("پول: ۱۴۹۰");
    }

    [Fact]
    public void JailDeclinedForTheDiceThenLeftWithACard()
    {
        var p = Game.Start().Home().Solo();
        var me = Game.Room.Players[0];
        me.Position = 10;
        // Jail 3 on position 10 asks for bail of 50; declining and rolling a non-double 1 and 2
        // lowers Jail to 2, and the jail card then frees the player with cash still at 1500.
        me.Jail = 3;
        p.See("پرداخت وثیقه ۵۰ اعتبار و آزادی؟");
        p.Press("رد • تلاش با تاس");
        Game.Roll(1, 2);
        p.Press("Dice action");
        p.Until(() => me.Jail == 2);
        me.JailCards = 1;
        p.Press("کارم تمام شد.");
        p.See("استفاده از کارت آزادی؟");
        Answer(p, "قبول و آزادی");
        p.Until(() => me.Jail == 0 && me.JailCards == 0);
        Assert.Equal(1500, me.Cash);
    }

    [Fact]
    public void FinishTurnPromptKeepsWorkingOrCountsDownAndEndsTheTurn()
    {
        var p = Game.Start().Home().Solo();
        Game.Roll(4, 6);
        p.Press("Dice action");
        // Answering that there is still work holds the prompt off for 120 frames; a second dice
        // press brings it back with a countdown, seen as the ۲ text, and the test waits until
        // TurnCount reaches 3.
        p.Press("هنوز کار دارم.");
        p.Frames(120);
        Assert.False(p.Shows(FinishPrompt));
        p.Press("Dice action");
        p.Frames(200);
        Assert.True(p.Shows(FinishPrompt));
        Assert.Contains(p.Items().OfType<Text>(), t => t.name == "۲");
        Assert.Equal(0, Game.Room.TurnCount);
        p.Until(() => Game.Room.TurnCount == 3);
    }

    [Fact]
    public void TileDetailsBuildSellMortgageAndRedeem()
    {
        var p = Game.Start().Home().Solo();
        var me = Game.Room.Players[0];
        Game.Room.Deeds[1] = new() { Owner = me.Id };
        Game.Room.Deeds[3] = new() { Owner = me.Id };
        var deed = Game.Room.Deeds[1];
        p.Press("Tile 1");
        // Tile 1 rent goes from 4 to 10 with one house; cash ends at 1500 − 50 build + 25 sale +
        // 30 mortgage − 33 redemption = 1472.
        p.See("اجاره فعلی: ۴ اعتبار");
        Assert.True(p.Shows("مالک: " + me.Name) && p.Shows("ساخت هر خانه / هتل: ۵۰ اعتبار"));
        p.Press("ساخت خانه / هتل");
        p.Until(() => deed.Level == 1);
        p.Press("Tile 1");
        p.See("اجاره فعلی: ۱۰ اعتبار");
        p.Press("فروش ساختمان");
        p.Until(() => deed.Level == 0);
        p.Press("Tile 1");
        p.Press("رهن به بانک");
        p.Until(() => deed.Mortgaged);
        p.Press("Tile 1");
        p.Press("آزادسازی • ۳۳");
        p.See("۳۳ از پول بازی شما کم می\u200Cشود");
        p.Press("تأیید و پرداخت");
        p.Until(() => !deed.Mortgaged);
        Assert.Equal(1500 - 50 + 25 + 30 - 33, me.Cash);
    }

    [Fact]
    public void TileDetailsFollowStationUtilityMortgageAndBank()
    {
        var p = Game.Start().Home().Solo();
        foreach (int tile in new[] { 5, 15, 12, 28, 6 }) Game.Room.Deeds[tile] = new() { Owner = Game.Room.Players[0].Id, Mortgaged = tile is 28 or 6 };
        // Dice 3 and 4 fix the last roll at 7 for the utility rent text; tiles 28 and 6 start
        // mortgaged and redeem for 83 and 55, and tile 35 has no owner.
        Game.Room.Dice = new[] { 3, 4 };
        void Open(int tile, params string[] texts)
        {
            p.Press("Tile " + tile);
            p.See(texts[0]);
            Assert.All(texts, text => Assert.True(p.Shows(text), text));
            p.Press("بازگشت");
        }
        Open(5, "اجاره فعلی: ۵۰ اعتبار", "با ۱، ۲، ۳ یا ۴ ایستگاه فعال");
        Open(12, "اجاره فعلی: ۱۰ × مجموع تاس (آخرین تاس: ۷)", "اجاره پایه: ۴ برابر مجموع تاس");
        Open(28, "اجاره فعلی: ۰ اعتبار — در رهن بانک", "آزادسازی • ۸۳");
        Open(35, "مالک: بانک", "هنوز مالک ندارد");
        p.Press("Tile 6");
        p.Press("آزادسازی • ۵۵");
        p.See("۵۵ از پول بازی شما کم می\u200Cشود");
        p.Press("تأیید و پرداخت");
        p.Until(() => !Game.Room.Deeds[6].Mortgaged);
        Assert.Equal(1500 - 55, Game.Room.Players[0].Cash);
    }

    [Fact]
    public void AssetsListPagesAndPicksTilesForATrade()
    {
        var p = Game.Start().Home().Solo();
        var room = Game.Room;
        // Twelve deeds fill one page of ten Details buttons and spill onto a second page, where
        // mortgaged tile 21 is picked.
        foreach (int tile in new[] { 1, 3, 6, 8, 9, 11, 13, 14, 16, 18, 19, 21 }) room.Deeds[tile] = new() { Owner = room.Players[0].Id, Mortgaged = tile == 21 };
        p.See("دارایی: ۳۰۵۰");
        p.Press("Assets");
        bool Details(bool enabled) => p.Controls().Where(c => c.Label == "جزئیات").All(c => c.Enabled == enabled);
        Assert.Equal(10, p.Controls().Count(c => c.Label == "جزئیات"));
        p.Press("بعدی");
        p.Press("ماسوله • در رهن • ۲۲۰");
        p.Press("باغ نادری • ۲۰۰");
        // With two tiles picked every Details button is off; unpicking one turns them back on,
        // keeps the other ticked, and the trade then starts with it.
        Assert.True(Details(false));
        p.Press("✓ باغ نادری • ۲۰۰");
        Assert.True(Details(true) && p.Shows("✓ ماسوله • در رهن • ۲۲۰"));
        p.Press("پیشنهاد معامله");
        p.Press(room.Players[1].Name);
        p.See("املاک شما: ماسوله");
    }

    [Fact]
    public void TradeWithAComputerPlayerGetsCashAndIsAnsweredAtOnce()
    {
        var p = Game.Start().Home().Solo();
        var room = Game.Room;
        var (me, bot) = (room.Players[0], room.Players[1]);
        room.Deeds[6] = new() { Owner = me.Id };
        room.Deeds[1] = new() { Owner = bot.Id };
        p.Press("Tile 6");
        p.See("مالک: " + me.Name);
        p.Press("پیشنهاد معامله");
        p.Press(bot.Name);
        p.See("املاک شما: میدان نقش جهان");
        p.Press("بازار تبریز");
        p.See("✓ بازار تبریز");
        // A negative slider value asks the bot for cash: −30 shows as 30 received, and the
        // accepted swap leaves 1500 + 30 = 1530.
        UnityEngine.Object.FindFirstObjectByType<Slider>().value = -30;
        p.See("دریافت شما: ۳۰");
        p.Press("ارسال پیشنهاد • مهلت پاسخ ۱۰ ثانیه");
        p.Until(() => room.Deeds[1].Owner == me.Id && room.Deeds[6].Owner == bot.Id);
        Assert.Equal(1530, me.Cash);
    }
}
