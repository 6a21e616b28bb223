using UnityEngine;
using UnityEngine.EventSystems;

namespace Jaltador;

public sealed class InteractionFeedback : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    Vector3 rest;
    bool held;
    public void OnPointerDown(PointerEventData eventData)
    {
        // The scale before the press is kept, so a control drawn at another scale returns to it.
        if (!held) rest = transform.localScale;
        held = true;
        transform.localScale = rest * .96f;
    }
    public void OnPointerUp(PointerEventData eventData)
    {
        if (held) transform.localScale = rest;
        held = false;
    }
}
