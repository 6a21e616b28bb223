// Stand-in of the game's server (shared/api.md): the command line, HTTP routing, profiles and snapshots; state in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace GameServer;

public sealed class Options
{
    public int Port { get; set; } = 5080;
    public int LatestCode { get; set; } = 18;
    public string LatestName { get; set; } = "0.9.3";
    public bool Mandatory { get; set; }
    public int MinCode { get; set; }
    public string Epoch { get; set; } = "1";

    public static Options Parse(string[] args)
    {
        var o = new Options();
        for (int i = 0; i < args.Length; i++)
            switch (args[i])
            {
                case "--port": o.Port = int.Parse(args[++i]); break;
                case "--latest-code": o.LatestCode = int.Parse(args[++i]); break;
                case "--latest-name": o.LatestName = args[++i]; break;
                case "--mandatory": o.Mandatory = true; break;
                case "--min-code": o.MinCode = int.Parse(args[++i]); break;
                case "--epoch": o.Epoch = args[++i]; break;
                default: throw new ArgumentException("unknown option: " + args[i]);
            }
        return o;
    }
}

static class Program
{
    static void Main(string[] args)
    {
        var options = Options.Parse(args);
        new Server(options).Start();
        Console.WriteLine("Game server stand-in listening on http://127.0.0.1:" + options.Port + "/");
        Thread.Sleep(Timeout.Infinite);
    }
}

sealed class ApiError : Exception
{
    public int Status { get; }
    public ApiError(int status, string message) : base(message) { Status = status; }
}

sealed class LedgerEntry
{
    public int Amount;
    public string Reason;
    public DateTimeOffset At;
}

sealed class Profile
{
    public string Id, Name, Piece = "car", RoomId;
    public int Gold, Score, Avatar, UnlockedCity;
    public List<int> AvatarRows = new() { 0 }, UnlockedProvinces = new() { 0 }, WonProvinces = new();
    public DateTimeOffset? LastDaily;
    public DateTimeOffset LastSeen;
    public bool DeviceBound;
    public List<LedgerEntry> Ledger = new(); // newest first
    public List<DateTimeOffset> ChatTimes = new();
}

public sealed partial class Server
{
    static readonly JsonSerializerSettings JsonSettings = new() { ContractResolver = new CamelCasePropertyNamesContractResolver(), DateFormatString = "o" };
    readonly Options options;
    readonly object gate = new();
    readonly Random random = new();
    readonly List<Profile> profiles = new();
    readonly Dictionary<string, Profile> byKey = new(), byToken = new();
    HttpListener listener;

    // Every time-driven rule reads this clock, so a test can move time forward.
    public Func<DateTimeOffset> Now { get; set; } = () => DateTimeOffset.UtcNow;

    public Server(Options options) { this.options = options; }

