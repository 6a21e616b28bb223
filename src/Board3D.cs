using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Jaltador;

/// <summary>
/// The board, built once of UI elements placed by anchors, so it fills any square viewport.
/// Between game pages it waits hidden under its own GameObject.
/// </summary>
public sealed class Board3D : MonoBehaviour
{
    // Classic proportions: a side is two corners 1.5 tiles deep plus nine tiles, 12 tiles in all.
    const float Tile = 1 / 12f, Corner = 1.5f / 12, TokenRadius = .018f, StepSeconds = .15f;
    static readonly string[] seatColors = { "#FFB800", "#00D8FF", "#A65CFF", "#FF4560" };
    static Texture2D disc;
    sealed class Cell { public Image background, band, owner; public Text name, mark; public Image[] houses = new Image[5]; }
    readonly Cell[] cells = new Cell[40];
    readonly Text[] dice = new Text[2];
    readonly Dictionary<string, RawImage> tokens = new();
    readonly Dictionary<string, int> at = new();
    readonly List<string> order = new();
    RectTransform root;
    JObject shown, pending;
    JArray tiles, pendingTiles;
    Action<int> tapped;
    bool rolling;
    float nextFace;
    public bool InputEnabled;
    public bool IsAnimating { get; private set; }
    // The flag the Settings volume slider writes and GameAudio honours.
    public bool Muted
    {
        get => PlayerPrefs.GetInt("soundMuted", 0) == 1;
        set { PlayerPrefs.SetInt("soundMuted", value ? 1 : 0); PlayerPrefs.Save(); }
    }

    public void Attach(RectTransform viewport, Font font, JObject room, JArray board, Action<int> tapped)
    {
        this.tapped = tapped;
        if (!root) Build(font);
        root.SetParent(viewport, false);
        root.anchorMin = Vector2.zero; root.anchorMax = Vector2.one; root.offsetMin = root.offsetMax = Vector2.zero;
        root.gameObject.SetActive(true);
        // A presentation keeps the board as it is until CommitPresentation.
        if (pending == null) { shown = room; tiles = board; Refresh(); }
    }
    public void Show(bool visible)
    {
        if (!root) return;
        // Parked under this object, the board outlives the page that is about to be destroyed.
        if (!visible) root.SetParent(transform, false);
        root.gameObject.SetActive(visible);
    }
    public void BeginRoll() { rolling = true; Tumble(); }
    public void CancelRollPreview() { rolling = false; ShowDice(shown); }
    void Update() { if (rolling && Time.unscaledTime >= nextFace) Tumble(); }
    void Tumble() { nextFace = Time.unscaledTime + .08f; SetDie(0, UnityEngine.Random.Range(1, 7)); SetDie(1, UnityEngine.Random.Range(1, 7)); }

    public void PresentMovement(JObject nextRoom, JArray board)
    {
        rolling = false; pending = nextRoom; pendingTiles = board;
        ShowDice(nextRoom);
        var moves = new List<(string id, List<int> path)>();
        foreach (var player in Players(nextRoom))
        {
            string id = (string)player["id"]; int to = (int?)player["position"] ?? 0;
            // Only tokens already on the board move; new or gone players wait for the commit.
            if ((bool?)player["out"] == true || !at.TryGetValue(id, out int from) || from == to) continue;
            var before = Players(shown).FirstOrDefault(p => (string)p["id"] == id);
            moves.Add((id, Path(from, to, to == 10 && ((int?)player["jail"] ?? 0) > 0 && ((int?)before?["jail"] ?? 0) == 0)));
        }
        IsAnimating = moves.Count > 0;
        if (IsAnimating) StartCoroutine(Move(moves));
    }
    public void CommitPresentation()
    {
        // Only the roll's answer is committed while a roll is out, so the preview ends here too.
        rolling = false;
        if (pending != null) { shown = pending; tiles = pendingTiles ?? tiles; pending = null; }
        if (root) Refresh();
    }

    // Forward, wrapping at 40. A token sent to jail walks to the go-to-jail corner when that is
    // within one roll, then jumps straight to jail.
    static List<int> Path(int from, int to, bool jailed)
    {
        var path = new List<int>();
        int walkTo = !jailed ? to : (30 - from + 40) % 40 <= 12 ? 30 : from;
        for (int tile = from; tile != walkTo;) path.Add(tile = (tile + 1) % 40);
        if (jailed) path.Add(10);
        return path;
    }
    IEnumerator Move(List<(string id, List<int> path)> moves)
    {
        foreach (var (id, path) in moves)
            foreach (int tile in path)
            {
                var token = tokens[id].rectTransform;
                Vector2 start = (token.anchorMin + token.anchorMax) / 2;
                at[id] = tile; Layout(id);
                Vector2 end = Slot(id);
                GameAudio.Play("step");
                for (float t = 0; t < 1; t += Time.unscaledDeltaTime / StepSeconds) { Place(token, Vector2.Lerp(start, end, t)); yield return null; }
                Place(token, end);
            }
        IsAnimating = false;
    }

