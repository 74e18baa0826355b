// Stand-in for Unity's Input System (UnityEngine.InputSystem): the keyboard's arrow keys. A key
// is pressed for a frame by setting its wasPressedThisFrame, and released by clearing it.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class Keyboard
    {
        public static Keyboard current = new Keyboard();
        public KeyControl upArrowKey = new KeyControl(), downArrowKey = new KeyControl();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class KeyControl { public bool wasPressedThisFrame; }
}
