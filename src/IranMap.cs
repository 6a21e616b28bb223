using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Jaltador;

/// <summary>
/// Iran's outline with one numbered marker per region (ids 0-32, the server's cities). Both tables
/// hold x, y pairs in hundredths of the map's box: x grows east, y north, and the box is Aspect
/// times as wide as tall (longitude scaled by the cosine of Iran's middle latitude).
/// </summary>
public sealed class IranMap : MaskableGraphic, IPointerClickHandler
{
    const float Aspect = 1.107f;
    // Clockwise from the north-west corner; the Caspian coast is the north edge, the Persian Gulf
    // and the Gulf of Oman the south edge.
    static readonly int[] Border =
    {
        4, 99, 8, 95, 13, 94, 20, 97, 23, 96, 25, 91, 28, 84, 32, 82, 39, 78, 45, 79, 51, 80, 52, 84, 59, 88, 68, 89,
        74, 85, 79, 82, 85, 78, 89, 78, 88, 72, 85, 63, 87, 57, 86, 53, 87, 44, 91, 43, 92, 39, 87, 33, 95, 30, 99, 20,
        99, 15, 97, 11, 91, 1, 86, 2, 71, 4, 69, 12, 63, 15, 60, 12, 56, 10, 49, 12, 44, 16, 38, 20, 35, 26, 32, 34,
        28, 34, 25, 36, 21, 34, 21, 37, 19, 43, 13, 53, 11, 55, 7, 60, 9, 66, 9, 73, 6, 79, 4, 82, 2, 89, 0, 97,
    };
    // Indexed by region id. Tehran and Karaj sit slightly apart from their real places so their
    // markers do not overlap; Kish is off the coast.
    static readonly int[] Cities =
    {
        39, 72, 40, 52, 44, 31, 80, 76, 12, 88, 34, 73, 36, 65, 24, 43, 16, 63, 29, 83, 67, 36, 53, 47, 23, 66, 29, 61,
        6, 85, 87, 30, 63, 15, 22, 90, 23, 79, 16, 70, 31, 76, 47, 78, 54, 80, 22, 57, 35, 27, 78, 53, 48, 72, 35, 50,
        39, 38, 12, 58, 69, 84, 38, 61, 51, 10,
    };
    Font font;
    JArray unlocked, won;
    Action<int, bool> selected;
    Text[] labels;
    VertexHelper mesh;
    public void Initialize(Font font, JArray unlocked, JArray won, Action<int, bool> selected)
    {
        this.font = font; this.unlocked = unlocked; this.won = won; this.selected = selected;
        SetVerticesDirty(); PlaceLabels();
    }
    static bool Has(JArray list, int id) => list != null && list.Any(t => (int)t == id);
    /// <summary>
    /// The largest box of the map's aspect that fits the rect, centred, in the rect's local space.
    /// </summary>
    Rect Box()
    {
        var r = rectTransform.rect;
        float h = Mathf.Min(r.height, r.width / Aspect), w = h * Aspect;
        return new Rect(r.center.x - w / 2, r.center.y - h / 2, w, h);
    }
    static Vector2 Point(Rect box, int[] table, int i) => new(box.x + table[2 * i] * box.width / 100, box.y + table[2 * i + 1] * box.height / 100);
    static float Radius(Rect box, int id) => box.width * (id == 0 ? .026f : .019f);
    void PlaceLabels()
    {
        if (labels == null)
        {
            labels = new Text[Cities.Length / 2];
            for (int id = 0; id < labels.Length; id++)
            {
                // The player finds a region by this name, so it keeps Latin digits.
                var t = new GameObject("Region " + id, typeof(RectTransform)).AddComponent<Text>();
                t.rectTransform.SetParent(transform, false);
                t.rectTransform.anchorMin = t.rectTransform.anchorMax = t.rectTransform.pivot = new Vector2(.5f, .5f);
                t.font = font; t.text = Persian.Digits(id + 1); t.fontStyle = FontStyle.Bold; t.color = App.Hex("#102E3B");
                t.alignment = TextAnchor.MiddleCenter; t.horizontalOverflow = HorizontalWrapMode.Overflow; t.verticalOverflow = VerticalWrapMode.Overflow;
                t.raycastTarget = false; labels[id] = t;
            }
        }
        var box = Box(); var centre = rectTransform.rect.center;
        for (int id = 0; id < labels.Length; id++)
        {
            // Centre anchors put anchoredPosition relative to the rect's centre.
            float r = Radius(box, id);
            labels[id].rectTransform.anchoredPosition = Point(box, Cities, id) - centre;
            labels[id].rectTransform.sizeDelta = new Vector2(r * 4, r * 2);
            labels[id].fontSize = Mathf.Max(1, Mathf.RoundToInt(r * 1.2f));
        }
    }
    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();
        // Unity may call this while the component is being added, before Initialize.
        if (labels != null) PlaceLabels();
    }
    /// <summary>
    /// Fans from a point in the middle of the country, which sees nearly all of the border; scale
    /// grows the outline from that point.
    /// </summary>
    void Outline(Rect box, float scale, Color c)
    {
        var middle = new Vector2(box.x + .46f * box.width, box.y + .49f * box.height);
        int first = mesh.currentVertCount, count = Border.Length / 2;
        mesh.AddVert(middle, c, Vector2.zero);
        for (int i = 0; i <= count; i++)
        {
            mesh.AddVert(middle + (Point(box, Border, i % count) - middle) * scale, c, Vector2.zero);
            if (i > 0) mesh.AddTriangle(first, first + i, first + i + 1);
        }
    }
    void Disc(Vector2 p, float r, Color c)
    {
        int first = mesh.currentVertCount;
        mesh.AddVert(p, c, Vector2.zero);
        for (int i = 0; i <= 24; i++)
        {
            float a = i * Mathf.PI / 12;
            mesh.AddVert(p + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * r, c, Vector2.zero);
            if (i > 0) mesh.AddTriangle(first, first + i, first + i + 1);
        }
    }
    protected override void OnPopulateMesh(VertexHelper v)
    {
        v.Clear(); mesh = v;
        var box = Box();
        Outline(box, 1.02f, App.Hex("#4C8A86"));
        Outline(box, 1, App.Hex("#24545B"));
        Color gold = App.Hex("#EACB83"), open = App.Hex("#43E2A0"), locked = App.Hex("#6F8796"), ring = App.Hex("#0E2630");
        for (int id = 0; id < Cities.Length / 2; id++)
        {
            var p = Point(box, Cities, id); float r = Radius(box, id);
            Disc(p, r * 1.2f, ring);
            Disc(p, r, Has(won, id) ? gold : Has(unlocked, id) ? open : locked);
        }
    }
    public void OnPointerClick(PointerEventData eventData)
    {
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, eventData.position, null, out var local);
        // The nearest marker within about three marker radii takes the tap.
        var box = Box(); int nearest = -1; float distance = box.width * .06f;
        for (int id = 0; id < Cities.Length / 2; id++)
        {
            float d = Vector2.Distance(local, Point(box, Cities, id));
            if (d < distance) { nearest = id; distance = d; }
        }
        if (nearest >= 0) selected(nearest, Has(unlocked, nearest));
    }
}
