using UnityEngine;

/// <summary>
/// Keeps a RectTransform aligned to the device safe area (notches, cutouts).
/// Attach to the root canvas container or panels that need to avoid screen obstructions.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class SafeAreaFitter : MonoBehaviour
{
    private Rect _applied = Rect.zero;

    private void OnEnable()
    {
        Apply();
    }

    private void Update()
    {
        // Polled each frame because rotation or window changes can move the safe area without
        // notice.
        if (Screen.safeArea != _applied)
        {
            Apply();
        }
    }

    private void Apply()
    {
        // Guards the divisions below against a zero screen size.
        if (Screen.width <= 0 || Screen.height <= 0)
        {
            return;
        }

        var rt = (RectTransform)transform;

        Rect area = Screen.safeArea;
        Vector2 min = area.position;
        Vector2 max = area.position + area.size;

        // Anchors use 0 to 1 fractions of the screen, e.g. a safe area starting at x 40 on a 400
        // wide screen gives 0.1.
        min.x /= Screen.width;
        min.y /= Screen.height;
        max.x /= Screen.width;
        max.y /= Screen.height;

        rt.anchorMin = min;
        rt.anchorMax = max;
        // Zero offsets make the rect match the anchors exactly, with no pixel margin.
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;

        _applied = area;
    }
}
