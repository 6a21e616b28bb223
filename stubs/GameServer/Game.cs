// Stand-in of the game's server: rooms, lobbies and the plain board-game rules of shared/api.md.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer;

sealed class Player
{
    public string Id, Name, Piece, Status = "playing", CreditorId = "";
    public int Avatar, Cash = 1500, Position, Jail, JailCards, TurnsPlayed;
    public bool IsBot, Out;
    public List<int> TransferredTiles = new();
    [JsonIgnore] public Profile Profile;
    [JsonIgnore] public string Reason; // why the player left the game, for the results
}

sealed class Deed { public string Owner; public int Level; public bool Mortgaged; }

sealed class Auction { public int Tile, Bid; public List<string> Passed = new(); }

sealed class ChatLine { public int Sequence, Message; public string PlayerId; }

sealed class MediaPause { public int RemainingTurnSeconds; }

sealed class Trade
{
    public string From, To;
    public List<int> GiveTiles, TakeTiles;
    public int GiveCash, TakeCash, RemainingTurnSeconds;
    public DateTimeOffset ExpiresAt;
}

sealed class Room
{
    public string Id, Password, Status = "lobby", Mode, HostId, Phase = "roll", LastBidder = "";
    public bool Public, Solo, TurnActionTaken;
    public int Fee, Pot, Turn, TurnCount, RollSequence, Doubles, BidSequence, LastBid, EventSequence;
    public List<Player> Players = new();
    public int[] Dice = { 0, 0 };
    public int? Offered;
    public Dictionary<int, Deed> Deeds = new();
    public Auction Auction;
    public DateTimeOffset? Deadline, TurnDeadline;
    public List<ChatLine> Chats = new();
    public List<string> Log = new();
    public Trade Trade;
    public object PendingCard => null; // cards act at once here
    public MediaPause MediaPause;
    public List<object> Results;
    [JsonIgnore] public int CityLevel;
    [JsonIgnore] public DateTimeOffset LobbySince;
    [JsonIgnore] public Player Current => Players[Turn];
}

public sealed partial class Server
{
    const int TurnSeconds = 60, BotMargin = 100;
    readonly Dictionary<string, Room> rooms = new();
    int botCount;

    // ---- lobbies ----

    static string Mode(JObject body)
    {
        string mode = body.Value<string>("mode");
        return mode is "quick" or "classic" or "survival" ? mode : throw Fail("حالت بازی نامعتبر است.");
    }

    void EnsureFree(Profile me)
    {
        if (ActiveRoom(me) != null) throw Fail("شما هنوز در یک بازی یا اتاق انتظار هستید.", 409);
    }

    Room NewRoom(Profile host, string mode, int fee)
    {
        string id;
        do id = random.Next(10000000, 100000000).ToString(); while (rooms.ContainsKey(id));
        var room = new Room { Id = id, Password = random.Next(1000000).ToString("D6"), Mode = mode, Fee = fee, HostId = host.Id, LobbySince = Now() };
        rooms[id] = room;
        Seat(room, host);
        return room;
    }

    static void Seat(Room room, Profile p)
    {
        room.Players.Add(new Player { Id = p.Id, Name = p.Name, Avatar = p.Avatar, Piece = p.Piece, Profile = p });
        p.RoomId = room.Id;
    }

    void AddBot(Room room)
    {
        var names = Data.Names.Except(room.Players.Select(p => p.Name)).ToList();
        room.Players.Add(new Player
        {
            Id = "bot-" + ++botCount, Name = names[random.Next(names.Count)], Avatar = random.Next(48),
            Piece = Data.Pieces[random.Next(Data.Pieces.Length)], IsBot = true
        });
    }

    Room Solo(Profile me, JObject body)
    {
        string mode = Mode(body);
        int level = Int(body, "cityLevel");
        if (level < 0 || level >= Data.Cities.Length || !(me.UnlockedProvinces.Contains(level) || level <= me.UnlockedCity))
            throw Fail("این منطقه هنوز باز نشده است.", 403);
        EnsureFree(me);
        var room = NewRoom(me, mode, 0);
        room.Solo = true;
        room.CityLevel = level;
        AddBot(room);
        AddBot(room);
        StartGame(room);
        return room;
    }

