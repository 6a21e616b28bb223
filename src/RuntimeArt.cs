/*
 * Rasterizes simple line art into 256-by-256 textures on the CPU. Line stamps filled disks along a
 * segment, Ring chains 64 such segments into a circle, and Blank makes a filled, repeat-wrapped
 * texture to draw on. Icon draws one of several outline figures for an id, and CardBack draws a
 * geometric pattern. Each calls Apply once after drawing and caches the result, so later calls
 * return the same texture.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Jaltador;

public static class RuntimeArt
{
    static readonly Dictionary<int, Texture2D> icons = new();
    static Texture2D pattern;
    /// <summary>
    /// Samples the segment every half pixel, since steps is twice the length rounded up. At each
    /// sample it sets every pixel within width of it and clips at the texture edges. For (0,0) to
    /// (10,0) that gives 20 steps and 21 disks of radius 5, and a zero-length segment gives one
    /// disk.
    /// </summary>
    static void Line(Texture2D t, float ax, float ay, float bx, float by, Color c, float width = 5)
    {
        int steps = Mathf.CeilToInt(Vector2.Distance(new Vector2(ax, ay), new Vector2(bx, by)) * 2);
        for (int s = 0; s <= steps; s++)
        {
            float a = steps == 0 ? 0 : s / (float)steps;
            float x = Mathf.Lerp(ax, bx, a);
            float y = Mathf.Lerp(ay, by, a);
            for (int u = -(int)width; u <= width; u++)
                for (int v = -(int)width; v <= width; v++)
                    if (u * u + v * v <= width * width)
                    {
                        int px = Mathf.RoundToInt(x) + u, py = Mathf.RoundToInt(y) + v;
                        if (px >= 0 && px < t.width && py >= 0 && py < t.height) t.SetPixel(px, py, c);
                    }
        }
    }
    /// <summary>
    /// Approximates the circle with 64 straight segments of pi/32 radians each.
    /// </summary>
    static void Ring(Texture2D t, float x, float y, float r, Color c, float w = 4)
    {
        for (int i = 0; i < 64; i++)
        {
            float a = i * Mathf.PI / 32, b = (i + 1) * Mathf.PI / 32;
            Line(t, x + r * Mathf.Cos(a), y + r * Mathf.Sin(a), x + r * Mathf.Cos(b), y + r * Mathf.Sin(b), c, w);
        }
    }
    /// <summary>
    /// No mipmaps are generated, and repeat wrapping lets the texture tile.
    /// </summary>
    static Texture2D Blank(Color c)
    {
        var t = new Texture2D(256, 256, TextureFormat.RGBA32, false);
        var pixels = new Color[256 * 256];
        for (int i = 0; i < pixels.Length; i++) pixels[i] = c;
        t.SetPixels(pixels);
        t.wrapMode = TextureWrapMode.Repeat;
        return t;
    }
    public static Texture2D Icon(int id)
    {
        // Textures stay in the dictionary for the life of the app, keyed by id.
        if (icons.TryGetValue(id, out var cached)) return cached;
        var t = Blank(Color.clear);
        var c = App.Hex("#246070");
        // Coordinates are fixed pixel positions with Unity's texture origin at the bottom-left.
        // Ids 6 and 8 share a base figure, as do 13 and 14, and differ only by extra strokes. Id
        // 12 uses its own colors. Any id not listed, such as 11, falls through to the last branch:
        // an eight-point star alternating radius 95 and 45, with inner points turned by .3927,
        // about pi/8.
        if (id == 1) { Line(t, 70, 70, 70, 195, c); Line(t, 186, 70, 186, 195, c); Line(t, 70, 195, 186, 195, c); Line(t, 70, 95, 186, 95, c); Line(t, 70, 150, 186, 150, c); Ring(t, 91, 65, 13, c, 4); Ring(t, 165, 65, 13, c, 4); Line(t, 96, 40, 72, 20, c); Line(t, 160, 40, 184, 20, c); }
        else if (id == 2) { Line(t, 128, 219, 64, 105, c); Line(t, 128, 219, 192, 105, c); for (int i = 0; i < 32; i++) { float a = Mathf.PI + i * Mathf.PI / 32, b = Mathf.PI + (i + 1) * Mathf.PI / 32; Line(t, 128 + 64 * Mathf.Cos(a), 105 + 64 * Mathf.Sin(a), 128 + 64 * Mathf.Cos(b), 105 + 64 * Mathf.Sin(b), c); } }
        else if (id == 3) { Line(t, 147, 226, 70, 115, c, 8); Line(t, 70, 115, 144, 115, c, 8); Line(t, 144, 115, 107, 30, c, 8); Line(t, 107, 30, 196, 150, c, 8); }
        else if (id == 4) { Ring(t, 82, 173, 25, c, 4); Ring(t, 175, 81, 25, c, 4); Line(t, 65, 40, 190, 216, c, 8); }
        else if (id == 5) { Line(t, 40, 65, 216, 65, c); Line(t, 216, 65, 216, 190, c); Line(t, 216, 190, 40, 190, c); Line(t, 40, 190, 40, 65, c); Line(t, 40, 190, 128, 110, c); Line(t, 128, 110, 216, 190, c); }
        else if (id == 6 || id == 8) { for (int i = 0; i < 4; i++) Line(t, 62 + i * 44, 48, 62 + i * 44, 208, c); Line(t, 45, 62, 210, 62, c); Line(t, 45, 192, 210, 192, c); if (id == 8) { Line(t, 18, 130, 130, 130, c, 9); Line(t, 98, 165, 135, 130, c, 9); Line(t, 98, 95, 135, 130, c, 9); } }
        else if (id == 7) { Line(t, 70, 40, 70, 212, c, 8); Line(t, 70, 212, 163, 212, c, 8); Line(t, 163, 212, 190, 165, c, 8); Line(t, 190, 165, 165, 118, c, 8); Line(t, 165, 118, 70, 118, c, 8); }
        else if (id == 9) { Line(t, 35, 128, 128, 215, c); Line(t, 128, 215, 221, 128, c); Line(t, 65, 145, 65, 45, c); Line(t, 65, 45, 195, 45, c); Line(t, 195, 45, 195, 145, c); Line(t, 112, 45, 112, 102, c); Line(t, 112, 102, 150, 102, c); Line(t, 150, 102, 150, 45, c); }
        else if (id == 10) { Ring(t, 128, 128, 94, c, 4); Line(t, 86, 128, 170, 128, c, 7); Line(t, 137, 165, 174, 128, c, 7); Line(t, 137, 91, 174, 128, c, 7); }
        else if (id == 12) { Ring(t, 128, 128, 91, App.Hex("#D29C35"), 12); Ring(t, 128, 128, 67, App.Hex("#FFE49A"), 8); Line(t, 128, 86, 128, 172, App.Hex("#D29C35"), 10); }
        else if (id == 13 || id == 14) { Line(t, 48, 102, 86, 102, c, 7); Line(t, 48, 154, 86, 154, c, 7); Line(t, 48, 102, 48, 154, c, 7); Line(t, 86, 102, 135, 63, c, 7); Line(t, 135, 63, 135, 193, c, 7); Line(t, 135, 193, 86, 154, c, 7); if (id == 13) { for (int i = 0; i < 16; i++) { float a = -.9f + i * 1.8f / 16, b = -.9f + (i + 1) * 1.8f / 16; Line(t, 140 + 66 * Mathf.Cos(a), 128 + 66 * Mathf.Sin(a), 140 + 66 * Mathf.Cos(b), 128 + 66 * Mathf.Sin(b), c); } } else { Line(t, 173, 95, 220, 162, c); Line(t, 173, 162, 220, 95, c); } }
        else for (int i = 0; i < 8; i++) { float a = i * Mathf.PI / 4, b = (i + 1) * Mathf.PI / 4; Line(t, 128 + 95 * Mathf.Cos(a), 128 + 95 * Mathf.Sin(a), 128 + 45 * Mathf.Cos(a + .3927f), 128 + 45 * Mathf.Sin(a + .3927f), c); Line(t, 128 + 45 * Mathf.Cos(a + .3927f), 128 + 45 * Mathf.Sin(a + .3927f), 128 + 95 * Mathf.Cos(b), 128 + 95 * Mathf.Sin(b), c); }
        // Apply uploads all SetPixel changes at once, and the texture is cached before it is
        // returned.
        t.Apply(); icons[id] = t; return t;
    }
    public static Texture2D CardBack()
    {
        // Unity's object test also fails for a destroyed texture, so a destroyed pattern is drawn
        // again.
        if (pattern) return pattern;
        pattern = Blank(App.Hex("#125B69"));
        var gold = App.Hex("#E6BC66"); var aqua = App.Hex("#6EC6C2");
        for (int i = 0; i < 8; i++)
        {
            // Each chord joins points a quarter turn apart on a radius-105 circle, and eight
            // chords at eighth-turn steps overlap into a star outline.
            float a = i * Mathf.PI / 4, b = a + Mathf.PI / 2;
            Line(pattern, 128 + 105 * Mathf.Cos(a), 128 + 105 * Mathf.Sin(a), 128 + 105 * Mathf.Cos(b), 128 + 105 * Mathf.Sin(b), gold, 2);
            Ring(pattern, 128 + 73 * Mathf.Cos(a), 128 + 73 * Mathf.Sin(a), 20, aqua, 2);
        }
        Ring(pattern, 128, 128, 33, gold, 3);
        for (int i = 0; i < 2; i++)
        {
            // Two square borders inset 9 and 19 pixels; for i = 1 the square runs from 19 to 237.
            int m = 9 + i * 10;
            Line(pattern, m, m, 256 - m, m, gold, 2); Line(pattern, 256 - m, m, 256 - m, 256 - m, gold, 2); Line(pattern, 256 - m, 256 - m, m, 256 - m, gold, 2); Line(pattern, m, 256 - m, m, m, gold, 2);
        }
        pattern.Apply();
        return pattern;
    }
}
