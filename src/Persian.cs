using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Jaltador;

/// <summary>
/// The engine's legacy Text draws characters one by one from left to right, so Persian is joined
/// into presentation forms and put into display order here.
/// </summary>
public static class Persian
{
    // Each letter's isolated form in Arabic Presentation Forms-B (FE80-FEF4) or Forms-A (the
    // Persian letters). The final, initial and medial forms follow it; right-joining letters
    // have only isolated and final, hamza only isolated.
    const string Letters = "ءآأؤإئابةتثجحخدذرزسشصضطظعغفقكلمنهويپچژکگیۀ";
    static readonly int[] Isolated =
    {
        0xFE80, 0xFE81, 0xFE83, 0xFE85, 0xFE87, 0xFE89, 0xFE8D, 0xFE8F, 0xFE93, 0xFE95, 0xFE99, 0xFE9D, 0xFEA1, 0xFEA5,
        0xFEA9, 0xFEAB, 0xFEAD, 0xFEAF, 0xFEB1, 0xFEB5, 0xFEB9, 0xFEBD, 0xFEC1, 0xFEC5, 0xFEC9, 0xFECD, 0xFED1, 0xFED5,
        0xFED9, 0xFEDD, 0xFEE1, 0xFEE5, 0xFEE9, 0xFEED, 0xFEF1, 0xFB56, 0xFB7A, 0xFB8A, 0xFB8E, 0xFB92, 0xFBFC, 0xFBA4
    };
    const string RightJoining = "آأؤإادذرزژوةۀ";
    // Lam followed by one of these becomes the ligature FEF5 + 2 × index (isolated), + 1 final.
    const string Alefs = "آأإا";
    const string Mirrored = "()[]{}«»<>";

    public static string Digits(int value) => Digits(value.ToString(CultureInfo.InvariantCulture));
    public static string Digits(string value) => new(value.Select(c => c is >= '0' and <= '9' ? (char)(c - '0' + '۰') : c).ToArray());
    public static string LatinDigits(string value) => new(value.Select(c =>
        c is >= '۰' and <= '۹' ? (char)(c - '۰' + '0') : c is >= '٠' and <= '٩' ? (char)(c - '٠' + '0') : c).ToArray());
    public static string Shape(string text) =>
        string.Join("\n", text.Split('\n').Select(line => line.Any(IsRtl) ? Order(Join(line)) : line));

    static bool IsRtl(char c) => char.IsLetter(c) && c is >= '\u0590' and <= '\u08FF' or >= '\uFB1D' and <= '\uFEFC';
    // Latin letters and every kind of digit read left to right.
    static bool IsLtr(char c) => char.IsLetterOrDigit(c) && !IsRtl(c);
    // Harakat and other marks are transparent to joining.
    static bool IsMark(char c) => char.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark;
    // 0 does not join, 1 joins the letter before it only, 2 joins on both sides.
    static int Joining(char c) => c == 'ء' || Letters.IndexOf(c) < 0 ? 0 : RightJoining.IndexOf(c) >= 0 ? 1 : 2;
    static int Neighbour(string line, int i, int step)
    {
        for (i += step; i >= 0 && i < line.Length; i += step) if (!IsMark(line[i])) return i;
        return -1;
    }
    static string Join(string line)
    {
        var output = new StringBuilder();
        int consumed = -1;
        for (int i = 0; i < line.Length; i++)
        {
            char c = line[i];
            // ZWNJ is a non-joining neighbour for the letters around it and is not drawn.
            if (i == consumed || c == '\u200C') continue;
            int letter = Letters.IndexOf(c);
            if (letter < 0) { output.Append(c); continue; }
            int previous = Neighbour(line, i, -1), next = Neighbour(line, i, 1);
            bool before = previous >= 0 && Joining(line[previous]) == 2 && Joining(c) > 0;
            if (c == 'ل' && next >= 0 && Alefs.IndexOf(line[next]) >= 0)
            {
                output.Append((char)(0xFEF5 + 2 * Alefs.IndexOf(line[next]) + (before ? 1 : 0)));
                consumed = next;
                continue;
            }
            bool after = next >= 0 && Joining(c) == 2 && Joining(line[next]) > 0;
            output.Append((char)(Isolated[letter] + (before ? (after ? 3 : 1) : (after ? 2 : 0))));
        }
        return output.ToString();
    }
    /// <summary>
    /// Right to left by units: a left-to-right run (from its first to its last Latin letter or
    /// digit, with the neutrals between), an isolate's content, or one character with its marks.
    /// </summary>
    static string Order(string line)
    {
        var units = new List<string>();
        for (int i = 0; i < line.Length;)
        {
            int end = i + 1;
            if (line[i] == '\u2066')
            {
                end = line.IndexOf('\u2069', i);
                if (end < 0) end = line.Length;
                units.Add(line.Substring(i + 1, end - i - 1));
                end++;
            }
            else if (IsLtr(line[i]))
            {
                for (int k = i; k < line.Length && !IsRtl(line[k]) && line[k] != '\u2066'; k++) if (IsLtr(line[k])) end = k + 1;
                units.Add(line.Substring(i, end - i));
            }
            else if (line[i] != '\u2069')
            {
                while (end < line.Length && IsMark(line[end])) end++;
                int mirror = Mirrored.IndexOf(line[i]);
                units.Add((mirror < 0 ? line[i] : Mirrored[mirror ^ 1]) + line.Substring(i + 1, end - i - 1));
            }
            i = end;
        }
        units.Reverse();
        return string.Concat(units);
    }
}