    Room CreateRoom(Profile me, JObject body)
    {
        string mode = Mode(body);
        EnsureFree(me);
        if (me.Gold < 1) throw Fail("سکه کافی ندارید.", 402);
        var room = NewRoom(me, mode, Math.Max(0, Int(body, "fee")));
        Pay(me, 1, "private-create:" + room.Id);
        return room;
    }

    Room Join(Profile me, JObject body)
    {
        if (!rooms.TryGetValue(body.Value<string>("roomId") ?? "", out var room)) throw Fail("اتاقی با این کد پیدا نشد.", 404);
        if (room.Password != body.Value<string>("password")) throw Fail("رمز اتاق درست نیست.", 403);
        if (me.RoomId == room.Id && room.Status == "lobby") return room;
        if (room.Status != "lobby") throw Fail("این بازی دیگر بازیکن تازه نمی\u200Cپذیرد.", 409);
        if (room.Players.Count >= 4) throw Fail("اتاق پر است.", 409);
        EnsureFree(me);
        if (me.Gold < room.Fee) throw Fail("سکه کافی برای ورودی این اتاق ندارید.", 402);
        Seat(room, me);
        return room;
    }

    // A public lobby starts as soon as a second person matches; alone, Tick fills it with computer players.
    Room Match(Profile me, JObject body)
    {
        string mode = Mode(body);
        EnsureFree(me);
        if (me.Gold < 10) throw Fail("برای بازی عمومی ۱۰ سکه لازم است.", 402);
        var room = rooms.Values.FirstOrDefault(r => r.Public && r.Status == "lobby" && r.Mode == mode && r.Players.Count < 4);
        if (room == null)
        {
            room = NewRoom(me, mode, 10);
            room.Public = true;
            return room;
        }
        Seat(room, me);
        StartGame(room);
        return room;
    }

    void StartRoom(Profile me, Room room)
    {
        if (room.HostId != me.Id) throw Fail("فقط میزبان می\u200Cتواند بازی را شروع کند.", 403);
        if (room.Status != "lobby") throw Fail("این بازی پیش\u200Cتر شروع شده است.", 409);
        if (room.Players.Count < 2) throw Fail("برای شروع دست\u200Cکم دو بازیکن لازم است.", 409);
        StartGame(room);
    }

    void Leave(Profile me, Room room)
    {
        if (me.RoomId != room.Id) return;
        me.RoomId = null;
        var p = room.Players.First(x => x.Id == me.Id);
        if (room.Status == "lobby")
        {
            room.Players.Remove(p);
            if (room.HostId == me.Id) room.Status = "cancelled";
        }
        else if (room.Status == "playing" && !p.Out)
        {
            Log(room, p.Name + " تسلیم شد");
            GoOut(room, p, null, "تسلیم شد");
            AfterAction(room);
        }
    }

    void StartGame(Room room)
    {
        room.Status = "playing";
        // Every seat puts the fee into the pot; the house pays for computer players.
        foreach (var p in room.Players.Where(p => !p.IsBot && room.Fee > 0)) Credit(p.Profile, -room.Fee, "entry:" + room.Id);
        room.Pot = room.Fee * room.Players.Count;
        room.Turn = 0;
        BeginTurn(room);
        RunBots(room);
    }

    // ---- time ----

    // Time-driven changes happen when any request arrives.
    void Tick()
    {
        var now = Now();
        foreach (var room in rooms.Values.ToList())
        {
            if (room.Status == "lobby" && room.Public && now >= room.LobbySince.AddSeconds(8))
            {
                while (room.Players.Count < 4) AddBot(room);
                StartGame(room);
            }
            if (room.Status != "playing") continue;
            if (room.Auction != null && now >= room.Deadline) EndAuction(room);
            if (room.Trade != null && now >= room.Trade.ExpiresAt) CloseTrade(room, false, "مهلت معامله تمام شد");
            if (room.Auction == null && room.Trade == null && room.MediaPause == null && now >= room.TurnDeadline)
            {
                Log(room, "زمان نوبت تمام شد: " + room.Current.Name);
                NextTurn(room);
            }
            AfterAction(room);
        }
    }

    int RemainingSeconds(Room room) => Math.Max(0, (int)Math.Ceiling((room.TurnDeadline.Value - Now()).TotalSeconds));

    // ---- turns ----

    void Log(Room room, string line)
    {
        room.Log.Add(line);
        if (room.Log.Count > 30) room.Log.RemoveAt(0);
        room.EventSequence++;
    }

