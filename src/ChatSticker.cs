/*
 * Draws a cartoon face for a chat sticker into a Unity UI mesh, picking the eyes, mouth and extras
 * by Kind. OnPopulateMesh clears the VertexHelper and stores it in mesh, so the inherited shape
 * helpers and Arc all append to one buffer.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Jaltador;

/// <summary>
/// One face per chat message, in ChatMenu's order: 0 deal, 1 agreed, 2 no thanks, 3 hurry, 4 smirk,
/// 5 sad, 6 angry.
/// </summary>
public sealed class ChatSticker : ShapeGraphic
{
    /// <summary>
    /// Values 0 to 6 add the extras below, and Kind 6 also switches to the red face colours; any
    /// other value draws only the face and eyes, with no mouth.
    /// </summary>
    public int Kind;
    // A band along the circle round (x, y) from angle start to end (radians): smiles and frowns.
    void Arc(float x, float y, float r, float start, float end, float width, Color c)
    {
        // Triangle indices start from the vertex count on entry, so the band stays correct however
        // much is already in the mesh.
        int first = mesh.currentVertCount;
        // Seventeen steps give 34 vertices (an inner and an outer one per angle) and 16 quads of
        // two triangles each.
        for (int i = 0; i <= 16; i++)
        {
            float a = Mathf.Lerp(start, end, i / 16f), cos = Mathf.Cos(a), sin = Mathf.Sin(a);
            mesh.AddVert(P(x + cos * (r - width / 2), y + sin * (r - width / 2)), c, Vector2.zero);
            mesh.AddVert(P(x + cos * (r + width / 2), y + sin * (r + width / 2)), c, Vector2.zero);
            // At step i, k is the inner vertex and k+1 the outer one; the two triangles join them
            // to the previous pair at k-2 and k-1.
            if (i > 0) { int k = first + i * 2; mesh.AddTriangle(k - 2, k - 1, k + 1); mesh.AddTriangle(k - 2, k + 1, k); }
        }
    }
    protected override void OnPopulateMesh(VertexHelper v)
    {
        v.Clear(); mesh = v; area = rectTransform.rect;
        var ink = App.Hex("#3A2418");
        var white = App.Hex("#FFF8E6");
        var face = Kind == 6 ? App.Hex("#E8664A") : App.Hex("#F6C453");
        Oval(.5f, .5f, .48f, .48f, Kind == 6 ? App.Hex("#9E3525") : App.Hex("#C98A2B"));
        Oval(.5f, .52f, .44f, .44f, face);
        // Eyes: 4 has half-shut lids, the others round pupils.
        if (Kind == 4) { Line(.3f, .6f, .42f, .6f, .05f, ink); Line(.58f, .6f, .7f, .6f, .05f, ink); Line(.58f, .72f, .7f, .76f, .04f, ink); }
        else { Oval(.36f, .6f, .05f, Kind == 3 ? .08f : .065f, ink); Oval(.64f, .6f, .05f, Kind == 3 ? .08f : .065f, ink); }
        // Angles from 3.7 to 5.7 radians have a negative sine, so this band bends below its centre
        // as a smile; kinds 5 and 6 use 0.7 to 2.44 around a low centre, which gives a frown.
        if (Kind == 0) { Arc(.5f, .5f, .2f, 3.7f, 5.7f, .05f, ink); Oval(.4f, .17f, .15f, .09f, App.Hex("#E0A46E")); Oval(.6f, .17f, .15f, .09f, App.Hex("#B57A4B")); Line(.47f, .1f, .53f, .24f, .03f, ink); }
        else if (Kind == 1)
        {
            Poly(ink, new(.28f, .4f), new(.34f, .3f), new(.5f, .24f), new(.66f, .3f), new(.72f, .4f));
            Oval(.8f, .2f, .16f, .16f, App.Hex("#3FA36B"));
            Line(.72f, .21f, .78f, .15f, .05f, white); Line(.78f, .15f, .88f, .27f, .05f, white);
        }
        else if (Kind == 2) { Line(.36f, .32f, .64f, .32f, .05f, ink); Oval(.8f, .2f, .16f, .16f, App.Hex("#C9453A")); Line(.72f, .2f, .88f, .2f, .06f, white); }
        else if (Kind == 3)
        {
            Oval(.5f, .3f, .07f, .08f, ink); Oval(.86f, .7f, .05f, .08f, App.Hex("#7FC8E8"));
            Oval(.2f, .2f, .16f, .16f, white); Line(.2f, .2f, .2f, .32f, .03f, ink); Line(.2f, .2f, .28f, .16f, .03f, ink);
        }
        else if (Kind == 4) Poly(ink, new(.36f, .34f), new(.66f, .4f), new(.62f, .3f));
        else if (Kind == 5)
        {
            Line(.28f, .72f, .42f, .76f, .04f, ink); Line(.58f, .76f, .72f, .72f, .04f, ink);
            Arc(.5f, .15f, .2f, .7f, 2.44f, .05f, ink); Oval(.33f, .44f, .035f, .06f, App.Hex("#7FC8E8"));
        }
        else if (Kind == 6) { Line(.27f, .76f, .44f, .68f, .06f, ink); Line(.56f, .68f, .73f, .76f, .06f, ink); Arc(.5f, .2f, .18f, .7f, 2.44f, .06f, ink); }
    }
}
