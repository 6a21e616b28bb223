// Runs the game as a person would: the player on the engine stand-in, against the server
// stand-in started in this process, with frames stepped fast.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Net.Http;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Jaltador.Tests;

public static class Game
{
    static GameServer.Server server;
    public static readonly GameServer.Options Options = new() { Port = new Uri(Config.Value<string>("serverUrl")).Port };
    static JObject Config => JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "config.json")));
    public static TimeSpan Clock;
    static readonly Queue<int> dice = new();

    [DllImport("libc")]
    static extern int setenv(string name, string value, int overwrite);

    /// <summary>
    /// A random source whose dice come from the test while it has some queued.
    /// </summary>
    sealed class Dice : System.Random
    {
        public override int Next(int min, int max) => min == 1 && max == 7 && dice.Count > 0 ? dice.Dequeue() : base.Next(min, max);
    }

    /// <summary>
    /// A fresh server (its state forgotten) with the current options.
    /// </summary>
    public static void Restart()
    {
        server?.Stop();
        server = new GameServer.Server(Options) { Now = () => DateTimeOffset.UtcNow + Clock };
        typeof(GameServer.Server).GetField("random", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(server, new Dice());
        server.Start();
    }

    public static void StopServer() => server.Stop();
    public static void ResumeServer() => server.Start();

    /// <summary>
    /// The newest room on the server, to arrange a situation in it.
    /// </summary>
    internal static GameServer.Room Room =>
        ((Dictionary<string, GameServer.Room>)typeof(GameServer.Server).GetField("rooms", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server)).Values.Last();

    public static void Roll(params int[] values) { foreach (int v in values) dice.Enqueue(v); }

    /// <summary>
    /// A new start of the game on a device, with its preferences folder (new ones by default).
    /// </summary>
    public static Player Start(string device = null, string preferences = null, Action<GameServer.Options> server = null)
    {
        var defaults = new GameServer.Options { Port = Options.Port };
        Options.LatestCode = defaults.LatestCode; Options.LatestName = defaults.LatestName; Options.Mandatory = false; Options.MinCode = 0; Options.Epoch = defaults.Epoch;
        server?.Invoke(Options);
        Clock = TimeSpan.Zero; dice.Clear();
        if (Game.server == null) Restart();
        preferences ??= Directory.CreateTempSubdirectory().FullName;
        Environment.SetEnvironmentVariable("ADVAPI32_ROOT", preferences);
        setenv("ADVAPI32_ROOT", preferences, 1);
        Environment.SetEnvironmentVariable("UNITY_DEVICE_ID", device ?? Guid.NewGuid().ToString());
        return new Player();
    }

    /// <summary>
    /// Steps frames until the condition holds; fails with the screen when it does not in time.
    /// </summary>
    public static void Until(this Player p, Func<bool> condition, double seconds = 20)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.UtcNow > end) Assert.Fail("Timed out; " + p.Screen());
            for (int i = 0; i < 4; i++) { p.Frame(); Thread.Sleep(1); }
        }
    }

    public static void Frames(this Player p, int count) { for (int i = 0; i < count; i++) { p.Frame(); Thread.Sleep(1); } }

    /// <summary>
    /// Whether a visible text's raw value (its object's name) or a control holds this text.
    /// </summary>
    public static bool Shows(this Player p, string text) =>
        p.Items().Any(i => i is Text t ? t.name.Contains(text) : ((Player.Control)i).Label.Contains(text) || ((Player.Control)i).Name.Contains(text));

    public static void See(this Player p, string text, double seconds = 20) => p.Until(() => p.Shows(text), seconds);

    /// <summary>
    /// Waits for an enabled control by name or label, then taps it.
    /// </summary>
    public static void Press(this Player p, string name)
    {
        // A reply that lands between press and release redraws the page, so a tap waits until no
        // request has been out for a dozen frames.
        int quiet = 0;
        p.Until(() => (quiet = Host.PendingRequests == 0 ? quiet + 1 : 0) > 2 && p.Controls().Any(c => (c.Name == name || c.Label == name) && c.Enabled));
        Assert.True(p.Click(name));
        p.Frames(3);
    }

    public static string Text(this Player p, string prefix) =>
        p.Items().OfType<Text>().Select(t => t.name).First(n => n.StartsWith(prefix));

    /// <summary>
    /// Signs in from the welcome screen and skips the onboarding, ending on the home page.
    /// </summary>
    public static Player Home(this Player p)
    {
        p.Press("ورود و ادامه بازی");
        p.Press("رد کردن آموزش");
        p.See("درود، ");
        return p;
    }

    /// <summary>
    /// Starts a solo game on Tehran from the home page's map.
    /// </summary>
    public static Player Solo(this Player p)
    {
        p.Press("Region 0");
        p.See("نوبت شماست");
        return p;
    }

    /// <summary>
    /// Creates a private room from the home page, seats a friend's device and starts the game.
    /// </summary>
    public static Device Friend(this Player p)
    {
        p.Press("ساخت بازی خصوصی");
        p.Press("ساخت اتاق • ۱ سکه");
        p.See("کد اتاق");
        var friend = new Device();
        friend.Send("POST", "/api/join", new JObject { ["roomId"] = Room.Id, ["password"] = Room.Password });
        p.Press("شروع بازی");
        p.See("نوبت شماست");
        return friend;
    }
}

/// <summary>
/// Another person's device, talking to the server as the client does, for a second seat.
/// </summary>
public sealed class Device
{
    static readonly HttpClient http = new();
    readonly string token;

    public Device(string key = null) => token = Send("POST", "/api/auth/device", new JObject { ["key"] = key ?? Guid.NewGuid().ToString() }).Value<string>("token");

    public JObject Send(string method, string path, JObject body = null)
    {
        var request = new HttpRequestMessage(new HttpMethod(method), "http://127.0.0.1:" + Game.Options.Port + path);
        request.Headers.Add("X-App-Version", "18");
        if (token != null) request.Headers.Add("Authorization", "Bearer " + token);
        if (body != null) request.Content = new StringContent(body.ToString(), Encoding.UTF8, "application/json");
        var response = http.Send(request);
        var answer = JObject.Parse(response.Content.ReadAsStringAsync().Result);
        Assert.True(response.IsSuccessStatusCode, answer.ToString());
        return answer;
    }
}