    void BeginTurn(Room room)
    {
        room.Phase = "roll";
        room.Doubles = 0;
        room.TurnActionTaken = false;
        room.Offered = null;
        room.MediaPause = null;
        room.TurnDeadline = Now().AddSeconds(TurnSeconds);
    }

    // Ends the current turn (an open offer is declined); the game may end here, else the next player still in starts.
    void NextTurn(Room room)
    {
        room.Current.TurnsPlayed++;
        room.TurnCount++;
        room.Offered = null;
        if (Ended(room)) return;
        do room.Turn = (room.Turn + 1) % room.Players.Count; while (room.Current.Out);
        BeginTurn(room);
    }

    // After every change: finish on the mode's limit, move past a player who is out, let computer players play.
    void AfterAction(Room room)
    {
        if (room.Status != "playing" || Ended(room)) return;
        if (room.Current.Out) NextTurn(room);
        RunBots(room);
    }

    bool Ended(Room room)
    {
        var left = room.Players.Where(p => !p.Out).ToList();
        // With no person left in, the computer players would play on alone: the game ends.
        bool over = left.Count <= 1 || left.All(p => p.IsBot)
            || (room.Mode == "quick" && left.All(p => p.TurnsPlayed >= 15))
            || (room.Mode == "classic" && room.TurnCount >= 200);
        if (over) Finish(room);
        return over;
    }

    void RunBots(Room room)
    {
        for (int guard = 0; guard < 1000 && room.Status == "playing" && room.Current.IsBot; guard++)
        {
            var bot = room.Current;
            if (bot.Jail > 0 && (bot.JailCards > 0 || bot.Cash >= 50 + BotMargin)) Bail(room, bot);
            while (!bot.Out && room.Phase == "roll")
            {
                Roll(room, bot);
                if (room.Offered is int tile)
                {
                    if (bot.Cash >= Data.Board[tile].Price + BotMargin) Buy(room, bot);
                    else room.Offered = null;
                }
            }
            if (room.Status == "playing" && !Ended(room)) NextTurn(room);
        }
    }

    Player Find(Room room, string id) => room.Players.First(p => p.Id == id);

    static string Owner(Room room, int tile) => room.Deeds.TryGetValue(tile, out var d) ? d.Owner : null;

    void Act(Profile me, Room room, JObject body)
    {
        if (me.RoomId != room.Id) throw Fail("شما در این اتاق نیستید.", 403);
        if (room.Status != "playing") throw Fail("بازی در جریان نیست.", 409);
        var p = Find(room, me.Id);
        string action = body.Value<string>("action");
        int tile = Int(body, "tile");
        if (!(action is "chat" or "bid" or "acceptTrade" or "rejectTrade") && (room.Current != p || p.Out))
            throw Fail("نوبت شما نیست.", 409);
        if (action is "build" or "sell" or "mortgage" && (tile < 0 || tile >= 40 || Owner(room, tile) != p.Id))
            throw Fail("این ملک در اختیار شما نیست.");
        switch (action)
        {
            case "roll": Roll(room, p); break;
            case "buy": Buy(room, p); break;
            case "auction": StartAuction(room); break;
            case "bid": Bid(room, p, Int(body, "amount")); break;
            case "bail": Bail(room, p); break;
            case "end":
                if (room.Phase != "end") throw Fail("ابتدا تاس بریزید.", 409);
                if (room.Offered != null || room.Auction != null || room.Trade != null) throw Fail("ابتدا کار خرید، مزایده یا معامله را تمام کنید.", 409);
                NextTurn(room);
                break;
            case "build": case "sell": Build(room, p, tile, action == "build"); break;
            case "mortgage": Mortgage(room, p, tile); break;
            case "trade": OfferTrade(room, p, body); break;
            case "acceptTrade": case "rejectTrade":
                if (room.Trade?.To != p.Id) throw Fail("پیشنهاد معامله\u200Cای برای شما نیست.", 409);
                CloseTrade(room, action == "acceptTrade", action == "acceptTrade" ? "معامله پذیرفته شد" : "معامله رد شد");
                break;
            case "chat": Chat(room, p, me, Int(body, "amount")); break;
            case "mediaOpen": case "mediaClose":
                if (!room.Solo) throw Fail("توقف زمان فقط در بازی تک\u200Cنفره است.", 409);
                // While a place's media is open the turn clock stands still; closing it restarts the clock.
                if (action == "mediaOpen") room.MediaPause ??= new MediaPause { RemainingTurnSeconds = RemainingSeconds(room) };
                else if (room.MediaPause != null)
                {
                    room.TurnDeadline = Now().AddSeconds(room.MediaPause.RemainingTurnSeconds);
                    room.MediaPause = null;
                }
                break;
            default: throw Fail("این کار شناخته نیست.");
        }
        AfterAction(room);
    }

