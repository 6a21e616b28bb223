using UnityEngine;
using UnityEngine.UI;

namespace Jaltador;

/// <summary>
/// Line icons drawn in the graphic's color: 3 timer, 7 gear, 8 jail-free card, 9 assets, 10 events,
/// 11 chat, 12 menu. Any other kind draws nothing.
/// </summary>
public sealed class GameGlyph : ShapeGraphic
{
    public int Kind;
    // An elliptical band of the given width, as a strip of 40 quads round the full turn. A width of
    // twice the radius fills a disc.
    void Ring(float x, float y, float w, float h, float width)
    {
        int first = mesh.currentVertCount;
        for (int i = 0; i <= 40; i++)
        {
            float a = i * Mathf.PI / 20, cos = Mathf.Cos(a), sin = Mathf.Sin(a);
            mesh.AddVert(P(x + cos * (w - width / 2), y + sin * (h - width / 2)), color, Vector2.zero);
            mesh.AddVert(P(x + cos * (w + width / 2), y + sin * (h + width / 2)), color, Vector2.zero);
            if (i > 0) { int k = first + i * 2; mesh.AddTriangle(k - 2, k - 1, k + 1); mesh.AddTriangle(k - 2, k + 1, k); }
        }
    }
    void Dot(float x, float y, float r) => Ring(x, y, r / 2, r / 2, r);
    static Vector2 At(float angle, float r) => new(.5f + Mathf.Cos(angle) * r, .5f + Mathf.Sin(angle) * r);
    protected override void OnPopulateMesh(VertexHelper v)
    {
        // Drawn in the largest centred square, so circles stay round in a wider or taller rect.
        v.Clear(); mesh = v; var r = rectTransform.rect; float side = Mathf.Min(r.width, r.height);
        area = new Rect(r.center.x - side / 2, r.center.y - side / 2, side, side);
        if (Kind == 3)
        {
            Ring(.5f, .5f, .34f, .34f, .08f); Line(.44f, .94f, .56f, .94f, .07f, color); Line(.5f, .86f, .5f, .94f, .06f, color);
            Line(.5f, .5f, .5f, .7f, .06f, color); Line(.5f, .5f, .64f, .43f, .06f, color); Dot(.5f, .5f, .05f);
        }
        else if (Kind == 7)
        {
            // A thick rim and eight teeth, each narrowing outward.
            Ring(.5f, .5f, .25f, .25f, .14f);
            for (int i = 0; i < 8; i++) { float a = i * Mathf.PI / 4; Poly(color, At(a - .22f, .3f), At(a - .13f, .46f), At(a + .13f, .46f), At(a + .22f, .3f)); }
        }
        else if (Kind == 8)
        {
            // The card's frame, the cell bars inside it, and a key across their foot.
            Line(.2f, .06f, .2f, .94f, .08f, color); Line(.8f, .06f, .8f, .94f, .08f, color); Line(.16f, .1f, .84f, .1f, .08f, color); Line(.16f, .9f, .84f, .9f, .08f, color);
            Line(.3f, .74f, .7f, .74f, .06f, color); for (int i = 0; i < 3; i++) Line(.37f + i * .13f, .36f, .37f + i * .13f, .74f, .06f, color);
            Ring(.36f, .24f, .06f, .06f, .05f); Line(.42f, .24f, .68f, .24f, .05f, color); Line(.62f, .24f, .62f, .17f, .05f, color);
        }
        else if (Kind == 9)
        {
            Poly(color, new(.1f, .52f), new(.5f, .88f), new(.9f, .52f)); Line(.66f, .68f, .66f, .84f, .09f, color);
            Line(.22f, .56f, .22f, .1f, .08f, color); Line(.78f, .56f, .78f, .1f, .08f, color); Line(.18f, .14f, .82f, .14f, .08f, color);
            Poly(color, new(.42f, .14f), new(.42f, .36f), new(.58f, .36f), new(.58f, .14f));
        }
        else if (Kind == 10)
            for (int i = 0; i < 4; i++) { float y = .78f - i * .18f; Dot(.2f, y, .055f); Line(.32f, y, .86f, y, .08f, color); }
        else if (Kind == 11)
        {
            Ring(.5f, .56f, .38f, .3f, .08f);
            Poly(color, new(.24f, .38f), new(.16f, .1f), new(.42f, .29f));
            for (int i = 0; i < 3; i++) Dot(.34f + i * .16f, .56f, .055f);
        }
        else if (Kind == 12)
            for (int i = 0; i < 3; i++) Line(.18f, .3f + i * .2f, .82f, .3f + i * .2f, .1f, color);
    }
}
