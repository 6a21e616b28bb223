// Stand-in of the game's server: its fixed data (board, regions, names, help) and the media files it makes at run time.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace GameServer;

sealed class Tile
{
    public int Index;
    public string Name;
    public string Kind;
    public int Price;
    public int Rent;
    public int Group;
    public string Color;
}

static class Data
{
    public static readonly string[] Cities =
    {
        "تهران", "اصفهان", "شیراز", "مشهد", "تبریز", "کرج", "قم", "اهواز", "کرمانشاه", "رشت", "کرمان", "یزد", "همدان",
        "اراک", "ارومیه", "زاهدان", "بندرعباس", "اردبیل", "زنجان", "سنندج", "قزوین", "ساری", "گرگان",
        "خرم\u200Cآباد", "بوشهر", "بیرجند", "سمنان", "شهرکرد", "یاسوج", "ایلام", "بجنورد", "کاشان", "کیش"
    };

    public static readonly string[] Names =
    {
        "رستم", "سهراب", "سیاوش", "تهمینه", "رودابه", "زال", "گردآفرید", "فرنگیس", "کیخسرو", "اسفندیار", "بیژن", "منیژه",
        "فریدون", "کاوه", "جمشید", "تهمورث", "گیو", "گودرز", "پشوتن", "کتایون", "سیندخت", "ایرج", "منوچهر", "بهرام"
    };

    public static readonly string[] Pieces = { "car", "hat", "ship", "boot", "cat", "robot" };

    // Region neighbours, roughly geographic, both ways; Tehran (0) touches only Qazvin (20) and Sari (21).
    public static readonly Dictionary<int, List<int>> Neighbours = Edges(
        "0-20 0-21 1-31 1-11 1-27 1-13 1-23 2-28 2-24 2-16 2-10 2-11 3-30 3-25 3-26 4-14 4-17 4-18 4-19 5-20 5-21 " +
        "6-13 6-31 6-26 7-29 7-23 7-28 7-24 7-27 8-19 8-12 8-29 8-23 9-17 9-18 9-20 9-21 10-11 10-16 10-15 10-25 " +
        "11-25 11-26 11-31 12-19 12-18 12-20 12-13 12-23 13-23 13-31 14-19 15-25 15-16 16-32 17-18 18-20 18-19 " +
        "21-22 21-26 22-26 22-30 23-27 23-29 24-28 24-32 26-30 26-31 27-28");

    static readonly string[] Places =
    {
        "آغاز", "بازار تبریز", "شانس", "ائل\u200Cگلی", "مالیات بر درآمد", "ایستگاه راه\u200Cآهن تهران", "میدان نقش جهان", "صندوق",
        "سی\u200Cوسه\u200Cپل", "کاخ چهلستون", "زندان", "حافظیه", "شرکت برق", "سعدیه", "باغ ارم", "ایستگاه راه\u200Cآهن مشهد",
        "آرامگاه فردوسی", "شانس", "کوه\u200Cسنگی", "باغ نادری", "پارک", "ماسوله", "صندوق", "تالاب انزلی", "لاهیجان",
        "ایستگاه راه\u200Cآهن اهواز", "پل سفید", "شوش", "شرکت آب", "چغازنبیل", "برو به زندان", "تخت جمشید", "پاسارگاد",
        "شانس", "نقش رستم", "ایستگاه راه\u200Cآهن تبریز", "صندوق", "برج میلاد", "مالیات ثروت", "برج آزادی"
    };

    public static readonly List<Tile> Board = MakeBoard();

    // Rent with 1-4 houses and a hotel, as multiples of the tile's base rent.
    public static int[] BuildingRents(Tile t) => new[] { 5, 15, 45, 80, 125 }.Select(m => t.Rent * m).ToArray();

    public static readonly object[] Help =
    {
        new { title = "هدف بازی", text = "تاس بریزید، در شهرهای ایران ملک بخرید و با گرفتن اجاره، ثروتمندترین بازیکن شوید.", art = 10 },
        new { title = "خرید و مزایده", text = "روی ملک بی\u200Cصاحب آن را بخرید یا به مزایده بگذارید؛ بالاترین پیشنهاد برنده است.", art = 9 },
        new { title = "خانه و هتل", text = "با داشتن همهٔ ملک\u200Cهای یک رنگ، در نوبت خود یکنواخت خانه و هتل بسازید.", art = 11 },
        new { title = "زندان", text = "با جفت، کارت آزادی یا پرداخت ۵۰ اعتبار از زندان بیرون بیایید.", art = 6 },
        new { title = "زمان نوبت", text = "هر نوبت ۶۰ ثانیه فرصت دارد؛ با پایان زمان، نوبت به نفر بعد می\u200Cرسد.", art = 13 },
        new { title = "سفر در نقشه", text = "با پیروزی در هر منطقه، مناطق همسایه روی نقشه باز می\u200Cشوند.", art = 14 }
    };

    static readonly HashSet<string> mediaFiles = new();