    void Refresh()
    {
        var players = Players(shown);
        order.Clear();
        for (int seat = 0; seat < players.Count; seat++)
        {
            string id = (string)players[seat]["id"];
            if ((bool?)players[seat]["out"] == true) continue;
            order.Add(id);
            if (!tokens.ContainsKey(id))
            {
                tokens[id] = Add<RawImage>("Token " + id, root, Vector2.zero, Vector2.zero);
                tokens[id].texture = Disc(); tokens[id].gameObject.AddComponent<Shadow>().effectDistance = new(2, -2);
            }
            tokens[id].color = App.Hex(seatColors[seat % 4]);
            at[id] = (int?)players[seat]["position"] ?? 0;
        }
        foreach (var gone in tokens.Keys.Except(order).ToList()) { Destroy(tokens[gone].gameObject); tokens.Remove(gone); at.Remove(gone); }
        Layout(null);
        for (int i = 0; i < 40; i++)
        {
            var cell = cells[i]; var tile = i < tiles?.Count ? tiles[i] : null; var deed = shown?["deeds"]?[i.ToString()];
            int seat = deed == null ? -1 : players.ToList().FindIndex(p => (string)p["id"] == (string)deed["owner"]);
            int level = (int?)deed?["level"] ?? 0; bool mortgaged = (bool?)deed?["mortgaged"] == true;
            // The text's object carries the plain name, as App's labels do.
            cell.name.name = (string)tile?["name"] ?? "";
            cell.name.text = Persian.Shape(cell.name.name);
            cell.band.color = App.Hex((string)tile?["color"] ?? "");
            cell.owner.color = seat >= 0 ? App.Hex(seatColors[seat % 4]) : Color.clear;
            cell.mark.enabled = mortgaged;
            cell.background.color = App.Hex(mortgaged ? "#9BA6A4" : i % 10 == 0 ? "#EACB83" : "#F4EEDC");
            // Levels 1-4 are houses; level 5 is a hotel alone.
            for (int j = 0; j < 5; j++) cell.houses[j].enabled = level == 5 ? j == 4 : j < level;
        }
        if (!rolling) ShowDice(shown);
    }
    static JArray Players(JObject room) => room?["players"] as JArray ?? new JArray();
    void ShowDice(JObject room) { var values = room?["dice"] as JArray; SetDie(0, (int?)values?[0] ?? 0); SetDie(1, (int?)values?[1] ?? 0); }
    void SetDie(int die, int value) { if (root) dice[die].text = value > 0 ? Persian.Digits(value) : ""; }

    // Board fractions, origin bottom-left. Side 0 runs right to left along the bottom, 1 up the
    // left, 2 along the top, 3 down the right; a0..a1 is the distance from the side's first corner.
    static Rect Area(int index)
    {
        int side = index / 10, k = index % 10;
        float a0 = k == 0 ? 0 : Corner + (k - 1) * Tile, a1 = k == 0 ? Corner : Corner + k * Tile;
        return side switch
        {
            0 => Rect.MinMaxRect(1 - a1, 0, 1 - a0, Corner),
            1 => Rect.MinMaxRect(0, a0, Corner, a1),
            2 => Rect.MinMaxRect(a0, 1 - Corner, a1, 1),
            _ => Rect.MinMaxRect(1 - Corner, 1 - a1, 1, 1 - a0),
        };
    }
    // Anchors of a band across a side tile, from..to measured from its outer edge inward.
    static (Vector2, Vector2) Strip(int side, float from, float to) => side switch
    {
        0 => (new(0, from), new(1, to)),
        1 => (new(from, 0), new(to, 1)),
        2 => (new(0, 1 - to), new(1, 1 - from)),
        _ => (new(1 - to, 0), new(1 - from, 1)),
    };
    // Tokens sharing a tile spread into a row of two or a square of four, in seat order.
    Vector2 Slot(string id)
    {
        var peers = order.Where(other => at[other] == at[id]).ToList();
        int k = peers.IndexOf(id);
        var offset = peers.Count <= 1 ? Vector2.zero : new Vector2(k % 2 == 0 ? -1 : 1, peers.Count <= 2 ? 0 : k < 2 ? 1 : -1) * .022f;
        return Area(at[id]).center + offset;
    }
    void Layout(string moving) { foreach (var id in order) if (id != moving) Place(tokens[id].rectTransform, Slot(id)); }
    static void Place(RectTransform token, Vector2 centre)
    {
        token.anchorMin = centre - Vector2.one * TokenRadius; token.anchorMax = centre + Vector2.one * TokenRadius;
    }

