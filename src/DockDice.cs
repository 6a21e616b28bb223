using UnityEngine;
using UnityEngine.UI;

namespace Jaltador;

/// <summary>
/// The dice button's face: an ivory die with a gold rim showing five, its centre pip in enamel red.
/// </summary>
public sealed class DockDice : ShapeGraphic
{
    // A square inset from the rect's edges with corners of the given radius: two crossing bars and
    // a disc in each corner. dy lifts it.
    void Rounded(float inset, float radius, float dy, Color c)
    {
        float a = inset + radius, b = 1 - inset - radius, low = inset + dy, high = 1 - inset + dy;
        Poly(c, new(a, low), new(a, high), new(b, high), new(b, low));
        Poly(c, new(inset, a + dy), new(inset, b + dy), new(1 - inset, b + dy), new(1 - inset, a + dy));
        foreach (var x in new[] { a, b }) foreach (var y in new[] { a, b }) Oval(x, y + dy, radius, radius, c);
    }
    protected override void OnPopulateMesh(VertexHelper v)
    {
        v.Clear(); mesh = v; area = rectTransform.rect;
        var ink = App.Hex("#182A37");
        // A darker copy below gives the die its depth.
        Rounded(.02f, .16f, -.02f, App.Hex("#8C6A2E"));
        Rounded(.02f, .16f, .01f, App.Hex("#ECC56F"));
        Rounded(.08f, .12f, .01f, App.Hex("#F6EEDB"));
        foreach (var x in new[] { .29f, .71f }) foreach (var y in new[] { .3f, .72f }) Oval(x, y, .08f, .08f, ink);
        Oval(.5f, .51f, .1f, .1f, App.Hex("#B23A3A"));
    }
}
