/*
 * Drives the home screen end to end through the Player that Game.Start returns. It presses
 * controls by label and reads what is on screen, while reaching into the in-process GameServer
 * state (profile, ledger, room) to arrange data and check effects. Most tests change server-side
 * values first, then reopen the game or press a control so the screen is rebuilt from the new
 * data. Expected labels are built with Persian.Digits, so numbers are compared in the form the
 * screen shows them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Jaltador.Tests;

public class HomeTests
{
    [Fact]
    public void HomeShowsProfileAndReflowsBetweenNarrowAndWide()
    {
        var me = Game.Start().Home().Profile();
        me.Score = 57; me.WonProvinces.AddRange(new[] { 0, 20, 0 });
        // Reopening is needed after these profile edits so the home screen is built from the
        // changed score and provinces.
        var p = Game.Reopen();
        p.See("درود، " + me.Name);
        Assert.True(p.Shows(Persian.Digits(me.Gold)) && p.Shows("۵۷") && p.Shows("۲/۳۳"));
        // In the narrow layout the journey rectangle must lie wholly on the lower-y side of the
        // map. In the wide layout it must start to the right of the map.
        foreach (var (width, height) in new[] { (1080, 1920), (1920, 1080) })
        {
            // Three frames give the layout time to settle after the resize before any rectangle is
            // read.
            p.Resize(width, height); p.Frames(3);
            Rect map = Host.ScreenRect(p.Find("Iran province map")), journey = Host.ScreenRect(p.Find("سفر به شهرهای ایران"));
            Assert.True(width > height ? journey.xMin > map.xMax : journey.yMax < map.yMin);
        }
    }

    [Fact]
    public void OnboardingRunsOnceAfterSignInAndAgainFromSettings()
    {
        var p = Game.Start();
        p.Press("ورود و ادامه بازی");
        p.See("درود؛ به مونوپلی در ایران خوش آمدید");
        // On the first slide the back button is disabled.
        Assert.False(p.Enabled("قبلی"));
        // Four presses forward and one back reach the slide checked below; one more forward
        // reaches the last slide with the start button.
        for (int i = 0; i < 4; i++) p.Press("بعدی");
        p.Press("قبلی");
        p.See("با دوستان و رقیبان بازی کنید");
        p.Press("بعدی");
        p.Press("آغاز سفر");
        p.See("درود، ");
        // Reopening must go straight to home, which shows that finishing onboarding was stored;
        // the skip control must not appear again.
        p = Game.Reopen();
        p.See("درود، ");
        Assert.False(p.Shows("رد کردن آموزش"));
        p.Press("Settings gear");
        p.Press("آموزش آغاز بازی");
        p.See("درود؛ به مونوپلی در ایران خوش آمدید");
    }

    [Fact]
    public void HelpShowsBundledSlidesThenTheServers()
    {
        var p = Game.Start().Home();
        p.Profile();
        // The bundled slide count is read from the help file next to the test binaries, so the
        // offline check follows that file.
        int bundled = JArray.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "help-fa.json"))).Count;
        string served = " از " + Persian.Digits(GameServer.Data.Help.Length);
        // With the server stopped, help must fall back to the bundled slides, and the title ends
        // with page one of the bundled count.
        Game.StopServer();
        p.Press("؟");
        Assert.EndsWith("۱ از " + Persian.Digits(bundled), p.Text("راهنما • "));
        // Once the server is back, leaving help and opening it again shows the server's slide
        // count instead.
        Game.ResumeServer();
        p.Press("بازگشت");
        p.Press("؟");
        p.See("۱" + served);
        Assert.False(p.Enabled("قبلی"));
        p.Press("بعدی");
        p.See("۲" + served);
        p.Press("قبلی");
        p.See("۱" + served);
    }

    [Fact]
    public void SettingsChangeVolumePieceAvatarAndName()
    {
        var p = Game.Start().Home();
        var me = p.Profile();
        p.Press("Settings gear");
        // The volume slider is taken as the first control in settings whose target is a Slider.
        var volume = (Slider)p.Controls().First(c => c.Target is Slider).Target;
        // Volume zero stores 0 and sets the muted flag to 1.
        volume.value = 0;
        Assert.Equal((0f, 1), (PlayerPrefs.GetFloat("soundVolume"), PlayerPrefs.GetInt("soundMuted")));
        // A slider value of 40 is stored as 0.4 with the muted flag cleared and shown as 40
        // percent, so the slider works in percent.
        volume.value = 40;
        Assert.Equal((.4f, 0), (PlayerPrefs.GetFloat("soundVolume"), PlayerPrefs.GetInt("soundMuted")));
        p.See("۴۰٪");
        p.Press("انتخاب مهره");
        p.Press("کشتی");
        p.Press("Settings gear");
        p.Press("انتخاب مهره");
        p.See("کشتی • انتخاب\u200Cشده");
        p.Press("بازگشت");
        p.Press("Settings gear");
        p.Press("انتخاب چهره");
        // The avatar price tiers double from 200 up to 12800 coins, and the names of the texts on
        // screen must include every tier.
        Assert.Superset(new[] { 200, 400, 800, 1600, 3200, 6400, 12800 }.Select(n => Persian.Digits(n) + " سکه").ToHashSet(), p.Items().OfType<Text>().Select(t => t.name).ToHashSet());
        // With the starting gold, the pay button for avatar 6 at 200 coins stays disabled.
        p.Press("Avatar 6");
        p.See("با پرداخت ۲۰۰ سکه");
        Assert.False(p.Enabled("پرداخت و انتخاب چهره"));
        p.Press("بازگشت");
        // Gold is set to 500 on the server; after the purchase it must settle at 300, which Until
        // polls for because the change arrives later.
        me.Gold = 500;
        p.Press("Settings gear");
        p.Press("انتخاب چهره");
        p.Press("Avatar 0");
        p.Press("انتخاب چهره");
        p.Press("Avatar 6");
        p.Press("پرداخت و انتخاب چهره");
        p.Until(() => me.Avatar == 6 && me.Gold == 300);
        p.Press("بازگشت");
        p.Press("Settings gear");
        // Renaming costs 10 coins, so 300 becomes 290.
        p.Press("تغییر نام • ۱۰ سکه");
        p.Press("بعدی");
        Assert.False(p.Enabled("بعدی"));
        // The last server name that differs from the current one is picked, so the change can be
        // observed.
        string name = GameServer.Data.Names.Last(n => n != me.Name);
        p.Press(name);
        p.Press("تأیید و پرداخت");
        p.Until(() => p.Items().OfType<Text>().Any(t => t.name == name));
        Assert.Equal((name, 290), (me.Name, me.Gold));
    }

    [Fact]
    public void LeaderboardListsTheTopAndTheOwnRank()
    {
        var p = Game.Start().Home();
        var me = p.Profile();
        // A score of one million puts the player first on the leaderboard.
        me.Score = 1_000_000;
        p.Press("۰");
        p.See("رتبه شما: ۱ از ");
        Assert.True(p.Shows(Persian.Digits(me.Score)));
    }

    [Fact]
    public void WalletPagesTheLedgerWithPersianReasonsAndTehranDates()
    {
        var p = Game.Start().Home();
        var me = p.Profile();
        var reasons = new Dictionary<string, string>
        {
            ["rename"] = "تغییر نام", ["avatar-row:1"] = "خرید چهره\u200Cها", ["province:3"] = "باز کردن منطقه", ["province-reward:3"] = "پاداش منطقه جدید",
            ["private-create:1"] = "ساخت اتاق", ["entry:1"] = "ورودی بازی", ["prize:1"] = "جایزه بازی", ["refund:1"] = "بازپرداخت"
        };
        // Each entry is inserted at the front so the eight appear newest; only the refund has
        // amount 0, and it must stay hidden.
        foreach (var reason in reasons.Keys)
            me.Ledger.Insert(0, new GameServer.LedgerEntry { Amount = reason == "refund:1" ? 0 : -10, Reason = reason, At = DateTimeOffset.Parse("2024-03-20T20:45:00Z") });
        p.Press(Persian.Digits(me.Gold));
        p.See("کیف پول • " + Persian.Digits(me.Gold) + " سکه");
        // Every reason except the refund must show along with the daily gift. The 20:45 UTC
        // timestamp plus the 3.5-hour Tehran offset must read as 00:15 on the next day.
        Assert.All(reasons.Values.SkipLast(1).Append("هدیه روزانه").Append("۱۴۰۳/۰۱/۰۲  ۰۰:۱۵"), text => Assert.True(p.Shows(text), text));
        Assert.False(p.Shows("بازپرداخت"));
        // The second page holds the sign-in gift, and it is the last page because next is then
        // disabled.
        p.Press("بعدی");
        p.See("هدیه ورود");
        Assert.False(p.Enabled("بعدی"));
    }

    [Fact]
    public void DailyGiftRisesAndComesAgainOnTheNextTehranDay()
    {
        var p = Game.Start();
        var tehran = DateTimeOffset.UtcNow.ToOffset(TimeSpan.FromHours(3.5));
        // The clock offset is the gap to the next Tehran midnight less four seconds, so the game
        // starts just before the day changes.
        Game.Clock = new DateTimeOffset(tehran.Date.AddDays(1), tehran.Offset) - tehran - TimeSpan.FromSeconds(4);
        p.Home().See("+۲۰ سکه");
        var reward = p.Find("+۲۰ سکه");
        float start = Host.ScreenRect(reward).y;
        // The gift notice must rise more than 10 units and then be destroyed.
        p.Until(() => Host.ScreenRect(reward).y > start + 10);
        p.Until(() => !reward);
        // After midnight passes, a second gift appears within the longer wait, which leaves
        // exactly two daily ledger entries.
        p.See("+۲۰ سکه", 40);
        Assert.Equal(2, p.Profile().Ledger.Count(entry => entry.Reason == "daily"));
    }

    [Fact]
    public void MapUnlocksAClosedRegionForGoldAndStartsItsSoloGame()
    {
        var p = Game.Start().Home();
        var me = p.Profile();
        p.Press("Region 3");
        p.See("مشهد");
        // Unlocking region 3 costs 1000, which the starting gold cannot pay.
        Assert.False(p.Enabled("باز کردن منطقه • ۱۰۰۰ سکه"));
        me.Gold = 1500;
        // The game is reopened so the screen picks up the raised gold.
        p = Game.Reopen();
        p.Press("Region 3");
        p.Press("باز کردن منطقه • ۱۰۰۰ سکه");
        p.See("منطقه باز شد");
        Assert.Equal(500, me.Gold);
        p.Press("Region 3");
        // Pressing an unlocked region starts a solo game whose city level equals the region
        // number.
        p.See("نوبت شماست");
        Assert.Equal(3, Game.Room.CityLevel);
    }
}