    // ---- moves ----

    void Roll(Room room, Player p)
    {
        if (room.Phase != "roll") throw Fail("در این نوبت دیگر تاس نمی\u200Cریزید.", 409);
        if (room.Offered != null || room.Auction != null) throw Fail("ابتدا درباره ملک پیشنهادی تصمیم بگیرید.", 409);
        int a = random.Next(1, 7), b = random.Next(1, 7);
        room.Dice = new[] { a, b };
        room.RollSequence++;
        room.TurnActionTaken = true;
        Log(room, p.Name + " تاس آورد: " + Data.Digits(a) + " و " + Data.Digits(b));
        bool pair = a == b;
        if (p.Jail > 0)
        {
            // In jail: a pair frees; otherwise the stay counts down, and the last try pays 50 and moves.
            room.Phase = "end";
            room.Doubles = 0;
            if (!pair && --p.Jail > 0) return;
            p.Jail = 0;
            Log(room, p.Name + " از زندان آزاد شد");
            if (!pair && Charge(room, p, null, 50)) return;
            Move(room, p, a + b);
            return;
        }
        if (pair && ++room.Doubles == 3) { ToJail(room, p); return; }
        if (!pair) room.Doubles = 0;
        room.Phase = pair ? "roll" : "end";
        Move(room, p, a + b);
    }

    void Move(Room room, Player p, int steps)
    {
        if (p.Position + steps >= 40)
        {
            p.Cash += 200;
            Log(room, p.Name + " از آغاز گذشت و ۲۰۰ اعتبار گرفت");
        }
        p.Position = (p.Position + steps) % 40;
        var t = Data.Board[p.Position];
        switch (t.Kind)
        {
            case "gojail": ToJail(room, p); break;
            case "tax":
                int tax = t.Index == 4 ? 200 : 100;
                Log(room, p.Name + " " + Data.Digits(tax) + " اعتبار مالیات پرداخت کرد");
                Charge(room, p, null, tax);
                break;
            case "card": Card(room, p); break;
            case "property": case "station": case "utility":
                string owner = Owner(room, t.Index);
                if (owner == null) room.Offered = t.Index;
                else if (owner == p.Id) Log(room, p.Name + " روی ملک خودش ایستاد");
                else if (room.Deeds[t.Index].Mortgaged) Log(room, "«" + t.Name + "» در رهن بانک است و اجاره ندارد");
                else
                {
                    var creditor = Find(room, owner);
                    int rent = Rent(room, t.Index);
                    Log(room, p.Name + " به " + creditor.Name + " " + Data.Digits(rent) + " اعتبار اجاره پرداخت کرد");
                    Charge(room, p, creditor, rent);
                }
                break;
        }
    }

    void ToJail(Room room, Player p)
    {
        p.Position = 10;
        p.Jail = 3;
        room.Phase = "end";
        room.Doubles = 0;
        Log(room, p.Name + " به زندان رفت");
    }

    void Card(Room room, Player p)
    {
        switch (random.Next(3))
        {
            case 0:
                Log(room, "کارت جدید: جریمهٔ سرعت غیرمجاز");
                Log(room, p.Name + " ۵۰ اعتبار جریمه پرداخت کرد");
                Charge(room, p, null, 50);
                break;
            case 1:
                Log(room, "کارت جدید: سود سپردهٔ بانکی");
                Log(room, p.Name + " ۵۰ اعتبار گرفت");
                p.Cash += 50;
                break;
            default:
                Log(room, "کارت جدید: کارت آزادی از زندان");
                Log(room, p.Name + " کارت آزادی از زندان گرفت");
                p.JailCards++;
                break;
        }
    }

