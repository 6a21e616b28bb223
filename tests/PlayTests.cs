/*
 * Exercises the in-game screen: chat stickers, the event log and live notices, the game menu,
 * sound and mute, presence polling, and restarts that must not replay old items. Behaviour inside
 * App is reached by reflection through Call and Field, always on the first App found in the scene,
 * so a game must already be started. Other tests act through a second Device that posts actions to
 * the room API, or through Game.Roll and Game.Arrange, which set the dice or change the server
 * room before the UI observes it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Jaltador.Tests;

public class PlayTests
{
    /// <summary>
    /// Presence bar colour for a player seen recently; it is compared by exact equality.
    /// </summary>
    static readonly Color Online = App.Hex("#43E2A0");

    /// <summary>
    /// Searches only non-public instance and static methods of App and invokes the match on the
    /// live App. A static method ignores that target, and a wrong name fails because GetMethod then
    /// returns null.
    /// </summary>
    static object Call(string method, params object[] arguments) =>
        typeof(App).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).Invoke(Object.FindFirstObjectByType<App>(), arguments);

    /// <summary>
    /// Reads a non-public instance field of the live App.
    /// </summary>
    static object Field(string name) => typeof(App).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Object.FindFirstObjectByType<App>());

    /// <summary>
    /// Finds the falling bubble whose sender text carries the given name. It returns null when
    /// there is none, which counts as false in the Until checks through Unity object truthiness.
    /// </summary>
    static RectTransform Bubble(Player p, string sender) =>
        p.Items().OfType<Text>().FirstOrDefault(t => t.name == sender && t.transform.parent.name == "Falling chat bubble")?.transform.parent as RectTransform;

    /// <summary>
    /// The last Image under a player card is taken as its presence bar.
    /// </summary>
    static Color PresenceBar(int card) => GameObject.Find("Player card " + card).GetComponentsInChildren<Image>().Last().color;

    [Fact]
    public void ChatStickersFallFromTheSendersCardThreeEveryFiveMinutes()
    {
        var p = Game.Start().Home();
        var friend = p.Private();
        var room = Game.Room;
        friend.Send("POST", "/api/rooms/" + room.Id + "/action", new JObject { ["action"] = "chat", ["amount"] = 6 });
        p.Until(() => Bubble(p, room.Players[1].Name));
        var bubble = Bubble(p, room.Players[1].Name);
        var start = Host.ScreenRect(bubble);
        var card = Host.ScreenRect((RectTransform)GameObject.Find("Player card 1").transform);
        // The bubble must start centred on the sender's card, with its top at the card's bottom
        // edge, within one unit.
        Assert.Equal(card.center.x, start.center.x, 1);
        Assert.Equal(card.yMin, start.yMax, 1);
        Assert.True(p.Shows("عصبانی\u200Cام!"));
        // Waits until the bubble has fallen 300 units or been destroyed.
        p.Until(() => !bubble || Host.ScreenRect(bubble).yMax < start.yMax - 300);
        for (int i = 0; i < 3; i++)
        {
            // Each opening of the chat menu first shows the remaining count, 3 then 2 then 1.
            p.Press("Chat");
            p.See(Persian.Digits(3 - i) + " پیام باقی مونده");
            p.Press("Chat option " + i);
        }
        // One chat from the friend plus three of our own make four.
        p.Until(() => room.Chats.Count == 4);
        p.Press("Player card 0");
        p.See("پیام\u200Cهات تموم شد");
        // With no messages left, every chat option is disabled.
        Assert.All(p.Controls().Where(c => c.Name.StartsWith("Chat option")), c => Assert.False(c.Enabled));
    }

    [Fact]
    public void EventLogPagesAndLiveNoticesOverTheBoard()
    {
        var p = Game.Start().Home().Solo();
        var room = Game.Room;
        Game.Roll(1, 2);
        p.Press("Dice action");
        p.Press("خرید • ۶۰");
        p.Press("هنوز کار دارم.");
        p.See(room.Players[0].Name + " «" + GameServer.Data.Board[3].Name + "» را خرید");
        // Dice rolls are routine lines and never appear as live notices over the board.
        Assert.False(p.Shows("تاس آورد"));
        // Eighteen numbered lines and an event sequence of 100 fill the log so it spans several
        // pages.
        Game.Arrange(r => { r.Log.AddRange(Enumerable.Range(1, 18).Select(i => "#" + i + "#")); r.EventSequence = 100; });
        p.See("#18#");
        p.Press("Events");
        p.See("رویدادهای بازی");
        // The first page holds the newest eight lines, #11 to #18, with the sequence 100, and
        // newer is disabled there.
        Assert.True(p.Shows("#11#") && !p.Shows("#10#") && p.Items().OfType<Text>().Any(t => t.name == "۱۰۰"));
        Assert.False(p.Controls().First(c => c.Label == "جدیدتر").Enabled);
        p.Press("قدیمی\u200Cتر");
        // The second page holds #3 to #10; the third holds #1, #2 and the earlier real lines,
        // including the dice roll.
        Assert.True(p.Shows("#10#") && p.Shows("#3#") && !p.Shows("#11#") && !p.Shows("#2#"));
        p.Press("قدیمی\u200Cتر");
        Assert.True(p.Shows("#1#") && p.Shows("تاس آورد"));
        Assert.False(p.Controls().First(c => c.Label == "قدیمی\u200Cتر").Enabled);
        p.Press("جدیدتر");
        p.See("#10#");
    }

    [Fact]
    public void GameMenuOpensSettingsAndHelpAndSurrenderLeavesForHome()
    {
        var p = Game.Start().Home().Solo();
        p.Press("Menu");
        p.Press("تنظیمات");
        p.See("بلندی صدای بازی");
        p.Press("تأیید تنظیمات");
        Assert.False(p.Shows("بلندی صدای بازی"));
        p.Press("Menu");
        p.Press("راهنما");
        p.See("راهنما • صفحهٔ ۱ از ۶");
        p.Press("بازگشت");
        p.Press("Menu");
        p.Press("تسلیم و خروج");
        p.Press("بله، تسلیم می\u200Cشوم");
        p.See("درود، ");
        // Surrender marks the player as out on the server and returns to home.
        Assert.True(Game.Room.Players[0].Out);
    }

    [Fact]
    public void BoardMuteSilencesTheGameAndAgreesWithTheVolumeSlider()
    {
        var p = Game.Start().Home().Solo();
        Game.Roll(1, 2);
        // Game.Output captures what is printed during the action, and each sound is logged as its
        // name followed by its volume.
        string played = Game.Output(() =>
        {
            p.Press("Dice action");
            p.Press("خرید • ۶۰");
            p.Press("هنوز کار دارم.");
            p.See("» را خرید");
        });
        Assert.True(played.Contains("[sound] click 1") && played.Contains("[sound] step 1") && played.Contains("[sound] buy 1"));
        // Icon 13 and Icon 14 are the two states of the board mute button. Pressing it silences
        // the following actions.
        p.Press("Icon 13");
        Assert.DoesNotContain("[sound]", Game.Output(() => { p.Press("Events"); p.Press("بازگشت"); }));
        Assert.True(p.Shows("Icon 14"));
        p.Press("Menu");
        p.Press("تنظیمات");
        var slider = (Slider)p.Controls().First(c => c.Target is Slider).Target;
        // Raising the slider to 40 unmutes, and the confirm click plays at 0.4, so mute and volume
        // stay one setting.
        slider.value = 40;
        Assert.Contains("[sound] click 0.4", Game.Output(() => p.Press("تأیید تنظیمات")));
        Assert.True(p.Shows("Icon 13"));
        p.Press("Menu");
        p.Press("تنظیمات");
        ((Slider)p.Controls().First(c => c.Target is Slider).Target).value = 0;
        // Confirming a slider value of zero turns the board button back to its muted state.
        p.Press("تأیید تنظیمات");
        Assert.True(p.Shows("Icon 14"));
    }

    [Fact]
    public void RoomStaysFreshByPollingAndShowsWhoIsOffline()
    {
        var p = Game.Start().Home();
        var friend = p.Private();
        var room = Game.Room;
        Assert.True(PresenceBar(1) == Online);
        // Dice values are queued for the rolls that follow.
        Game.Roll(4, 6, 4, 6);
        p.Press("Dice action");
        p.See("نوبت " + room.Players[1].Name);
        friend.Send("POST", "/api/rooms/" + room.Id + "/action", new JObject { ["action"] = "roll" });
        friend.Send("POST", "/api/rooms/" + room.Id + "/action", new JObject { ["action"] = "end" });
        p.See("نوبت شماست");
        // Sixteen seconds pass with no requests from the friend, so the friend shows offline,
        // while this player keeps polling and stays online.
        Game.Clock = System.TimeSpan.FromSeconds(16);
        p.Until(() => PresenceBar(1) != Online);
        Assert.True(PresenceBar(0) == Online);
    }

    [Fact]
    public void ChatsAndEventsAlreadyInTheRoomDoNotReplayWhenTheGameStartsAgain()
    {
        // A fixed device id and preference folder let the second start resume the same signed-in
        // session.
        string device = System.Guid.NewGuid().ToString(), preferences = System.IO.Directory.CreateTempSubdirectory().FullName;
        var p = Game.Start(device, preferences).Home().Solo();
        Game.Arrange(r =>
        {
            r.Chats.Add(new GameServer.ChatLine { Sequence = 1, PlayerId = r.Players[1].Id, Message = 1 });
            r.Log.Add(r.Players[1].Name + " ورشکسته شد");
            r.EventSequence++;
        });
        // The bubble and notice must appear live first, so the later absence comes from the
        // restart and not from a missing display.
        p.Until(() => GameObject.Find("Falling chat bubble") && GameObject.Find("Board event notice"));
        p = Game.Start(device, preferences);
        p.See("نوبت شماست");
        // Thirty frames give any replay time to appear.
        p.Frames(30);
        Assert.Null(GameObject.Find("Falling chat bubble"));
        Assert.Null(GameObject.Find("Board event notice"));
    }

    [Fact]
    public void EventNoticesHideRoutineLinesAndDropTheCreditWord()
    {
        foreach (var line in new[] { "آرش تاس آورد: ۳ و ۴", "زمان نوبت تمام شد: آرش", "آرش روی ملک خودش ایستاد", "آرش «قم» را در رهن بانک گذاشت", "کارت جدید: سود سپردهٔ بانکی" })
            Assert.False((bool)Call("VisibleEvent", line));
        foreach (var line in new[] { "آرش «قم» را از رهن آزاد کرد", "آرش کارت آزادی از زندان گرفت", "آرش ورشکسته شد" })
            Assert.True((bool)Call("VisibleEvent", line));
        // PopupText drops the credit word together with the space before it, including when the
        // word ends the line.
        Assert.Equal("آرش به بهرام ۵۰ اجاره پرداخت کرد", Call("PopupText", "آرش به بهرام ۵۰ اعتبار اجاره پرداخت کرد"));
        Assert.Equal("۲۰", Call("PopupText", "۲۰ اعتبار"));
    }

    [Fact]
    public void OnlyTheNewestBidNoticeIsKept()
    {
        var p = Game.Start().Home().Solo();
        Call("QueueNotice", "آرش «قم» را خرید");
        Call("QueueLatestBid", "پیشنهاد مزایده: آرش • ۱۰");
        Call("QueueLatestBid", "پیشنهاد مزایده: بهرام • ۲۰");
        // QueueLatestBid replaces a bid still waiting in the queue but keeps the other notices in
        // order.
        Assert.Equal(new[] { "آرش «قم» را خرید", "پیشنهاد مزایده: بهرام • ۲۰" }, (Queue<string>)Field("eventNotices"));
        p.Frames(3);
        // After the queue has drained to the screen, a newer bid replaces the bid already shown.
        Call("QueueLatestBid", "پیشنهاد مزایده: آرش • ۳۰");
        p.Frames(3);
        Assert.True(p.Shows("آرش «قم» را خرید") && p.Shows("آرش • ۳۰") && !p.Shows("بهرام • ۲۰"));
    }

    [Fact]
    public void ChatMenuCountsAMissingRemainderAsThreeAndClampsOthers()
    {
        var p = Game.Start().Home();
        // A missing remainder counts as 3, 7 is clamped to 3, and a negative value shows none
        // left; option 0 is enabled only when the count is positive.
        foreach (var (remaining, shown) in new (int?, string)[] { (null, "۳ پیام باقی"), (7, "۳ پیام باقی"), (-2, "پیام\u200Cهات تموم شد") })
        {
            var state = (JObject)Field("state");
            state["chatRemaining"] = remaining;
            // Assigning null stores a JSON null, so the key is removed as well to test a truly
            // missing value.
            if (remaining == null) state.Remove("chatRemaining");
            Call("ChatMenu");
            p.Frames(2);
            Assert.True(p.Shows(shown));
            Assert.Equal((remaining ?? 3) > 0, p.Controls().First(c => c.Name == "Chat option 0").Enabled);
        }
    }

    [Fact]
    public void EventSoundsFollowTheKeywordOrder()
    {
        Game.Start();
        var sounds = new Dictionary<string, string>
        {
            ["آرش «قم» را در مزایده خرید"] = "auction", ["مهلت معامله تمام شد"] = "trade", ["آرش ورشکسته شد"] = "bankrupt",
            ["آرش کارت آزادی از زندان گرفت"] = "jail", ["آرش در «قم» ساختمان فروخت"] = "build", ["آرش به بهرام ۵۰ اجاره پرداخت کرد"] = "rent",
            ["آرش «قم» را خرید"] = "buy", ["آرش ۲۰۰ مالیات پرداخت کرد"] = "money", ["آرش «قم» را از رهن آزاد کرد"] = "money", ["بازی تمام شد"] = "event"
        };
        // Each line must give exactly one sound at volume 1. A line that matches several keywords,
        // such as an auction purchase, takes the keyword that comes first in the order.
        foreach (var (line, sound) in sounds) Assert.Equal("[sound] " + sound + " 1", Game.Output(() => GameAudio.Event(line)).Trim());
    }
}
