/*
 * Scales a UI element using unscaled time. Initialize eases it from start to end over one second,
 * while Pulse swings it between 1 and 2 on a repeating two-second cycle.
 */
using UnityEngine;

namespace Jaltador;

public sealed class UiTurnMotion : MonoBehaviour
{
    float from, to, started;
    bool pulse;
    public void Initialize(float start, float end, float at)
    {
        from = start; to = end; started = at; Refresh();
    }
    public void Pulse(float at) { pulse = true; started = at; Refresh(); }
    void Update() => Refresh();
    void Refresh()
    {
        float scale = pulse
            ? 1 + (1 - Mathf.Cos((Time.unscaledTime - started) * Mathf.PI)) * .5f
            : Mathf.Lerp(from, to, Mathf.SmoothStep(0, 1, Mathf.Clamp01(Time.unscaledTime - started)));
        transform.localScale = Vector3.one * scale;
    }
}