    // Moves cash to the creditor (null: the bank); a payer left below zero is out. Returns true when it is.
    bool Charge(Room room, Player p, Player creditor, int amount)
    {
        p.Cash -= amount;
        if (creditor != null) creditor.Cash += amount;
        if (p.Cash >= 0) return false;
        Log(room, p.Name + " ورشکسته شد");
        GoOut(room, p, creditor, "ورشکسته شد");
        return true;
    }

    // Out of the game: the deeds go to the creditor, or back to the bank.
    void GoOut(Room room, Player p, Player creditor, string reason)
    {
        p.Out = true;
        p.Status = "lost";
        p.Reason = reason;
        p.Cash = Math.Max(0, p.Cash);
        p.CreditorId = creditor?.Id ?? "";
        foreach (int tile in room.Deeds.Where(d => d.Value.Owner == p.Id).Select(d => d.Key).OrderBy(i => i).ToList())
        {
            if (creditor == null) room.Deeds.Remove(tile);
            else { room.Deeds[tile].Owner = creditor.Id; p.TransferredTiles.Add(tile); }
        }
        if (room.Trade != null && (room.Trade.From == p.Id || room.Trade.To == p.Id)) CloseTrade(room, false, "معامله رد شد");
    }

    void Bail(Room room, Player p)
    {
        if (p.Jail == 0) throw Fail("در زندان نیستید.", 409);
        if (p.JailCards > 0) p.JailCards--;
        else if (p.Cash < 50) throw Fail("پول کافی برای وثیقه ندارید.");
        else p.Cash -= 50;
        p.Jail = 0;
        Log(room, p.Name + " از زندان آزاد شد");
    }

    // ---- deeds ----

    void Buy(Room room, Player p)
    {
        if (room.Offered is not int tile) throw Fail("ملکی برای خرید پیشنهاد نشده است.", 409);
        var t = Data.Board[tile];
        if (p.Cash < t.Price) throw Fail("پول کافی برای خرید ندارید.");
        p.Cash -= t.Price;
        room.Deeds[tile] = new Deed { Owner = p.Id };
        room.Offered = null;
        Log(room, p.Name + " «" + t.Name + "» را خرید");
    }

    void StartAuction(Room room)
    {
        if (room.Offered is not int tile) throw Fail("ملکی برای مزایده نیست.", 409);
        room.Offered = null;
        room.Auction = new Auction { Tile = tile };
        room.Deadline = Now().AddSeconds(10);
        Log(room, "مزایده «" + Data.Board[tile].Name + "» آغاز شد");
        // Computer players pass at once.
        room.Auction.Passed.AddRange(room.Players.Where(p => p.IsBot && !p.Out).Select(p => p.Id));
        MaybeEndAuction(room);
    }

    void Bid(Room room, Player p, int amount)
    {
        var auction = room.Auction ?? throw Fail("مزایده\u200Cای در جریان نیست.", 409);
        if (p.Out || auction.Passed.Contains(p.Id)) throw Fail("شما در این مزایده شرکت ندارید.", 409);
        if (amount <= auction.Bid) throw Fail("پیشنهاد باید از بالاترین پیشنهاد بیشتر باشد.");
        if (amount > p.Cash) throw Fail("پول کافی برای این پیشنهاد ندارید.");
        auction.Bid = amount;
        room.BidSequence++;
        room.LastBid = amount;
        room.LastBidder = p.Id;
        MaybeEndAuction(room);
    }

    // The auction closes early once everyone still in, other than the top bidder, has passed.
    void MaybeEndAuction(Room room)
    {
        string top = room.Auction.Bid > 0 ? room.LastBidder : null;
        if (room.Players.Where(p => !p.Out && p.Id != top).All(p => room.Auction.Passed.Contains(p.Id))) EndAuction(room);
    }

    void EndAuction(Room room)
    {
        var auction = room.Auction;
        room.Auction = null;
        room.Deadline = null;
        string name = Data.Board[auction.Tile].Name;
        if (auction.Bid == 0) { Log(room, "مزایده «" + name + "» بی\u200Cخریدار ماند"); return; }
        var winner = Find(room, room.LastBidder);
        room.Deeds[auction.Tile] = new Deed { Owner = winner.Id };
        Log(room, winner.Name + " «" + name + "» را در مزایده خرید");
        Charge(room, winner, null, auction.Bid);
    }

