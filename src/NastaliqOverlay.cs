using UnityEngine;
using UnityEngine.UI;

namespace Jaltador;

/// <summary>
/// Draws a label's text in the calligraphic face on one canvas above the whole UI. The label keeps
/// its layout but its glyphs are hidden by a zero alpha while the overlay stands.
/// </summary>
public sealed class NastaliqOverlay : MonoBehaviour
{
    static Canvas layer;
    static Font face;
    static RectTransform scope;
    // Serialized, so a clone made by Instantiate keeps them and builds an overlay of its own.
    [SerializeField] Color original;
    [SerializeField] string value;
    Text label, shown;
    bool changed;
    public static void Set(Text label, string value)
    {
        var overlay = label.GetComponent<NastaliqOverlay>();
        if (!overlay)
        {
            overlay = label.gameObject.AddComponent<NastaliqOverlay>();
            overlay.label = label; overlay.original = label.color; label.color = Hidden(label.color);
        }
        overlay.value = value; overlay.changed = true;
    }
    public static void Remove(Text label)
    {
        var overlay = label.GetComponent<NastaliqOverlay>();
        if (!overlay) return;
        if (label.color.a <= 0) label.color = overlay.original;
        // Disabled at once, so no LateUpdate hides the label again before the Destroy lands.
        overlay.enabled = false;
        Destroy(overlay);
    }
    /// <summary>
    /// While a scope is given, only labels inside it show their overlay.
    /// </summary>
    public static void SetModalScope(RectTransform modal) => scope = modal;
    static Color Hidden(Color c) => new(c.r, c.g, c.b, 0);
    void Awake() => label = GetComponent<Text>();
    void OnDisable() { if (shown) shown.gameObject.SetActive(false); }
    void OnDestroy() { if (shown) Destroy(shown.gameObject); }
    void LateUpdate()
    {
        // A colour given to the label after Set becomes the overlay's colour.
        if (label.color.a > 0) { original = label.color; label.color = Hidden(original); }
        if (!label.isActiveAndEnabled || (scope && !label.transform.IsChildOf(scope))) { OnDisable(); return; }
        if (!shown)
        {
            // The scene may have been destroyed with the layer in it.
            if (!layer)
            {
                layer = new GameObject("Nastaliq layer").AddComponent<Canvas>();
                layer.renderMode = RenderMode.ScreenSpaceOverlay;
                layer.sortingOrder = 100;
            }
            if (!face) face = Resources.Load<Font>("Fonts/Nastaliq");
            shown = new GameObject(value, typeof(RectTransform)).AddComponent<Text>();
            shown.rectTransform.SetParent(layer.transform, false);
            shown.raycastTarget = false; shown.supportRichText = false;
            changed = true;
        }
        if (changed) { shown.gameObject.name = value; shown.text = Persian.Shape(value); changed = false; }
        shown.gameObject.SetActive(true);
        RectTransform from = label.rectTransform, to = shown.rectTransform;
        var scale = layer.transform.lossyScale;
        to.pivot = from.pivot; to.sizeDelta = from.rect.size;
        to.position = from.position; to.rotation = from.rotation;
        to.localScale = new Vector3(from.lossyScale.x / scale.x, from.lossyScale.y / scale.y, 1);
        shown.font = face ? face : label.font;
        shown.fontSize = label.fontSize; shown.fontStyle = label.fontStyle; shown.lineSpacing = label.lineSpacing;
        shown.resizeTextForBestFit = label.resizeTextForBestFit;
        shown.resizeTextMinSize = label.resizeTextMinSize; shown.resizeTextMaxSize = label.resizeTextMaxSize;
        shown.alignment = label.alignment;
        var color = original;
        foreach (var group in label.GetComponentsInParent<CanvasGroup>()) color.a *= group.alpha;
        shown.color = color;
    }
}
