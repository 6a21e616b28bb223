/*
 * Checks startup: the welcome screen, moving preferences from the old folder name, recovery from
 * an interrupted move, running without the registry library, device sign-in, session invalidation,
 * and the Persian text and Jalali date helpers. Preferences live as files in a folder tree that
 * mirrors registry keys, rooted at the path in ADVAPI32_ROOT. Each value is stored as a type
 * prefix with its value, such as f:0.5.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using Xunit;

namespace Jaltador.Tests;

public class StartTests
{
    static string Preferences => Environment.GetEnvironmentVariable("ADVAPI32_ROOT");
    /// <summary>
    /// Folder for the company key; the app's own preference folder sits inside it.
    /// </summary>
    static string Company(string preferences) => Path.Combine(preferences, "HKEY_CURRENT_USER", "Software", "Jaltador");

    [Fact]
    public void FirstStartShowsWelcome()
    {
        var p = Game.Start();
        p.See("ورود و ادامه بازی");
        p.See("به مونوپلی در ایران خوش آمدید");
    }

    [Fact]
    public void PreferencesOfTheOldNameAreCarriedOverOnce()
    {
        Game.Start().Home();
        string preferences = Preferences, company = Company(preferences);
        // Renaming the current folder to the old name makes the next start carry it back.
        Directory.Move(Path.Combine(company, "Jaltador"), Path.Combine(company, "شهرزاد"));
        Game.Start(null, preferences).See("درود، ");
        string session = File.ReadAllText(Path.Combine(company, "Jaltador", "session"));
        // A session written to the old folder afterwards must not replace the carried-over one, so
        // the move happens only once.
        File.WriteAllText(Path.Combine(company, "شهرزاد", "session"), "s:stale");
        Game.Start(null, preferences).See("درود، ");
        Assert.Equal(session, File.ReadAllText(Path.Combine(company, "Jaltador", "session")));
    }

    [Fact]
    public void FailedPreferenceCopyQuitsAndTheNextStartFinishesIt()
    {
        string preferences = Directory.CreateTempSubdirectory().FullName, company = Company(preferences);
        Directory.CreateDirectory(Path.Combine(company, "شهرزاد"));
        File.WriteAllText(Path.Combine(company, "شهرزاد", "onboarding-v1"), "i:1");
        // A plain file at the staging path stands in the way of the staging folder, so the copy
        // fails.
        File.WriteAllText(Path.Combine(company, "Jaltador.migrating"), "");
        var error = Console.Error;
        var log = new StringWriter();
        Console.SetError(log);
        // Standard error is captured for the message below and restored even if the start throws.
        try { Game.Start(null, preferences); }
        finally { Console.SetError(error); }
        // A failed copy must request a quit with exit code 1.
        Assert.True(Host.QuitRequested);
        Assert.Equal(1, Host.ExitCode);
        Assert.Contains("Could not preserve previous app preferences: Preference staging", log.ToString());
        File.Delete(Path.Combine(company, "Jaltador.migrating"));
        // A half-filled staging folder is left behind, and the next start must merge it with the
        // old folder and then remove it.
        Directory.CreateDirectory(Path.Combine(company, "Jaltador.migrating"));
        File.WriteAllText(Path.Combine(company, "Jaltador.migrating", "soundVolume"), "f:0.5");
        var p = Game.Start(null, preferences);
        p.See("ورود و ادامه بازی");
        foreach (var value in new[] { "onboarding-v1", "soundVolume" }) Assert.True(File.Exists(Path.Combine(company, "Jaltador", value)));
        Assert.False(Directory.Exists(Path.Combine(company, "Jaltador.migrating")));
    }

    [Fact]
    public void StartsWhereTheRegistryLibraryIsAbsent()
    {
        Game.Start();
        string build = AppContext.BaseDirectory, folder = Directory.CreateTempSubdirectory().FullName;
        // Every file except the registry library is copied and each subfolder is linked, which
        // gives a build without that library.
        foreach (var file in Directory.GetFiles(build)) if (Path.GetFileName(file) != "advapi32.dll.so") File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
        foreach (var directory in Directory.GetDirectories(build)) Directory.CreateSymbolicLink(Path.Combine(folder, Path.GetFileName(directory)), directory);
        using var player = Process.Start(new ProcessStartInfo("dotnet", [Path.Combine(folder, "Player.dll")]) { RedirectStandardInput = true, RedirectStandardOutput = true });
        // Commands on standard input wait and then print the screen, and closing input ends the
        // run.
        player.StandardInput.Write("wait 3\nscreen\n");
        player.StandardInput.Close();
        string screen = player.StandardOutput.ReadToEnd();
        player.WaitForExit();
        Assert.Equal(0, player.ExitCode);
        Assert.Contains("(ورود و ادامه بازی)", screen);
    }

    [Fact]
    public void DeviceSignInIsKeptAndBindsTheDevice()
    {
        string device = Guid.NewGuid().ToString();
        Game.Start(device).Home();
        Game.Start(device, Preferences).See("درود، ");
        // The server key of a device is the lowercase hex SHA-256 of a fixed prefix followed by
        // the device id.
        string key = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes("com.jaltador.citygame/device/v1/" + device)));
        Assert.True(new Device(key).Send("GET", "/api/me")["profile"].Value<bool>("deviceBound"));
    }

    [Fact]
    public void SignInWithoutDeviceIdentityIsRefused()
    {
        // Passing n/a as the device makes the device identity unavailable.
        var p = Game.Start("n/a");
        p.Press("ورود و ادامه بازی");
        p.See("شناسه دستگاه در دسترس نیست");
        p.Press("باشه");
        p.See("تلاش دوباره و ادامه بازی");
    }

    [Fact]
    public void ExpiredSessionOrNewEpochLeadsBackToWelcome()
    {
        var p = Game.Start().Home();
        // After the restart the stored session is no longer valid, so the next server call leads
        // back to welcome.
        Game.Restart();
        p.Press("Region 0");
        p.See("ورود و ادامه بازی");
        Assert.True(p.Shows("نشست شما معتبر نیست"));
        Game.Start().Home();
        // A different epoch option also discards the stored session.
        Game.Start(null, Preferences, o => o.Epoch = "2").See("ورود و ادامه بازی");
    }

    [Fact]
    public void PersianTextIsJoinedOrderedAndItsDigitsConverted()
    {
        // Digits keeps the minus sign.
        Assert.Equal("-۱۲۳۴", Persian.Digits(-1234));
        // LatinDigits accepts Persian, Arabic-Indic and Latin digits mixed together.
        Assert.Equal("1234", Persian.LatinDigits("۱۲٣4"));
        // Shape is checked for letter joining, reversed order for display, the zero-width
        // non-joiner, embedded Latin text, isolate marks, brackets and line breaks.
        Assert.Equal("\uFEE1\uFEFC\uFEB3", Persian.Shape("سلام"));
        Assert.Equal("\uFEA9\uFEEE\uFEB7\uFBFD\uFEE3", Persian.Shape("می\u200Cشود"));
        Assert.Equal("(\uFEE5\uFE8D\uFEAE\uFEEC\uFE97) 0.9.4 \uFEEA\uFEA8\uFEB4\uFEE7", Persian.Shape("نسخه 0.9.4 (تهران)"));
        Assert.Equal("A-1 b \uFEAA\uFB90", Persian.Shape("کد \u2066A-1 b\u2069"));
        Assert.Equal("abc (x)\n\uFEEE\uFE97\u064E", Persian.Shape("abc (x)\nتَو"));
    }

    [Fact]
    public void JalaliDatesAreInTehranTime()
    {
        // Both instants are shown at the Tehran offset of 3:30, so 21:00 and 20:00 UTC become
        // 00:30 and 23:30.
        Assert.Equal("۱۴۰۳/۰۱/۰۱  ۰۰:۳۰", App.Jalali(new DateTimeOffset(2024, 3, 19, 21, 0, 0, TimeSpan.Zero)));
        Assert.Equal("۱۴۰۲/۰۴/۱۰  ۲۳:۳۰", App.Jalali(new DateTimeOffset(2023, 7, 1, 20, 0, 0, TimeSpan.Zero)));
    }
}