    void Build(Room room, Player p, int tile, bool build)
    {
        var t = Data.Board[tile];
        var group = Data.Board.Where(x => t.Kind == "property" && x.Group == t.Group).Select(x => x.Index).ToList();
        if (group.Count == 0 || group.Any(i => Owner(room, i) != p.Id || room.Deeds[i].Mortgaged))
            throw Fail("ساخت به همهٔ ملک\u200Cهای این رنگ، بدون رهن، نیاز دارد.");
        var deed = room.Deeds[tile];
        var levels = group.Select(i => room.Deeds[i].Level).ToList();
        int cost = 50 * (t.Group / 2 + 1);
        if (build)
        {
            if (deed.Level >= 5 || deed.Level > levels.Min()) throw Fail("ساخت باید یکنواخت باشد و بالاتر از هتل نمی\u200Cرود.");
            if (p.Cash < cost) throw Fail("پول کافی برای ساخت ندارید.");
            deed.Level++;
            p.Cash -= cost;
            Log(room, p.Name + " در «" + t.Name + "» ساختمان ساخت");
        }
        else
        {
            if (deed.Level == 0 || deed.Level < levels.Max()) throw Fail("فروش ساختمان باید یکنواخت باشد.");
            deed.Level--;
            p.Cash += cost / 2;
            Log(room, p.Name + " در «" + t.Name + "» ساختمان فروخت");
        }
    }

    void Mortgage(Room room, Player p, int tile)
    {
        var t = Data.Board[tile];
        var deed = room.Deeds[tile];
        if (!deed.Mortgaged)
        {
            if (deed.Level > 0) throw Fail("ابتدا ساختمان\u200Cهای این ملک را بفروشید.");
            deed.Mortgaged = true;
            p.Cash += t.Price / 2;
            Log(room, p.Name + " «" + t.Name + "» را در رهن بانک گذاشت");
            return;
        }
        int cost = (int)Math.Ceiling(t.Price * 0.55m);
        if (p.Cash < cost) throw Fail("پول کافی برای آزادسازی ندارید.");
        deed.Mortgaged = false;
        p.Cash -= cost;
        Log(room, p.Name + " «" + t.Name + "» را از رهن آزاد کرد");
    }

    // Property: x2 for a whole unbuilt group; station: 1, 2, 4, 8 by count; utility: 4 or 10 times the dice.
    int Multiplier(Room room, int tile)
    {
        var t = Data.Board[tile];
        string owner = Owner(room, tile);
        int owned = room.Deeds.Count(d => d.Value.Owner == owner && Data.Board[d.Key].Kind == t.Kind && Data.Board[d.Key].Group == t.Group);
        return t.Kind switch
        {
            "station" => 1 << (owned - 1),
            "utility" => owned >= 2 ? 10 : 4,
            _ => room.Deeds[tile].Level == 0 && owned == Data.Board.Count(x => x.Group == t.Group && x.Kind == "property") ? 2 : 1
        };
    }

    int Rent(Room room, int tile)
    {
        var t = Data.Board[tile];
        var deed = room.Deeds[tile];
        if (deed.Mortgaged) return 0;
        if (t.Kind == "utility") return Multiplier(room, tile) * (room.Dice[0] + room.Dice[1]);
        return deed.Level > 0 ? Data.BuildingRents(t)[deed.Level - 1] : t.Rent * Multiplier(room, tile);
    }

    object RentView(Room room, int tile)
    {
        var t = Data.Board[tile];
        var deed = room.Deeds[tile];
        var building = t.Kind == "property" ? Data.BuildingRents(t) : new int[5];
        // The client reads a utility's current rent as the last dice total.
        int current = t.Kind == "utility" ? room.Dice[0] + room.Dice[1] : Rent(room, tile);
        int? next = t.Kind == "property" && deed.Level < 5 ? building[deed.Level] : null;
        return new { tile, baseRent = t.Rent, currentRent = current, multiplier = Multiplier(room, tile), buildingRents = building, nextRent = next, nextIncrease = next - current ?? 0 };
    }

    int Worth(Room room, Player p) => p.Cash + room.Deeds.Where(d => d.Value.Owner == p.Id).Sum(d =>
    {
        var t = Data.Board[d.Key];
        return (d.Value.Mortgaged ? t.Price / 2 : t.Price) + d.Value.Level * 50 * (t.Group / 2 + 1);
    });

    // ---- trade and chat ----

