/*
 * Drives the game's version check and connection handling against a local test server whose
 * options the tests change while the game runs. A newer release must offer a download or a way to
 * carry on, and a mandatory one only exit or a recheck. An outdated client found during play must
 * be told again after it leaves the game. A stopped server must produce a connection report at
 * startup and a no-internet notice during play, and the game must recover once the server resumes.
 */
using System;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

namespace Jaltador.Tests;

public class ConnectionTests
{
    /// <summary>
    /// Label of the button that dismisses an optional update; the tests also take its presence to
    /// mean the update prompt is up.
    /// </summary>
    const string Later = "فعلاً ادامه می‌دهم";

    [Fact]
    public void NewerReleaseOffersDownloadOrLater()
    {
        var p = Game.Start(server: o => { o.LatestCode = 19; o.LatestName = "0.9.4"; });
        p.See("نسخه 0.9.4 آماده دریافت است.");
        // Game.Output captures console text, so pressing download is expected to print an [open]
        // line for the local server's desktop download page.
        Assert.Contains("[open] http://127.0.0.1:" + Game.Options.Port + "/#desktop", Game.Output(() => p.Press("دریافت و نصب به‌روزرسانی")));
        p.See("نسخه مخصوص رایانه را از بخش دانلود دریافت و جایگزین کنید.");
        p.Press(Later);
        p.See("ورود و ادامه بازی");
    }

    [Fact]
    public void MandatoryReleaseOnlyExitsOrChecksAgain()
    {
        var p = Game.Start(server: o => { o.LatestCode = 19; o.Mandatory = true; });
        p.See("برای ادامه بازی، نصب این نسخه الزامی است.");
        Assert.False(p.Shows(Later));
        Game.Options.LatestName = "0.9.5";
        p.Press("بررسی نسخه دوباره");
        p.See("نسخه 0.9.5 آماده دریافت است.");
        p.Press("خروج");
        Assert.True(Host.QuitRequested);
    }

    [Fact]
    public void OutdatedClientIsCheckedAgainAndGamesDeferTheCheck()
    {
        var p = Game.Start().Home();
        // Raising both codes to 19 at home makes the client outdated; pressing the region must
        // bring the prompt, and lowering MinCode back lets Later continue into the game.
        Game.Options.MinCode = Game.Options.LatestCode = 19;
        p.Press("Region 0");
        p.See(Later);
        Game.Options.MinCode = 0;
        p.Press(Later);
        p.Press("Region 0");
        p.See("نوبت شماست");
        // The prompt is expected again only once the game has been surrendered, after a pause and
        // resume during play.
        p.Pause();
        p.Resume();
        p.Press("Menu");
        p.Press("تسلیم و خروج");
        p.Press("بله، تسلیم می‌شوم");
        p.See(Later);
    }

    /// <summary>
    /// The finally block restarts the server even when an assertion inside throws, so later steps
    /// and tests find it running.
    /// </summary>
    static void WhileServerIsDown(Action action)
    {
        Game.StopServer();
        try { action(); }
        finally { Game.ResumeServer(); }
    }

    [Fact]
    public void LostServerIsDiagnosedAndRetried()
    {
        Game.Start().Home();
        var p = Game.Start(null, Environment.GetEnvironmentVariable("ADVAPI32_ROOT"), o => o.LatestCode = 19);
        p.See(Later);
        // A listener on loopback port 443 stays open while the startup report is checked, and that
        // report is expected to mention maintenance.
        using (var outside = new TcpListener(IPAddress.Loopback, 443))
        {
            outside.Start();
            WhileServerIsDown(() =>
            {
                p.Press(Later);
                p.See("وضعیت اتصال");
                Assert.True(p.Shows("در حال نگهداری و به‌روزرسانی هستیم"));
                p.Press("باشه");
                p.See("اتصال برقرار نشد");
            });
        }
        Game.Options.LatestCode = 18;
        p.Press("تلاش دوباره و ادامه بازی");
        p.See("درود، ");
        WhileServerIsDown(() =>
        {
            p.Press("Region 0");
            // Thirty frames after a press with the server down no report shows; only after 1800
            // more frames does a second press bring the no-internet notice, and dismissing it
            // leaves the home greeting.
            p.Frames(30);
            Assert.False(p.Shows("وضعیت اتصال"));
            p.Frames(1800);
            p.Press("Region 0");
            p.See("اتصال اینترنت برقرار نیست");
            p.Press("باشه");
            Assert.False(p.Shows("وضعیت اتصال"));
            Assert.True(p.Shows("درود، "));
        });
    }
}
