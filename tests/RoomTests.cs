using Newtonsoft.Json.Linq;
using Xunit;

namespace Jaltador.Tests;

public class RoomTests
{
    [Fact]
    public void PrivateRoomStartsWhenAFriendJoins()
    {
        var p = Game.Start().Home();
        p.Press("ساخت بازی خصوصی");
        p.Press("ساخت اتاق • ۱ سکه");
        p.See("کد اتاق");
        var room = Game.Room;
        Assert.True(p.Shows("رمز ورود: " + room.Password));
        Assert.False(p.Controls().Find(c => c.Label == "شروع بازی").Enabled);
        new Device().Send("POST", "/api/join", new JObject { ["roomId"] = room.Id, ["password"] = room.Password });
        p.Press("شروع بازی");
        p.See("نوبت شماست");
    }
}