    void OfferTrade(Room room, Player p, JObject body)
    {
        if (room.Trade != null) throw Fail("یک پیشنهاد معامله در جریان است.", 409);
        string targetId = body.Value<string>("target");
        var target = room.Players.FirstOrDefault(x => x.Id == targetId && x != p && !x.Out) ?? throw Fail("طرف معامله پیدا نشد.");
        var give = body["giveTiles"]?.ToObject<List<int>>() ?? new List<int>();
        var take = body["takeTiles"]?.ToObject<List<int>>() ?? new List<int>();
        int giveCash = Int(body, "amount"), takeCash = Int(body, "takeCash");
        if (give.Any(i => Owner(room, i) != p.Id) || take.Any(i => Owner(room, i) != target.Id)) throw Fail("این ملک\u200Cها در اختیار دو طرف نیست.");
        if (giveCash < 0 || takeCash < 0 || giveCash > p.Cash || takeCash > target.Cash) throw Fail("مبلغ معامله بیش از پول بازیکن است.");
        // The turn clock stands still while the offer waits; the remaining time comes back when it closes.
        room.Trade = new Trade
        {
            From = p.Id, To = target.Id, GiveTiles = give, TakeTiles = take, GiveCash = giveCash, TakeCash = takeCash,
            ExpiresAt = Now().AddSeconds(10), RemainingTurnSeconds = RemainingSeconds(room)
        };
        Log(room, p.Name + " به " + target.Name + " پیشنهاد معامله داد");
        if (!target.IsBot) return;
        // A computer player accepts when what it gets is worth at least what it gives, by price and cash.
        int gets = give.Sum(i => Data.Board[i].Price) + giveCash, gives = take.Sum(i => Data.Board[i].Price) + takeCash;
        CloseTrade(room, gets >= gives, gets >= gives ? "معامله پذیرفته شد" : "معامله رد شد");
    }

    void CloseTrade(Room room, bool accepted, string line)
    {
        var trade = room.Trade;
        room.Trade = null;
        if (accepted)
        {
            Player from = Find(room, trade.From), to = Find(room, trade.To);
            foreach (int i in trade.GiveTiles) room.Deeds[i].Owner = to.Id;
            foreach (int i in trade.TakeTiles) room.Deeds[i].Owner = from.Id;
            from.Cash += trade.TakeCash - trade.GiveCash;
            to.Cash += trade.GiveCash - trade.TakeCash;
        }
        Log(room, line);
        room.TurnDeadline = Now().AddSeconds(trade.RemainingTurnSeconds);
    }

    void Chat(Room room, Player p, Profile me, int message)
    {
        if (message < 0 || message > 6) throw Fail("این پیام وجود ندارد.");
        if (ChatRemaining(me) == 0) throw Fail("پیام\u200Cهای شما تمام شد؛ کمی بعد دوباره امتحان کنید.", 429);
        me.ChatTimes.Add(Now());
        room.Chats.Add(new ChatLine { Sequence = (room.Chats.Count == 0 ? 0 : room.Chats[^1].Sequence) + 1, PlayerId = p.Id, Message = message });
        if (room.Chats.Count > 10) room.Chats.RemoveAt(0);
    }

    // ---- the end ----

    void Finish(Room room)
    {
        room.Status = "finished";
        room.Offered = null;
        room.Auction = null;
        room.Deadline = null;
        room.Trade = null;
        room.MediaPause = null;
        var left = room.Players.Where(p => !p.Out).ToList();
        var winner = left.OrderByDescending(p => Worth(room, p)).FirstOrDefault();
        Log(room, "بازی تمام شد");
        room.Results = room.Players.OrderByDescending(p => p == winner).ThenByDescending(p => Worth(room, p)).Select(p => (object)new
        {
            id = p.Id, name = p.Name, winner = p == winner, worth = Worth(room, p), turns = p.TurnsPlayed,
            reason = p == winner ? (left.Count == 1 ? "آخرین بازمانده" : "بیشترین دارایی") : p.Out ? p.Reason : "دارایی کمتر از برنده"
        }).ToList();
        if (winner == null || winner.IsBot) return; // computer players never get gold
        var profile = winner.Profile;
        profile.Score += 10;
        int prize = room.Pot * 80 / 100;
        if (prize > 0) Credit(profile, prize, "prize:" + room.Id);
        if (room.Solo) WinRegion(profile, room.CityLevel);
    }
}
