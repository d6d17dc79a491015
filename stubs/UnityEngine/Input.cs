// Stand-in for Unity's UnityEngine.Input and KeyCode (engine stand-in): pointer and keys driven by the host through Engine.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Space = 32,
        F = 102,
        Y = 121,
        Keypad0 = 256,
        Keypad1 = 257,
        Keypad2 = 258,
        Keypad3 = 259,
        Keypad4 = 260,
        Keypad5 = 261,
        Keypad6 = 262,
        Keypad7 = 263,
        Keypad8 = 264,
        Keypad9 = 265,
        RightControl = 305,
        LeftControl = 306,
        LeftAlt = 308
    }

    public static class Input
    {
        internal static Vector2 pointer;
        internal static bool buttonHeld;
        internal static bool buttonDown;
        internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();

        public static bool multiTouchEnabled { get; set; }

        public static Vector3 mousePosition
        {
            get { return new Vector3(pointer.x, pointer.y, 0f); }
        }

        public static bool GetMouseButtonDown(int button)
        {
            return button == 0 && buttonDown;
        }

        public static bool GetKey(KeyCode key)
        {
            return keys.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return keys.Contains(key);
        }

        internal static void Clear()
        {
            pointer = new Vector2(0f, 0f);
            buttonHeld = buttonDown = false;
            keys.Clear();
            multiTouchEnabled = false;
        }
    }
}