    void Build(Font font)
    {
        root = Add<Image>("Board", transform, Vector2.zero, Vector2.one).rectTransform;
        root.GetComponent<Image>().color = App.Hex("#0E3B43");
        for (int i = 0; i < 40; i++)
        {
            var area = Area(i); int side = i / 10, index = i; bool corner = i % 10 == 0;
            var cell = cells[i] = new Cell();
            cell.background = Add<Image>("Tile " + i, root, area.min, area.max);
            cell.background.raycastTarget = true;
            cell.background.gameObject.AddComponent<Button>().onClick.AddListener(() => { if (InputEnabled) tapped?.Invoke(index); });
            var tile = cell.background.transform;
            var (min, max) = corner ? (new(.06f, .06f), new(.94f, .94f)) : Strip(side, .2f, .78f);
            cell.name = Label("Name", tile, font, min, max, 18);
            (min, max) = Strip(side, 0, .2f);
            cell.owner = Add<Image>("Owner", tile, min, max);
            cell.mark = Label("Mortgage", cell.owner.transform, font, Vector2.zero, Vector2.one, 16);
            cell.mark.text = Persian.Shape("رهن");
            (min, max) = Strip(side, .78f, 1);
            cell.band = Add<Image>("Band", tile, min, max);
            cell.band.gameObject.SetActive(!corner);
            // Four house slots and one wide hotel along the band; left and right bands run vertically.
            for (int j = 0; j < 5; j++)
            {
                float a = j < 4 ? .06f + j * .235f : .25f, b = j < 4 ? a + .18f : .75f;
                cell.houses[j] = Add<Image>(j < 4 ? "House" : "Hotel", cell.band.transform, side % 2 == 1 ? new(.2f, a) : new(a, .2f), side % 2 == 1 ? new(.8f, b) : new(b, .8f));
                cell.houses[j].color = App.Hex(j < 4 ? "#2E9E4F" : "#D8333A");
            }
        }
        for (int die = 0; die < 2; die++)
        {
            // Read right to left, the first die is on the right.
            var centre = new Vector2(die == 0 ? .575f : .425f, .5f);
            var face = Add<Image>("Die " + die, root, centre - Vector2.one * .055f, centre + Vector2.one * .055f);
            face.color = App.Hex("#F4EEDC");
            dice[die] = Label("Value", face.transform, font, Vector2.zero, Vector2.one, 60);
        }
    }
    static T Add<T>(string name, Transform parent, Vector2 min, Vector2 max) where T : Graphic
    {
        var r = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
        r.SetParent(parent, false);
        r.anchorMin = min; r.anchorMax = max; r.offsetMin = r.offsetMax = Vector2.zero;
        var graphic = r.gameObject.AddComponent<T>();
        graphic.raycastTarget = false;
        return graphic;
    }
    static Text Label(string name, Transform parent, Font font, Vector2 min, Vector2 max, int size)
    {
        var text = Add<Text>(name, parent, min, max);
        text.font = font; text.fontSize = text.resizeTextMaxSize = size; text.resizeTextMinSize = 6; text.resizeTextForBestFit = true;
        text.fontStyle = FontStyle.Bold; text.color = App.Hex("#19454A"); text.alignment = TextAnchor.MiddleCenter; text.supportRichText = false;
        return text;
    }
    // A white disc with a soft one-pixel rim, tinted by each RawImage. Rebuilt if the scene lost it.
    static Texture2D Disc()
    {
        if (disc) return disc;
        disc = new Texture2D(64, 64, TextureFormat.RGBA32, false);
        for (int x = 0; x < 64; x++)
            for (int y = 0; y < 64; y++)
                disc.SetPixel(x, y, new Color(1, 1, 1, Mathf.Clamp01(31.5f - Vector2.Distance(new(x, y), new(31.5f, 31.5f)))));
        disc.Apply();
        return disc;
    }
}