    public static readonly Dictionary<string, object[]> Media = new()
    {
        ["1"] = new[] { Item("image", "place-1a.png"), Item("image", "place-1b.png") },
        ["3"] = new[] { Item("image", "place-3.png") },
        ["6"] = new[] { Item("image", "place-6.png") },
        ["39"] = new[] { Item("video", "place-39.mp4") }
    };

    static object Item(string kind, string file)
    {
        mediaFiles.Add(file);
        return new { kind, url = "/media/" + file };
    }

    public static string Digits(int n) => string.Concat(n.ToString().Select(c => char.IsDigit(c) ? (char)('۰' + c - '0') : c));

    static List<Tile> MakeBoard()
    {
        int[] groups = { 0, 0, 1, 1, 1, 2, 2, 2, 3, 3, 3, 4, 4, 4, 5, 5, 5, 6, 6, 6, 7, 7 };
        int[] prices = { 60, 60, 100, 100, 120, 140, 140, 160, 180, 180, 200, 220, 220, 240, 260, 260, 280, 300, 300, 320, 350, 400 };
        int[] rents = { 2, 4, 6, 6, 8, 10, 10, 12, 14, 14, 16, 18, 18, 20, 22, 22, 24, 26, 26, 28, 35, 50 };
        string[] groupColors = { "#8B5A2B", "#87CEEB", "#D93A96", "#F7941D", "#ED1B24", "#E8D21D", "#1FB25A", "#0072BB" };
        var board = new List<Tile>();
        int k = 0;
        for (int i = 0; i < 40; i++)
        {
            string kind = i switch
            {
                0 => "start", 10 => "jail", 20 => "park", 30 => "gojail",
                2 or 7 or 17 or 22 or 33 or 36 => "card", 4 or 38 => "tax",
                5 or 15 or 25 or 35 => "station", 12 or 28 => "utility", _ => "property"
            };
            var t = new Tile { Index = i, Name = Places[i], Kind = kind, Group = -1 };
            t.Color = kind switch
            {
                "start" => "#EACB83", "jail" => "#5A5A5A", "park" => "#2E8B57", "gojail" => "#8B1A1A", "card" => "#3E7C87",
                "tax" => "#7A4E2D", "station" => "#3C3C3C", "utility" => "#9E9E9E", _ => groupColors[groups[k]]
            };
            if (kind == "property") { t.Group = groups[k]; t.Price = prices[k]; t.Rent = rents[k]; k++; }
            else if (kind == "station") { t.Price = 200; t.Rent = 25; }
            else if (kind == "utility") { t.Price = 150; t.Rent = 4; }
            board.Add(t);
        }
        return board;
    }

    static Dictionary<int, List<int>> Edges(string pairs)
    {
        var map = Enumerable.Range(0, 33).ToDictionary(i => i, i => new List<int>());
        foreach (var pair in pairs.Split(' '))
        {
            int a = int.Parse(pair.Split('-')[0]), b = int.Parse(pair.Split('-')[1]);
            map[a].Add(b); map[b].Add(a);
        }
        return map;
    }

    // The bytes behind a media url, or null for an unknown file.
    public static byte[] MediaFile(string file)
    {
        if (!mediaFiles.Contains(file)) return null;
        return file.EndsWith(".png") ? Png(file) : Video();
    }

    // A small gradient picture whose colour follows the file name: an 8-bit RGB PNG.
    static byte[] Png(string file)
    {
        const int width = 160, height = 120;
        int hue = file.Sum(c => c) * 37;
        var raw = new MemoryStream();
        for (int y = 0; y < height; y++)
        {
            raw.WriteByte(0); // filter: none
            for (int x = 0; x < width; x++)
            {
                raw.WriteByte((byte)(hue % 200 + 40));
                raw.WriteByte((byte)(60 + y));
                raw.WriteByte((byte)(x / 20 % 2 * 80 + 90));
            }
        }
        var packed = new MemoryStream();
        using (var zlib = new ZLibStream(packed, CompressionLevel.Optimal, true)) zlib.Write(raw.ToArray());
        var header = new byte[13];
        WriteBig(header, 0, width); WriteBig(header, 4, height);
        header[8] = 8; header[9] = 2; // 8 bits, RGB
        var png = new MemoryStream();
        png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
        Chunk(png, "IHDR", header);
        Chunk(png, "IDAT", packed.ToArray());
        Chunk(png, "IEND", Array.Empty<byte>());
        return png.ToArray();
    }

    static void Chunk(Stream output, string type, byte[] data)
    {
        var body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
        var number = new byte[4];
        WriteBig(number, 0, data.Length); output.Write(number);
        output.Write(body);
        WriteBig(number, 0, (int)Crc32(body)); output.Write(number);
    }

    static void WriteBig(byte[] target, int at, int value)
    {
        for (int i = 0; i < 4; i++) target[at + i] = (byte)(value >> (24 - 8 * i));
    }

    static uint Crc32(byte[] data)
    {
        uint crc = 0xFFFFFFFF;
        foreach (byte b in data)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
        }
        return ~crc;
    }

    // Only an MP4 file-type box: the client's video player only fetches it.
    static byte[] Video() => Encoding.ASCII.GetBytes("\0\0\0\u0018ftypisom\0\0\u0002\0isommp41");
}
