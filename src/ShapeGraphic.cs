using UnityEngine;
using UnityEngine.UI;

namespace Jaltador;

/// <summary>
/// Base of the graphics drawn from shapes in unit coordinates: OnPopulateMesh sets mesh and area, then
/// draws, later shapes over earlier ones.
/// </summary>
public abstract class ShapeGraphic : MaskableGraphic
{
    protected VertexHelper mesh;
    protected Rect area;
    // (0, 0) is the area's bottom-left corner and (1, 1) its top-right.
    protected Vector2 P(float x, float y) => new(area.x + x * area.width, area.y + y * area.height);
    // A fan from the first point, so it fills only shapes seen whole from that point.
    protected void Poly(Color c, params Vector2[] points)
    {
        int first = mesh.currentVertCount;
        foreach (var p in points) mesh.AddVert(P(p.x, p.y), c, Vector2.zero);
        for (int i = 1; i < points.Length - 1; i++) mesh.AddTriangle(first, first + i, first + i + 1);
    }
    // A fan of 40 segments round (x, y); w and h are radii.
    protected void Oval(float x, float y, float w, float h, Color c)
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
    // A bar of the given thickness from (ax, ay) to (bx, by).
    protected void Line(float ax, float ay, float bx, float by, float width, Color c)
    {
        var side = new Vector2(by - ay, ax - bx).normalized * width / 2;
        Poly(c, new(ax + side.x, ay + side.y), new(bx + side.x, by + side.y), new(bx - side.x, by - side.y), new(ax - side.x, ay - side.y));
    }
}
