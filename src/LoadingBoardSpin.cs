using UnityEngine;

namespace Jaltador;

public sealed class LoadingBoardSpin : MonoBehaviour
{
    // One clockwise turn every four seconds. Unscaled time keeps it turning whatever timeScale is.
    void Update() => transform.localRotation = Quaternion.Euler(0, 0, -90 * Time.unscaledTime);
}
