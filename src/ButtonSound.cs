using UnityEngine;
using UnityEngine.UI;

namespace Jaltador;

public sealed class ButtonSound : MonoBehaviour
{
    // App adds this after the Button, so it is there by Awake. A disabled button sends no click and
    // so makes no sound.
    void Awake() => GetComponent<Button>().onClick.AddListener(() => GameAudio.Play("click"));
}
