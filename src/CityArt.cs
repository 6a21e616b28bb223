using UnityEngine;
using UnityEngine.UI;

namespace Jaltador;

/// <summary>
/// A Tehran skyline at dusk for pages without the bundled artwork: the Alborz behind, the Milad
/// tower, the Azadi tower and a turquoise dome among plain buildings.
/// </summary>
public sealed class CityArt : ShapeGraphic
{
    // A circle of radius r in width units; the height is scaled by the rect's aspect so it stays
    // round.
    void Disc(float x, float y, float r, Color c) => Oval(x, y, r, r * area.width / area.height, c);
    void Box(float x, float y, float w, float h, Color c) => Poly(c, new(x, y), new(x, y + h), new(x + w, y + h), new(x + w, y));
    protected override void OnPopulateMesh(VertexHelper v)
    {
        v.Clear(); mesh = v; area = rectTransform.rect;
        var sky = App.Hex("#1D5260"); var gold = App.Hex("#ECC56F"); var near = App.Hex("#0F3640"); var far = App.Hex("#174652");
        Box(0, 0, 1, 1, App.Hex("#123B48")); Box(0, 0, 1, .55f, sky);
        Disc(.8f, .78f, .07f, Color.Lerp(gold, sky, .25f));
        // The Alborz: three peaks with snow on their tips.
        var rock = App.Hex("#2F6469"); var snow = App.Hex("#D9E4DE");
        float[] peaks = { .2f, .5f, .8f }, heights = { .62f, .7f, .58f };
        for (int i = 0; i < 3; i++)
        {
            float x = peaks[i], h = heights[i];
            Poly(rock, new(x - .2f, .2f), new(x, h), new(x + .2f, .2f));
            Poly(snow, new(x - .05f, h - .07f), new(x, h), new(x + .05f, h - .07f));
        }
        // Far, then near buildings with a few lit windows.
        for (int i = 0; i < 9; i++) Box(i * .112f, .1f, .09f, .16f + (i * 37 % 11) * .012f, far);
        for (int i = 0; i < 7; i++)
        {
            float x = i * .14f + .02f, h = .1f + (i * 53 % 7) * .02f;
            Box(x, .1f, .1f, h, near);
            Box(x + .02f, .1f + h * .6f, .02f, .025f, gold); Box(x + .06f, .1f + h * .3f, .02f, .025f, gold);
        }
        // The Milad tower: shaft, head and mast.
        var concrete = App.Hex("#B9C6C2");
        Poly(concrete, new(.285f, .1f), new(.3f, .68f), new(.31f, .68f), new(.325f, .1f));
        Poly(concrete, new(.27f, .66f), new(.28f, .72f), new(.33f, .72f), new(.34f, .66f), new(.305f, .62f));
        Box(.302f, .72f, .006f, .2f, concrete);
        // The Azadi tower, its arch opened in the sky's colour.
        var marble = App.Hex("#E1D4B6");
        Poly(marble, new(.52f, .1f), new(.56f, .4f), new(.64f, .4f), new(.68f, .1f));
        Box(.55f, .4f, .1f, .05f, marble);
        Box(.58f, .1f, .04f, .12f, sky); Disc(.6f, .22f, .02f, sky);
        // A turquoise dome on its drum between two minarets.
        var tile = App.Hex("#2A9DA3");
        Box(.8f, .1f, .12f, .16f, App.Hex("#C9B48A")); Disc(.86f, .26f, .065f, tile); Box(.857f, .33f, .006f, .08f, gold);
        foreach (var x in new[] { .77f, .935f }) { Box(x, .1f, .018f, .34f, App.Hex("#C9B48A")); Box(x - .004f, .44f, .026f, .02f, tile); }
        Box(0, 0, 1, .1f, App.Hex("#0A2A33"));
    }
}
