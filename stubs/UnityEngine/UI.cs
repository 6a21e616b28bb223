// Stand-in for Unity's UI: canvases, graphics, text metrics, controls and the pointer events
// that a tap sends through the event system.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    /// <summary>
    /// Not an overview of this file, only a note on one line: the queued-tap handling in
    /// EventSystem, Text producing no glyph vertices, and the masks and shadow doing nothing are
    /// where this UI departs from Unity.
    /// </summary>
    public enum RenderMode { ScreenSpaceOverlay }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public bool overrideSorting { get; set; }
        public int sortingOrder { get; set; }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
        public bool blocksRaycasts { get; set; } = true;
        public bool interactable { get; set; } = true;
    }

    public enum FontStyle { Bold }
    public enum TextAnchor { MiddleLeft, MiddleCenter, MiddleRight }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

    public struct TextGenerationSettings
    {
        public Font font;
        public int fontSize;
        public FontStyle fontStyle;
        public float scaleFactor, lineSpacing;
        public bool richText;
        public HorizontalWrapMode horizontalOverflow;
        public VerticalWrapMode verticalOverflow;
    }

    /// <summary>
    /// Measures with a simple metric: every visible character is half the font size wide, a line
    /// is 1.15 font sizes times the line spacing tall.
    /// </summary>
    public sealed class TextGenerator
    {
        static float CharWidth(char c, float size) =>
            CharUnicodeInfo.GetUnicodeCategory(c) is UnicodeCategory.NonSpacingMark or UnicodeCategory.Format ? 0 : size * .5f;
        internal static float Width(string line, float size) => line.Sum(c => CharWidth(c, size));

        /// <summary>
        /// Breaks at spaces so no line passes width; a word wider than that stays whole.
        /// </summary>
        internal static List<string> Wrap(string text, float size, float width)
        {
            var lines = new List<string>();
            foreach (var paragraph in text.Split('\n'))
            {
                string row = null;
                foreach (var word in paragraph.Split(' '))
                {
                    string trial = row == null ? word : row + " " + word;
                    if (row != null && Width(trial, size) > width) { lines.Add(row); row = word; } else row = trial;
                }
                lines.Add(row ?? "");
            }
            return lines;
        }

        internal static float LineHeight(float size, float spacing) => size * 1.15f * spacing;

        public float GetPreferredWidth(string text, TextGenerationSettings settings) =>
            text.Split('\n').Max(l => Width(l, settings.fontSize * Scale(settings))) / Scale(settings);

        public float GetPreferredHeight(string text, TextGenerationSettings settings) =>
            text.Split('\n').Length * LineHeight(settings.fontSize * Scale(settings), settings.lineSpacing == 0 ? 1 : settings.lineSpacing) / Scale(settings);

        static float Scale(TextGenerationSettings s) => s.scaleFactor <= 0 ? 1 : s.scaleFactor;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() { foreach (var call in listeners.ToArray()) call(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> listeners = new();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg0) { foreach (var call in listeners.ToArray()) call(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }

    public class PointerEventData
    {
        /// <summary>
        /// The event system argument is ignored in this stub, while Unity's event data keeps it.
        /// </summary>
        public PointerEventData(EventSystem eventSystem) { }
        public Vector2 position { get; set; }
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void OnRectTransformDimensionsChange() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    /// <summary>
    /// Sends the host's taps as Unity does: pointer down to the handler above the topmost raycast
    /// target, then up, and a click when the release lands on the same click handler.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        internal static readonly Queue<Vector2> taps = new();
        GameObject pressed, pressedClick;
        PointerEventData press;

        /// <summary>
        /// The nearest object from the target up that has an enabled handler of this kind.
        /// </summary>
        static GameObject Handler<T>(GameObject target) where T : class
        {
            for (var t = target ? target.transform : null; t != null; t = t.parent)
                if (Handlers<T>(t.gameObject).Any()) return t.gameObject;
            return null;
        }

        static IEnumerable<T> Handlers<T>(GameObject g) where T : class =>
            g ? g.components.Where(c => c is T && (c is not Behaviour b || b.isActiveAndEnabled)).Cast<T>().ToArray() : Enumerable.Empty<T>();

        /// <summary>
        /// Unity's EventSystem hands each frame to its input module, which reads live input; this
        /// stub instead plays back queued taps, sending pointer down on one Update and up plus
        /// click on the next, so a tap needs two frames and only one tap is in flight at a time.
        /// </summary>
        protected virtual void Update()
        {
            if (press != null)
            {
                foreach (var h in Handlers<IPointerUpHandler>(pressed)) h.OnPointerUp(press);
                if (Handler<IPointerClickHandler>(Host.Raycast(press.position)) is { } click && click == pressedClick)
                    foreach (var h in Handlers<IPointerClickHandler>(click)) h.OnPointerClick(press);
                press = null;
            }
            else if (taps.Count > 0)
            {
                var point = taps.Dequeue();
                press = new PointerEventData(this) { position = point };
                var target = Host.Raycast(point);
                pressed = Handler<IPointerDownHandler>(target);
                pressedClick = Handler<IPointerClickHandler>(target);
                foreach (var h in Handlers<IPointerDownHandler>(pressed)) h.OnPointerDown(press);
            }
        }
    }

    public class StandaloneInputModule : UIBehaviour { }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize }
        public ScaleMode uiScaleMode { get; set; }
    }

    public class GraphicRaycaster : UIBehaviour { }

    /// <summary>
    /// Collects the vertices a graphic produces; the engine here keeps them rather than drawing.
    /// </summary>
    public class VertexHelper
    {
        internal readonly List<(Vector3 position, Color32 color, Vector2 uv)> vertices = new();
        internal readonly List<int> indices = new();
        public int currentVertCount => vertices.Count;
        public void Clear() { vertices.Clear(); indices.Clear(); }
        public void AddVert(Vector3 position, Color32 color, Vector2 uv0) => vertices.Add((position, color, uv0));
        public void AddTriangle(int a, int b, int c) => indices.AddRange(new[] { a, b, c });
    }

    public abstract class Graphic : UIBehaviour
    {
        Color tint = Color.white;
        [NonSerialized] bool dirty = true;
        [NonSerialized] Vector2 builtSize;
        [NonSerialized] internal readonly VertexHelper mesh = new();

        public Color color { get => tint; set { tint = value; SetVerticesDirty(); } }
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => (RectTransform)transform;
        public Canvas canvas => GetComponentInParent<Canvas>();

        public virtual void SetVerticesDirty() => dirty = true;
        protected override void OnEnable() => dirty = true;

        /// <summary>
        /// Runs at the end of a frame when the graphic changed or its size did.
        /// </summary>
        internal void Rebuild()
        {
            var size = rectTransform.rect.size;
            if (!dirty && size == builtSize) return;
            if (size != builtSize) OnRectTransformDimensionsChange();
            dirty = false; builtSize = size;
            mesh.Clear();
            OnPopulateMesh(mesh);
        }

        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            var r = rectTransform.rect;
            vh.AddVert(new Vector3(r.xMin, r.yMin), color, new Vector2(0, 0)); vh.AddVert(new Vector3(r.xMin, r.yMax), color, new Vector2(0, 1));
            vh.AddVert(new Vector3(r.xMax, r.yMax), color, new Vector2(1, 1)); vh.AddVert(new Vector3(r.xMax, r.yMin), color, new Vector2(1, 0));
            vh.AddTriangle(0, 1, 2); vh.AddTriangle(2, 3, 0);
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    /// <summary>
    /// This stub draws Graphic's plain quad whatever the sprite and type, so sprite UVs and sliced
    /// borders are not used, unlike Unity's Image.
    /// </summary>
    public class Image : MaskableGraphic
    {
        public enum Type { Sliced }
        public Sprite sprite { get; set; }
        public Type type { get; set; }
    }

    public class RawImage : MaskableGraphic
    {
        Texture image;
        public Texture texture { get => image; set { image = value; SetVerticesDirty(); } }
        /// <summary>
        /// uvRect is only stored here: the inherited quad always uses UVs 0 to 1, and setting it
        /// marks nothing dirty, while Unity's RawImage maps its UVs through uvRect.
        /// </summary>
        public Rect uvRect { get; set; } = new(0, 0, 1, 1);
    }

    public class Text : MaskableGraphic
    {
        string value = "";
        public string text { get => value; set { this.value = value ?? ""; SetVerticesDirty(); } }
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public float lineSpacing { get; set; } = 1;
        public bool supportRichText { get; set; } = true;
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; } = 10;
        public int resizeTextMaxSize { get; set; } = 40;
        public float preferredHeight =>
            (horizontalOverflow == HorizontalWrapMode.Wrap ? TextGenerator.Wrap(value, fontSize, rectTransform.rect.width).Count : value.Split('\n').Length) * TextGenerator.LineHeight(fontSize, lineSpacing);

        /// <summary>
        /// No glyph vertices are made in this stub, unlike Unity's Text, which emits quads for its
        /// characters.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper vh) => vh.Clear();
    }

    public struct ColorBlock
    {
        public Color highlightedColor, pressedColor, disabledColor;
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        /// <summary>
        /// This stub never applies these colours to targetGraphic; Unity's Selectable tints it on
        /// highlight, press and disable with its default transition.
        /// </summary>
        public ColorBlock colors { get; set; }
        public Graphic targetGraphic { get; set; }

        /// <summary>
        /// A CanvasGroup above that is not interactable makes the control not interactable.
        /// </summary>
        public virtual bool IsInteractable() => interactable && GetComponentsInParents<CanvasGroup>().All(g => !g.enabled || g.interactable);

        IEnumerable<T> GetComponentsInParents<T>() { for (var t = transform; t != null; t = t.parent) foreach (var c in t.gameObject.components.OfType<T>()) yield return c; }

        protected override void Awake() { if (!targetGraphic) targetGraphic = GetComponent<Graphic>(); }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new();
        public virtual void OnPointerClick(PointerEventData eventData) { if (IsActive() && IsInteractable()) onClick.Invoke(); }
    }

    public class InputField : Selectable
    {
        public enum LineType { SingleLine }
        public class OnChangeEvent : UnityEvent<string> { }
        string value = "";
        public Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public int characterLimit { get; set; }
        public LineType lineType { get; set; }
        public TouchScreenKeyboardType keyboardType { get; set; }
        public bool customCaretColor { get; set; }
        public Color caretColor { get; set; }
        public OnChangeEvent onValueChanged { get; set; } = new();

        /// <summary>
        /// Setting the text cuts it to the character limit, shows it and tells the listeners.
        /// </summary>
        public string text
        {
            get => value;
            set
            {
                var next = value ?? "";
                if (lineType == LineType.SingleLine) next = next.Replace("\n", "");
                if (characterLimit > 0 && next.Length > characterLimit) next = next.Substring(0, characterLimit);
                if (next == this.value) return;
                this.value = next;
                if (textComponent) textComponent.text = next;
                if (placeholder) placeholder.enabled = next == "";
                onValueChanged.Invoke(next);
            }
        }
    }

    public class Slider : Selectable
    {
        public enum Direction { LeftToRight }
        public class SliderEvent : UnityEvent<float> { }
        float low, high = 1, current;
        public RectTransform fillRect { get; set; }
        public RectTransform handleRect { get; set; }
        public Direction direction { get; set; }
        public bool wholeNumbers { get; set; }
        public SliderEvent onValueChanged { get; set; } = new();
        public float minValue { get => low; set { low = value; Set(current); } }
        public float maxValue { get => high; set { high = value; Set(current); } }
        public float value { get => current; set => Set(value); }
        public float normalizedValue => Mathf.InverseLerp(low, high, current);

        /// <summary>
        /// Clamps, rounds whole numbers, moves the fill and handle anchors, and tells the
        /// listeners when the value changed.
        /// </summary>
        void Set(float input)
        {
            float next = Mathf.Clamp(input, low, high);
            if (wholeNumbers) next = Mathf.RoundToInt(next);
            bool changed = next != current;
            current = next;
            if (fillRect) fillRect.anchorMax = new Vector2(normalizedValue, fillRect.anchorMax.y);
            if (handleRect) { handleRect.anchorMin = new Vector2(normalizedValue, handleRect.anchorMin.y); handleRect.anchorMax = new Vector2(normalizedValue, handleRect.anchorMax.y); }
            if (changed) onValueChanged.Invoke(current);
        }
    }

    public class ScrollRect : UIBehaviour
    {
        public enum MovementType { Clamped }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public MovementType movementType { get; set; }
        public float scrollSensitivity { get; set; } = 1;
        public RectTransform viewport { get; set; }
        public RectTransform content { get; set; }

        /// <summary>
        /// 1 shows the top of the content, 0 its bottom.
        /// </summary>
        public float verticalNormalizedPosition
        {
            get { float hidden = content.rect.height - viewport.rect.height; return hidden <= 0 ? 1 : 1 - content.anchoredPosition.y / hidden; }
            set => content.anchoredPosition = new Vector2(content.anchoredPosition.x, (1 - value) * Mathf.Max(0, content.rect.height - viewport.rect.height));
        }
    }

    /// <summary>
    /// Neither mask clips anything in this stub, unlike Unity, where children outside the masking
    /// area are hidden.
    /// </summary>
    public class RectMask2D : UIBehaviour { }

    public class Mask : UIBehaviour
    {
        public bool showMaskGraphic { get; set; } = true;
    }

    /// <summary>
    /// No offset copy of the vertices is added here; Unity's Shadow draws one in effectColor.
    /// </summary>
    public class Shadow : UIBehaviour
    {
        public Color effectColor { get; set; } = new(0, 0, 0, .5f);
        public Vector2 effectDistance { get; set; } = new(1, -1);
    }
}
