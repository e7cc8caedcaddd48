// Stand-in for the Unity Input System: Keyboard.current and its W/A/S/D keys. The host presses a
// key for one frame. UnityEngine.InputSystem.UI only has to exist for SettingsManager's using.
namespace UnityEngine.InputSystem
{
    public class KeyControl
    {
        private int _pressedFrame = -1;

        public bool wasPressedThisFrame => _pressedFrame == Time.frameCount;

        /// <summary>Host side: the key goes down during the next frame.</summary>
        public void Press() => _pressedFrame = Time.frameCount + 1;
    }

    public class Keyboard
    {
        public static Keyboard current { get; } = new Keyboard();

        public KeyControl wKey { get; } = new KeyControl();
        public KeyControl aKey { get; } = new KeyControl();
        public KeyControl sKey { get; } = new KeyControl();
        public KeyControl dKey { get; } = new KeyControl();
    }
}

namespace UnityEngine.InputSystem.UI
{
    /// <summary>The UI input module; here only its namespace is used.</summary>
    public class InputSystemUIInputModule : MonoBehaviour { }
}
