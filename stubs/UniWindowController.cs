// Stand-in for Kirurobo's UniWindowController, the transparent desktop window library: it keeps
// isTopmost and alphaValue, and the host shows both.
using UnityEngine;

namespace Kirurobo
{
    public class UniWindowController : MonoBehaviour
    {
        public bool isTopmost;
        public float alphaValue = 1f;
    }
}
