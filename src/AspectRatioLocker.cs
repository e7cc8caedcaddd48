using UnityEngine;

/// <summary>
/// Locks the window aspect ratio to a target width:height ratio when the user resizes the window.
/// Attach to a single scene GameObject.
/// </summary>
public class AspectRatioLocker : MonoBehaviour
{
    public float targetAspect = 0.5f;

    private void Awake()
    {
    }

    private void Update()
    {
        // Zero or negative ratios would give a zero or negative width, so the lock is skipped.
        if (targetAspect <= 0f)
        {
            return;
        }

        int height = Screen.height;
        if (height <= 0)
        {
            return;
        }

        // Height is kept and width derived from it, e.g. 1000 high at 0.5 gives 500 wide.
        int width = Mathf.RoundToInt(height * targetAspect);
        // Resolution is only set when it differs, so this does not call SetResolution every frame.
        if (Screen.width != width)
        {
            Screen.SetResolution(width, height, false);
        }
    }
}
