// Stand-in host program: the short example that loads the game on the engine stand-in, runs its
// frames in real time and takes a person's typed commands. The tests make the same calls.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public sealed class Player
{
    public const float FrameTime = 1 / 60f;
    public const string Commands = "screen | click N|NAME | tap X Y | type N TEXT | slide N VALUE | pinch FACTOR | wait SECONDS | resize W H | pause | resume | quit";

    public record Control(Component Target, string Name, string Label, bool Enabled);

    public Player(int width = 1080, int height = 1920)
    {
        Host.Reset();
        Host.Resize(width, height);
        Host.Load(Assembly.Load("Jaltador"));
    }

    public bool Quit => Host.QuitRequested;
    public void Frame(float deltaTime = FrameTime) => Host.Frame(deltaTime);

    static Component ControlOf(GameObject g) =>
        g.GetComponent<Selectable>() as Component ?? g.GetComponents<IPointerClickHandler>().OfType<Behaviour>().FirstOrDefault(b => b.isActiveAndEnabled);

    /// <summary>
    /// What is on the screen, top layer first, each layer in the order it was built: the visible
    /// texts and the controls.
    /// </summary>
    public List<object> Items()
    {
        var items = new List<object>();
        foreach (var g in Host.DrawOrder().GroupBy(d => d.layer).OrderByDescending(l => l.Key).SelectMany(l => l.Select(d => d.graphic)))
        {
            // A text inside a control shows as the control's label.
            if (g is Text t && t.text != "" && Host.Visible(t) && !(t.transform.parent && t.transform.parent.GetComponentInParent<Selectable>())) items.Add(t);
            var control = ControlOf(g.gameObject);
            if (control && Host.Visible(g, true) && !items.OfType<Control>().Any(c => c.Target == control))
            {
                var selectable = control as Selectable;
                // A control is known by its text, else by its first drawn child (an icon).
                string label = g.GetComponentsInChildren<Text>(true).Select(x => x.name).FirstOrDefault()
                    ?? g.GetComponentsInChildren<Graphic>(true).Skip(1).Select(x => x.name).FirstOrDefault() ?? "";
                items.Add(new Control(control, g.name, label, selectable == null || selectable.IsInteractable()));
            }
        }
        return items;
    }

    public List<Control> Controls() => Items().OfType<Control>().ToList();

    public string Screen()
    {
        var text = new StringBuilder($"screen {UnityEngine.Screen.width}x{UnityEngine.Screen.height}, top layer first\n");
        int number = 0;
        foreach (var item in Items())
            if (item is Text t) text.AppendLine($"  \"{t.text.Replace("\n", " / ")}\"  ({t.name.Replace("\n", " / ")})");
            else if (item is Control c)
            {
                string kind = c.Target switch
                {
                    InputField input => $"input \"{input.text}\"",
                    Slider slider => $"slider {slider.value.ToString(CultureInfo.InvariantCulture)} of {slider.minValue}..{slider.maxValue}",
                    _ => c.Label == "" || c.Label == c.Name ? c.Name : $"{c.Name} \"{c.Label.Replace("\n", " / ")}\""
                };
                text.AppendLine($"[{++number}] {kind}{(c.Enabled ? "" : "  (disabled)")}");
            }
        return text.ToString();
    }

    /// <summary>
    /// Finds a control by number or name, else a visible text by name, else a control by its
    /// label; the topmost wins.
    /// </summary>
    public RectTransform Find(string key)
    {
        var items = Items();
        var controls = items.OfType<Control>().ToList();
        if (int.TryParse(key, out int n)) return n >= 1 && n <= controls.Count ? (RectTransform)controls[n - 1].Target.transform : null;
        return (RectTransform)controls.FirstOrDefault(c => c.Name == key)?.Target.transform ?? items.OfType<Text>().FirstOrDefault(t => t.name == key)?.rectTransform
            ?? (RectTransform)controls.FirstOrDefault(c => c.Label == key)?.Target.transform;
    }

    /// <summary>
    /// Taps the centre of what key names, through the raycast, so a cover takes the tap.
    /// </summary>
    public bool Click(string key)
    {
        var target = Find(key);
        if (!target) return false;
        Host.Tap(Host.ScreenRect(target).center);
        return true;
    }

    public void Tap(float x, float y) => Host.Tap(new Vector2(x, y));

    /// <summary>
    /// Types one character at a time, as a keyboard fills the field.
    /// </summary>
    public bool Type(string key, string text)
    {
        if (Find(key)?.GetComponent<InputField>() is not { } input) return false;
        foreach (char c in text) input.text += c;
        return true;
    }

    public bool Slide(string key, float value)
    {
        if (Find(key)?.GetComponent<Slider>() is not { } slider) return false;
        slider.value = value;
        return true;
    }

    /// <summary>
    /// Two touches about the screen's centre move apart (factor above 1) or together over
    /// twelve frames.
    /// </summary>
    public void Pinch(float factor)
    {
        var center = new Vector2(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f);
        var frames = new List<Touch[]>();
        for (int i = 0; i <= 12; i++)
        {
            float spread = 100 * Mathf.Lerp(1, factor, i / 12f), before = 100 * Mathf.Lerp(1, factor, (i - 1) / 12f);
            frames.Add(new[] { -1, 1 }.Select(side => new Touch { position = center + new Vector2(side * spread, 0), deltaPosition = i == 0 ? Vector2.zero : new Vector2(side * (spread - before), 0) }).ToArray());
        }
        Host.Touches(frames);
    }

    public void Resize(int width, int height) => Host.Resize(width, height);
    public void Pause() => Host.Pause(true);
    public void Resume() => Host.Pause(false);

    /// <summary>
    /// Carries out one typed command but wait and quit, which the loop keeps; what it prints
    /// goes to standard output.
    /// </summary>
    public string Run(string line)
    {
        var parts = line.Trim().Split(' ', 2);
        string rest = parts.Length > 1 ? parts[1].Trim() : "";
        string[] args = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        float Number(int i) => float.Parse(args[i], CultureInfo.InvariantCulture);
        try
        {
            switch (parts[0])
            {
                case "screen": return Screen();
                case "click": return Click(rest) ? "" : "no such control: " + rest;
                case "tap": Tap(Number(0), Number(1)); return "";
                case "type": return Type(args[0], rest.Substring(args[0].Length).Trim()) ? "" : "no such input: " + args[0];
                case "slide": return Slide(args[0], Number(1)) ? "" : "no such slider: " + args[0];
                case "pinch": Pinch(Number(0)); return "";
                case "resize": Resize((int)Number(0), (int)Number(1)); return "";
                case "pause": Pause(); return "";
                case "resume": Resume(); return "";
                case "": return "";
                default: return "commands: " + Commands;
            }
        }
        catch (Exception e) when (e is FormatException or IndexOutOfRangeException) { return "commands: " + Commands; }
    }

    static int Main()
    {
        var player = new Player();
        var lines = new BlockingCollection<string>();
        new Thread(() => { string line; while ((line = Console.ReadLine()) != null) lines.Add(line); lines.Add("quit"); }) { IsBackground = true }.Start();
        Console.WriteLine("commands: " + Commands);
        var clock = Stopwatch.StartNew();
        double last = 0, waitUntil = 0;
        while (!player.Quit)
        {
            double now = clock.Elapsed.TotalSeconds;
            if (now >= waitUntil && lines.TryTake(out var line))
            {
                if (line.Trim() == "quit") { Application.Quit(); break; }
                if (line.StartsWith("wait ") && double.TryParse(line.Substring(5), NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds)) waitUntil = now + seconds;
                else Console.Write(player.Run(line) is { Length: > 0 } output ? output.TrimEnd() + "\n" : "");
            }
            player.Frame((float)(now - last));
            last = now;
            Thread.Sleep(15);
        }
        return Host.ExitCode;
    }
}
