// Stand-in for Unity's runtime services: time, screen, application, preferences, resources,
// assets, input and the audio device.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
    }

    public enum ScreenOrientation { AutoRotation }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1, SystemSetting = -2;
    }

    public static class Screen
    {
        public static int width => Host.width;
        public static int height => Host.height;
        /// <summary>
        /// This is always the full screen here, unlike Unity, which leaves out notches and system
        /// bars on devices that have them.
        /// </summary>
        public static Rect safeArea => new(0, 0, width, height);
        /// <summary>
        /// These settings, like sleepTimeout below, are only stored here, while in Unity they
        /// change how the device rotates and sleeps.
        /// </summary>
        public static ScreenOrientation orientation { get; set; }
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; }
        public static bool autorotateToLandscapeRight { get; set; }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class Application
    {
        static Dictionary<string, string> settings;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static string version => Setting("bundleVersion");
        public static string identifier => Setting("Standalone");
        public static string companyName => Setting("companyName");
        public static string productName => Setting("productName");

        /// <summary>
        /// Reads the "key: value" lines of the player settings that the build copies beside the
        /// game.
        /// </summary>
        static string Setting(string key)
        {
            settings ??= File.ReadLines(Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "ProjectSettings.asset"))
                .Select(l => l.Trim().Split(": ", 2)).Where(p => p.Length == 2).GroupBy(p => p[0]).ToDictionary(g => g.Key, g => g.First()[1].Trim());
            return settings.TryGetValue(key, out var value) ? value : "";
        }

        public static void Quit() => Quit(0);
        /// <summary>
        /// This only saves preferences and sets the exit code and quit flag on Host, where Unity
        /// shuts the player down.
        /// </summary>
        public static void Quit(int exitCode)
        {
            PlayerPrefs.Save();
            Host.ExitCode = exitCode;
            Host.QuitRequested = true;
        }
        /// <summary>
        /// This prints the address instead of opening it in a browser as Unity does.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("[open] " + url);
    }

    public static class Debug
    {
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
    }

    public static class SystemInfo
    {
        /// <summary>
        /// The machine's id; UNITY_DEVICE_ID replaces it so that a second player can run here.
        /// </summary>
        public static string deviceUniqueIdentifier =>
            Environment.GetEnvironmentVariable("UNITY_DEVICE_ID") is { Length: > 0 } id ? id
            : File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : "n/a";
    }

    public static class GUIUtility
    {
        static string buffer = "";
        /// <summary>
        /// Setting this prints the text and keeps it in this process only, unlike Unity, which
        /// writes it to the system clipboard.
        /// </summary>
        public static string systemCopyBuffer { get => buffer; set { buffer = value; Console.WriteLine("[copied] " + value); } }
    }

    /// <summary>
    /// Kept, as Unity does on Windows, as values of the key Software\company\product under
    /// HKEY_CURRENT_USER; the registry stand-in keeps that key as a folder and each value as a
    /// file holding its type and its text.
    /// </summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;

        internal static string Folder => Path.Combine(
            Environment.GetEnvironmentVariable("ADVAPI32_ROOT") is { Length: > 0 } root ? root : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".advapi32"),
            "HKEY_CURRENT_USER", "Software", Application.companyName, Application.productName);

        static Dictionary<string, string> Values => values ??= Directory.Exists(Folder)
            ? Directory.GetFiles(Folder).ToDictionary(Path.GetFileName, File.ReadAllText)
            : new Dictionary<string, string>();

        internal static void Forget() => values = null;

        static string Get(string key, char type) => Values.TryGetValue(key, out var v) && v.Length > 1 && v[0] == type ? v.Substring(2) : null;
        public static int GetInt(string key, int defaultValue = 0) => int.TryParse(Get(key, 'i'), out int v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => float.TryParse(Get(key, 'f'), NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Get(key, 's') ?? defaultValue;
        public static void SetInt(string key, int value) => Values[key] = "i:" + value;
        public static void SetFloat(string key, float value) => Values[key] = "f:" + value.ToString(CultureInfo.InvariantCulture);
        public static void SetString(string key, string value) => Values[key] = "s:" + value;
        public static void DeleteKey(string key) => Values.Remove(key);

        public static void Save()
        {
            if (values == null) return;
            Directory.CreateDirectory(Folder);
            foreach (var file in Directory.GetFiles(Folder)) if (!values.ContainsKey(Path.GetFileName(file))) File.Delete(file);
            foreach (var pair in values) File.WriteAllText(Path.Combine(Folder, pair.Key), pair.Value);
        }
    }

    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> loaded = new();

        /// <summary>
        /// Reads the Resources folder beside the game; null where the file is absent.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            if (loaded.TryGetValue((path, typeof(T)), out var cached) && cached) return (T)cached;
            // Only text, PNG and font files load here, and any other asset type finds no extension
            // and gives null, whereas Unity loads any asset type from Resources.
            string[] extensions = typeof(T) == typeof(TextAsset) ? new[] { ".json", ".txt" } : typeof(T) == typeof(Texture2D) ? new[] { ".png" } : typeof(T) == typeof(Font) ? new[] { ".ttf", ".otf" } : Array.Empty<string>();
            string file = extensions.Select(e => Path.Combine(AppContext.BaseDirectory, "Resources", path + e)).FirstOrDefault(File.Exists);
            if (file == null) return null;
            Object asset = typeof(T) == typeof(TextAsset) ? new TextAsset(File.ReadAllText(file))
                : typeof(T) == typeof(Texture2D) ? Texture2D.FromPng(File.ReadAllBytes(file)) : new Font();
            asset.name = Path.GetFileName(path);
            loaded[(path, typeof(T))] = asset;
            return (T)asset;
        }

        public static T GetBuiltinResource<T>(string path) where T : Object, new() => new T { name = path };
    }

    public sealed class TextAsset : Object
    {
        public string text { get; }
        public TextAsset(string text) => this.text = text;
    }

    public sealed class Font : Object { }

    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Repeat }
    public enum FilterMode { Bilinear }
    public enum SpriteMeshType { FullRect }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        Color[] pixels;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }
        Color[] Pixels => pixels ??= new Color[width * height];
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) Pixels[y * width + x] = c; }
        public void SetPixels(Color[] colors) => Array.Copy(colors, Pixels, Pixels.Length);
        /// <summary>
        /// This does nothing here, unlike Unity, which uploads the pixels to the graphics card.
        /// </summary>
        public void Apply() { }

        /// <summary>
        /// Takes the size from a PNG's header; the engine here draws nothing, so nothing is
        /// decoded. Anything else is no image.
        /// </summary>
        internal static Texture2D FromPng(byte[] data)
        {
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return null;
            int Read(int at) => data[at] << 24 | data[at + 1] << 16 | data[at + 2] << 8 | data[at + 3];
            return new Texture2D(Read(16), Read(20));
        }
    }

    public sealed class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        public bool Create() => true;
        public void Release() { }
    }

    public sealed class Sprite : Object
    {
        /// <summary>
        /// Every argument is ignored and the sprite is empty, unlike Unity, which cuts the sprite
        /// from the given rect of the texture.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border) => new();
    }

    public struct Touch
    {
        public Vector2 position, deltaPosition;
    }

    public enum TouchScreenKeyboardType { NumberPad }

    public static class Input
    {
        internal static Touch[] current = Array.Empty<Touch>();
        public static int touchCount => current.Length;
        public static Touch GetTouch(int index) => current[index];
    }

    public sealed class AudioClip : Object
    {
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) => new() { name = name };
        /// <summary>
        /// The samples are dropped and true is returned, unlike Unity, which copies them into the
        /// clip.
        /// </summary>
        public bool SetData(float[] data, int offsetSamples) => true;
    }

    /// <summary>
    /// A device stand-in: it prints what it would play.
    /// </summary>
    public sealed class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip, float volumeScale = 1) => Console.WriteLine($"[sound] {clip.name} {volumeScale:0.##}");
    }
}