    public void Start()
    {
        listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + options.Port + "/");
        listener.Start();
        var running = listener;
        new Thread(() => Listen(running)) { IsBackground = true }.Start();
    }

    public void Stop()
    {
        listener?.Close();
        listener = null;
    }

    void Listen(HttpListener running)
    {
        while (true)
        {
            HttpListenerContext context;
            try { context = running.GetContext(); }
            catch { return; } // closed by Stop
            ThreadPool.QueueUserWorkItem(_ => Handle(context));
        }
    }

    void Handle(HttpListenerContext context)
    {
        int status = 200;
        string type = "application/json; charset=utf-8";
        byte[] bytes;
        try
        {
            lock (gate) // the answer holds live state, so it is written out under the lock too
            {
                object answer = Route(context.Request);
                if (answer is byte[] file) { bytes = file; type = context.Request.Url.AbsolutePath.EndsWith(".png") ? "image/png" : "video/mp4"; }
                else bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer, JsonSettings));
            }
        }
        catch (Exception e)
        {
            status = e is ApiError api ? api.Status : 500;
            bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { error = e is ApiError ? e.Message : "خطای سرور: " + e.Message }));
        }
        try
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = type;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes);
            context.Response.Close();
        }
        catch { } // the client went away
    }

    static ApiError Fail(string message, int status = 400) => new(status, message);

    object Route(HttpListenerRequest request)
    {
        string path = request.Url.AbsolutePath, method = request.HttpMethod;
        if (method == "GET" && path.StartsWith("/media/")) return Data.MediaFile(path.Substring(7)) ?? throw Fail("فایل پیدا نشد", 404);
        if (!path.StartsWith("/api/")) throw Fail("مسیر پیدا نشد", 404);
        // The version check must answer old clients too: it tells them what to install.
        if (method == "GET" && path == "/api/app/version")
            return new { membershipEpoch = options.Epoch, deferred = false, mandatory = options.Mandatory, downloadPath = "/downloads/Jaltador.apk", latest = new { code = options.LatestCode, name = options.LatestName } };
        // A missing header counts as code 0.
        int.TryParse(request.Headers["X-App-Version"], out int code);
        if (code < options.MinCode) throw Fail("این نسخه برنامه قدیمی است؛ لطفاً برنامه را به\u200Cروز کنید.", 426);
        JObject body = ReadBody(request);
        Tick();
        if (method == "POST" && path == "/api/auth/device") return SignIn(body);
        if (method == "GET" && path == "/api/help") return new { slides = Data.Help };

        string auth = request.Headers["Authorization"] ?? "";
        if (!auth.StartsWith("Bearer ") || !byToken.TryGetValue(auth.Substring(7), out var me))
            throw Fail("نشست شما معتبر نیست؛ دوباره وارد شوید.", 401);
        me.LastSeen = Now();
        switch (method + " " + path)
        {
            case "GET /api/me": break;
            case "POST /api/device/bind": me.DeviceBound = true; break;
            case "POST /api/daily": return Daily(me);
            case "GET /api/wallet": return new { profile = ProfileView(me), ledger = me.Ledger };
            case "GET /api/leaderboard": return Leaderboard(me);
            case "POST /api/piece": SetPiece(me, body.Value<string>("piece")); break;
            case "POST /api/profile/avatar": SetAvatar(me, Int(body, "avatar"), body.Value<bool?>("unlock") == true); break;
            case "POST /api/profile/name": Rename(me, body.Value<string>("name")); break;
            case "POST /api/province/unlock": UnlockProvince(me, Int(body, "province")); break;
            case "POST /api/solo": return Snapshot(me, Solo(me, body));
            case "POST /api/rooms": return Snapshot(me, CreateRoom(me, body));
            case "POST /api/join": return Snapshot(me, Join(me, body));
            case "POST /api/match": return Snapshot(me, Match(me, body));
            default: return RoomCall(me, method, path, body);
        }
        return Snapshot(me, ActiveRoom(me));
    }

    object RoomCall(Profile me, string method, string path, JObject body)
    {
        var match = Regex.Match(path, "^/api/rooms/([^/]+)(/start|/leave|/action)?$");
        if (!match.Success || (method == "GET") != (match.Groups[2].Value == "")) throw Fail("مسیر پیدا نشد", 404);
        if (!rooms.TryGetValue(match.Groups[1].Value, out var room)) throw Fail("اتاق پیدا نشد", 404);
        switch (match.Groups[2].Value)
        {
            case "/start": StartRoom(me, room); break;
            case "/leave": Leave(me, room); break;
            case "/action": Act(me, room, body); break;
        }
        // Room calls show their room in any status while the player belongs to it.
        return Snapshot(me, me.RoomId == room.Id ? room : null);
    }

    static JObject ReadBody(HttpListenerRequest request)
    {
        string text = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
        if (string.IsNullOrWhiteSpace(text)) return new JObject();
        try { return JObject.Parse(text); }
        catch (JsonException) { throw Fail("درخواست نامعتبر است."); }
    }

    static int Int(JObject body, string key) => body[key]?.Type == JTokenType.Integer ? (int)body[key] : 0;

    // The room a plain snapshot shows: a lobby or a game in progress. A finished or cancelled room is shown by the
    // room calls only, so the client's "back home" (GET /api/me) leaves its results page.
    Room ActiveRoom(Profile me) =>
        me.RoomId != null && rooms.TryGetValue(me.RoomId, out var r) && (r.Status == "lobby" || r.Status == "playing") ? r : null;

    object SignIn(JObject body)
    {
        string key = body.Value<string>("key");
        if (string.IsNullOrEmpty(key)) throw Fail("شناسه دستگاه لازم است.");
        if (!byKey.TryGetValue(key, out var profile))
        {
            profile = new Profile { Id = "p" + (profiles.Count + 1), Name = Data.Names[random.Next(Data.Names.Length)], Avatar = random.Next(6) };
            Credit(profile, 100, "welcome");
            profiles.Add(profile);
            byKey[key] = profile;
        }
        string token = Guid.NewGuid().ToString("N");
        byToken[token] = profile;
        return new { token };
    }

    void Credit(Profile p, int amount, string reason)
    {
        p.Gold += amount;
        p.Ledger.Insert(0, new LedgerEntry { Amount = amount, Reason = reason, At = Now() });
    }

    void Pay(Profile p, int amount, string reason)
    {
        if (p.Gold < amount) throw Fail("سکه کافی ندارید.", 402);
        Credit(p, -amount, reason);
    }

    static object ProfileView(Profile p) => new
    {
        p.Id, p.Name, p.Gold, p.Score, p.Avatar, p.AvatarRows, p.Piece, p.UnlockedCity, p.UnlockedProvinces, p.WonProvinces,
        lastDaily = p.LastDaily?.ToString("o") ?? "", p.DeviceBound
    };

    int ChatRemaining(Profile p)
    {
        p.ChatTimes.RemoveAll(t => t <= Now().AddMinutes(-5));
        return Math.Max(0, 3 - p.ChatTimes.Count);
    }

    Dictionary<string, object> Snapshot(Profile me, Room room, int dailyAward = 0)
    {
        var s = new Dictionary<string, object>
        {
            ["serverNow"] = Now(),
            ["profile"] = ProfileView(me),
            ["cities"] = Data.Cities.Select(name => new { name }),
            ["names"] = Data.Names,
            ["chatRemaining"] = ChatRemaining(me),
            ["room"] = room
        };
        if (dailyAward > 0) s["dailyAward"] = dailyAward;
        if (room == null) return s;
        s["board"] = Data.Board;
        s["presence"] = room.Players.Select(p => new { id = p.Id, online = p.IsBot || p.Profile.LastSeen >= Now().AddSeconds(-15) });
        s["rents"] = room.Deeds.Keys.OrderBy(i => i).Select(i => RentView(room, i));
        s["media"] = Data.Media;
        return s;
    }

    object Daily(Profile me)
    {
        // Days count in Tehran time (UTC+3:30); a second call the same day pays nothing.
        var tehran = TimeSpan.FromHours(3.5);
        bool due = me.LastDaily == null || me.LastDaily.Value.ToOffset(tehran).Date < Now().ToOffset(tehran).Date;
        if (due)
        {
            Credit(me, 20, "daily");
            me.LastDaily = Now();
        }
        return Snapshot(me, ActiveRoom(me), due ? 20 : 0);
    }

    object Leaderboard(Profile me)
    {
        var ranked = profiles.OrderByDescending(p => p.Score).ToList(); // stable: earlier profiles first on a tie
        int lower = profiles.Count(p => p.Score < me.Score);
        return new
        {
            top = ranked.Take(10).Select((p, i) => new { id = p.Id, name = p.Name, avatar = p.Avatar, score = p.Score, rank = i + 1 }),
            self = new { rank = ranked.IndexOf(me) + 1 },
            total = profiles.Count,
            percentile = Math.Round(100.0 * lower / profiles.Count, 1)
        };
    }

    static void SetPiece(Profile me, string piece)
    {
        if (!Data.Pieces.Contains(piece)) throw Fail("این مهره وجود ندارد.");
        me.Piece = piece;
    }

    void SetAvatar(Profile me, int avatar, bool unlock)
    {
        if (avatar < 0 || avatar > 47) throw Fail("این چهره وجود ندارد.");
        int row = avatar / 6;
        if (!me.AvatarRows.Contains(row))
        {
            if (!unlock) throw Fail("این ردیف چهره\u200Cها هنوز باز نشده است.");
            Pay(me, 200 << Math.Max(0, row - 1), "avatar-row:" + row);
            me.AvatarRows.Add(row);
        }
        me.Avatar = avatar;
    }

    void Rename(Profile me, string name)
    {
        if (!Data.Names.Contains(name)) throw Fail("این نام در فهرست نام\u200Cهای شاهنامه نیست.");
        Pay(me, 10, "rename");
        me.Name = name;
    }

    void UnlockProvince(Profile me, int province)
    {
        if (province < 0 || province >= Data.Cities.Length) throw Fail("این منطقه وجود ندارد.");
        if (me.UnlockedProvinces.Contains(province)) throw Fail("این منطقه از قبل باز است.");
        Pay(me, 1000, "province:" + province);
        me.UnlockedProvinces.Add(province);
    }

    // A solo win opens the region's neighbours, the next city of the journey, and pays a reward.
    void WinRegion(Profile me, int region)
    {
        if (!me.WonProvinces.Contains(region)) me.WonProvinces.Add(region);
        foreach (int n in Data.Neighbours[region]) if (!me.UnlockedProvinces.Contains(n)) me.UnlockedProvinces.Add(n);
        me.UnlockedCity = Math.Max(me.UnlockedCity, Math.Min(region + 1, Data.Cities.Length - 1));
        Credit(me, 50, "province-reward:" + region);
    }
}
