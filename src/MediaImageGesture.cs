using UnityEngine;

namespace Jaltador;

/// <summary>
/// Sits on the media frame. Fit sizes the picture to the frame; while ZoomEnabled two fingers
/// pinch it between the fitted size and four times that, and one finger moves it.
/// </summary>
public sealed class MediaImageGesture : MonoBehaviour
{
    public RectTransform Picture;
    public bool ZoomEnabled;
    Vector2 fitted, offset;
    float zoom = 1;
    RectTransform Frame => (RectTransform)transform;
    public void Fit(Texture texture)
    {
        // A texture without a size counts as square.
        float aspect = texture.width > 0 && texture.height > 0 ? texture.width / (float)texture.height : 1;
        var frame = Frame.rect.size;
        fitted = frame.x / frame.y > aspect ? new Vector2(frame.y * aspect, frame.y) : new Vector2(frame.x, frame.x / aspect);
        zoom = 1; offset = Vector2.zero; Apply();
    }
    void Update()
    {
        if (!ZoomEnabled || !Picture || fitted == Vector2.zero || Input.touchCount == 0 || Input.touchCount > 2) return;
        var a = Input.GetTouch(0);
        if (!Over(a)) return;
        if (Input.touchCount == 1) offset += Local(a.position) - Local(a.position - a.deltaPosition);
        else
        {
            var b = Input.GetTouch(1);
            if (!Over(b)) return;
            Vector2 a0 = Local(a.position - a.deltaPosition), b0 = Local(b.position - b.deltaPosition), a1 = Local(a.position), b1 = Local(b.position);
            float before = Vector2.Distance(a0, b0);
            if (before <= 0) return;
            float next = Mathf.Clamp(zoom * Vector2.Distance(a1, b1) / before, 1, 4);
            // The point under the fingers' midpoint stays under it as the picture grows or shrinks.
            offset = (a1 + b1) / 2 + (offset - (a0 + b0) / 2) * (next / zoom);
            zoom = next;
        }
        Apply();
    }
    bool Over(Touch touch) => RectTransformUtility.RectangleContainsScreenPoint(Frame, touch.position, null);
    // Frame-local point measured from the frame's centre, where the picture is anchored.
    Vector2 Local(Vector2 screen)
    {
        RectTransformUtility.ScreenPointToLocalPointInRectangle(Frame, screen, null, out var point);
        return point - Frame.rect.center;
    }
    void Apply()
    {
        // The picture moves only as far as it overhangs the frame, so it never uncovers what it
        // could cover.
        var size = fitted * zoom;
        var reach = Vector2.Max(Vector2.zero, (size - Frame.rect.size) / 2);
        offset = new Vector2(Mathf.Clamp(offset.x, -reach.x, reach.x), Mathf.Clamp(offset.y, -reach.y, reach.y));
        Picture.sizeDelta = size;
        Picture.anchoredPosition = offset;
    }
}
