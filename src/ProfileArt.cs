/*
 * Draws a flat-colored portrait into a UI graphic's mesh from the single Avatar number. Avatar / 6
 * picks a category that adds headwear and ornaments, and Avatar % 6 picks an emblem that sets
 * colors and hair shape. OnPopulateMesh stores the VertexHelper and rect in fields, then Poly and
 * Oval append triangles using coordinates from 0 to 1 across the rect. Shapes are drawn back to
 * front, so later ones cover earlier ones.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Jaltador;

public sealed class ProfileArt : MaskableGraphic
{
    public int Avatar;
    /// <summary>
    /// These hold meaningful values only during OnPopulateMesh, which sets them before any drawing
    /// call.
    /// </summary>
    VertexHelper mesh;
    Rect area;
    Vector2 P(float x, float y) => new(area.x + x * area.width, area.y + y * area.height);
    /// <summary>
    /// Builds a triangle fan from the first point, so the points must trace a convex outline in
    /// order.
    /// </summary>
    void Poly(Color c, params Vector2[] points)
    {
        int first = mesh.currentVertCount;
        foreach (var p in points) mesh.AddVert(P(p.x, p.y), c, Vector2.zero);
        for (int i = 1; i < points.Length - 1; i++) mesh.AddTriangle(first, first + i, first + i + 1);
    }
    /// <summary>
    /// One center vertex plus 41 rim vertices at steps of pi/20, the last repeating the first, make
    /// 40 triangles that cover a full ellipse with radii w and h.
    /// </summary>
    void Oval(float x, float y, float w, float h, Color c)
    {
        int first = mesh.currentVertCount;
        mesh.AddVert(P(x, y), c, Vector2.zero);
        for (int i = 0; i <= 40; i++)
        {
            float a = i * Mathf.PI / 20;
            mesh.AddVert(P(x + Mathf.Cos(a) * w, y + Mathf.Sin(a) * h), c, Vector2.zero);
            if (i > 0) mesh.AddTriangle(first, first + i, first + i + 1);
        }
    }
    protected override void OnPopulateMesh(VertexHelper v)
    {
        v.Clear(); mesh = v; area = rectTransform.rect;
        // For example, Avatar 17 gives category 2 and emblem 5. The emblem then indexes the six
        // colors.
        int category = Avatar / 6, emblem = Avatar % 6;
        var ink = App.Hex("#182A37");
        var gold = App.Hex("#ECC56F");
        var colors = new[] { App.Hex("#258D9B"), App.Hex("#92465D"), App.Hex("#38699C"), App.Hex("#536F42"), App.Hex("#BE6A42"), App.Hex("#695498") };
        var accent = colors[emblem];
        // The lerp factor is 0, .23 or .46 as emblem % 3 is 0, 1 or 2.
        var skin = Color.Lerp(App.Hex("#F5C99E"), App.Hex("#B67A51"), (emblem % 3) * .23f);
        var hair = emblem == 4 ? App.Hex("#C0B7AA") : emblem == 2 ? App.Hex("#614132") : ink;
        Oval(.5f, .5f, .495f, .495f, Color.Lerp(accent, ink, .65f));
        Oval(.5f, .12f, .4f, .3f, accent);
        if (emblem % 2 == 1) Oval(.5f, .58f, .31f, .34f, hair);
        else Oval(.5f, .63f, .27f, .28f, hair);
        Oval(.5f, .36f, .095f, .14f, skin);
        Oval(.5f, .58f, .225f, .26f, skin);
        Oval(.27f, .57f, .04f, .065f, skin);
        Oval(.73f, .57f, .04f, .065f, skin);
        if (emblem % 2 == 0)
        {
            Oval(.5f, .76f, .23f, .09f, hair);
            if (emblem == 0 || category > 2)
            {
                Poly(hair, new(.30f, .48f), new(.50f, .29f), new(.70f, .48f));
                Oval(.5f, .45f, .1f, .028f, skin);
            }
        }
        else Poly(hair, new(.28f, .61f), new(.30f, .85f), new(.67f, .82f));
        Oval(.415f, .61f, .024f, .031f, ink);
        Oval(.585f, .61f, .024f, .031f, ink);
        Oval(.409f, .62f, .007f, .010f, Color.white);
        Oval(.579f, .62f, .007f, .010f, Color.white);
        Oval(.5f, .53f, .018f, .045f, Color.Lerp(skin, hair, .16f));
        Oval(.5f, .465f, .055f, .015f, App.Hex("#8E4B48"));
        Poly(gold, new(.45f, .23f), new(.5f, .16f), new(.55f, .23f));
        if (category == 1) { Oval(.5f, .83f, .29f, .07f, accent); Oval(.5f, .87f, .19f, .09f, accent); }
        if (category == 2) { Oval(.5f, .83f, .27f, .10f, Color.Lerp(gold, Color.white, .5f)); Oval(.5f, .91f, .19f, .05f, accent); }
        if (category == 3 || category == 4) { Poly(accent, new(.20f, .79f), new(.40f, .98f), new(.74f, .85f), new(.80f, .73f)); Oval(.51f, .84f, .035f, .045f, gold); }
        // Category 5 gets a grey jagged shape and category 6 or higher a gold one, each with five
        // white dots.
        if (category >= 5)
        {
            Poly(category == 5 ? App.Hex("#91A3A9") : gold, new(.23f, .77f), new(.24f, .95f), new(.38f, .85f), new(.50f, .99f), new(.62f, .85f), new(.76f, .95f), new(.77f, .77f));
            Oval(.5f, .84f, .05f, .045f, accent);
            for (int i = 0; i < 5; i++) Oval(.32f + i * .09f, .79f, .017f, .018f, Color.white);
        }
        if (category >= 4)
            for (int step = 0; step < 4; step++) { Oval(.25f, .12f + step * .035f, .055f, .012f, gold); Oval(.75f, .12f + step * .035f, .055f, .012f, gold); }
        // Categories 4 and up have already gained four stacked gold bars on each side. Category 7
        // also mirrors a shape and an oval, with side -1 drawing on the left and 1 on the right.
        if (category == 7)
            for (int side = -1; side <= 1; side += 2)
            {
                Poly(gold, new(.5f + side * .28f, .72f), new(.5f + side * .42f, .97f), new(.5f + side * .40f, .72f));
                Oval(.5f + side * .24f, .48f, .023f, .05f, gold);
            }
    }
}
