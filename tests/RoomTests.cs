/*
 * Covers private rooms, joining by code, public matchmaking and the city journey through the
 * Player. A separate Device stands in for the other player on the room API, and Game.Room is read
 * directly to assert mode, players and status.
 */
using Newtonsoft.Json.Linq;
using UnityEngine.UI;
using Xunit;

namespace Jaltador.Tests;

public class RoomTests
{
    [Fact]
    public void PrivateRoomStartsWhenAFriendJoins()
    {
        var p = Game.Start().Home();
        p.Press("ساخت بازی خصوصی");
        // The mode toggle switches from quick to classic before the room is created.
        p.Press("تغییر حالت   •   سریع");
        p.Press("کلاسیک • ۲۰۰ نوبت");
        p.Press("ساخت اتاق • ۱ سکه");
        p.See("کد اتاق");
        var room = Game.Room;
        Assert.Equal("classic", room.Mode);
        Assert.True(p.Shows(Persian.Digits(room.Id)) && p.Shows("رمز ورود: " + room.Password));
        // Copying the invitation prints a copied line that holds the room code and password.
        Assert.Contains("[copied] مونوپلی در ایران | کد اتاق: " + room.Id + " | رمز: " + room.Password, Game.Output(() => p.Press("کپی دعوت\u200Cنامه")));
        p.See("دعوت\u200Cنامه کپی شد.");
        // Start stays disabled until a second player joins.
        Assert.False(p.Enabled("شروع بازی"));
        new Device().Send("POST", "/api/join", new JObject { ["roomId"] = room.Id, ["password"] = room.Password });
        p.Press("شروع بازی");
        p.See("نوبت شماست");
    }

    [Fact]
    public void JoinTakesPersianDigitsAndTellsAWrongPassword()
    {
        var p = Game.Start().Home();
        new Device().Send("POST", "/api/rooms", new JObject { ["mode"] = "quick" });
        var room = Game.Room;
        void Join(string password)
        {
            p.Press("پیوستن به بازی خصوصی");
            foreach (var (placeholder, text) in new[] { ("کد", room.Id), ("رمز", password) })
                p.Type((p.Controls().FindIndex(c => c.Target is InputField field && field.placeholder.name.StartsWith(placeholder)) + 1).ToString(), Persian.Digits(text));
            p.Press("پیوستن");
        }
        // Picks whichever of two six-digit strings differs from the real password.
        Join(room.Password == "000000" ? "111111" : "000000");
        p.See("رمز اتاق درست نیست.");
        Join(room.Password);
        p.See("در انتظار شروع توسط میزبان");
        Assert.Equal(2, room.Players.Count);
        p.Press("خروج از اتاق");
        p.See("درود، ");
        Assert.Single(room.Players);
    }

    [Fact]
    public void PublicGameSearchesCancelsAndStartsWhenMatched()
    {
        Game.Restart();
        var p = Game.Start().Home();
        p.Press("بازی عمومی ۱۰ سکه");
        p.Press("کلاسیک • ۲۰۰ نوبت");
        p.See("در جست\u200Cوجوی بازیکن…");
        p.Press("لغو جست\u200Cوجو");
        p.See("درود، ");
        // Cancelling leaves the room with status cancelled on the server.
        Assert.Equal("cancelled", Game.Room.Status);
        p.Press("بازی عمومی ۱۰ سکه");
        p.Press("کلاسیک • ۲۰۰ نوبت");
        p.See("در جست\u200Cوجوی بازیکن…");
        new Device().Send("POST", "/api/match", new JObject { ["mode"] = "classic" });
        p.See("نوبت شماست");
        Assert.Equal(2, Game.Room.Players.Count);
    }

    [Fact]
    public void CityJourneyStartsAQuickSoloGameOnAnOpenCity()
    {
        var p = Game.Start().Home();
        p.Press("سفر به شهرهای ایران");
        // Only the first city is open. Five presses forward reach the sixth page, which ends at
        // city 33 with next disabled.
        Assert.False(p.Enabled("۲ • اصفهان • قفل"));
        for (int i = 0; i < 5; i++) p.Press("بعدی");
        Assert.True(p.Shows("۳۳ • کیش • قفل"));
        Assert.False(p.Enabled("بعدی"));
        p.Press("بازگشت");
        p.Press("سفر به شهرهای ایران");
        p.Press("۱ • تهران");
        p.Press("سریع • هر نفر ۱۵ نوبت");
        p.See(" از ۱۵ • باقی");
        // City one starts a quick game at city level 0.
        Assert.Equal(("quick", 0), (Game.Room.Mode, Game.Room.CityLevel));
    }
}
