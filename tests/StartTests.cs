using System.IO;
using Xunit;

namespace Jaltador.Tests;

public class StartTests
{
    [Fact]
    public void FirstStartShowsWelcome()
    {
        var p = Game.Start();
        p.See("ورود و ادامه بازی");
        Assert.True(p.Shows("به مونوپلی در ایران خوش آمدید"));
    }
}
