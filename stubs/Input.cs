// Stand-in for the Unity engine: keyboard, mouse, PlayerInput, legacy Input and the host's input side. Plain holders, written from the game's callers.
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace UnityEngine.InputSystem
{
    // A key or button: down from frame downFrame until frame upFrame (exclusive).
    public class ButtonControl
    {
        private int downFrame = int.MaxValue;
        private int upFrame = int.MaxValue;

        public bool isPressed => downFrame <= Time.frameCount && Time.frameCount < upFrame;

        public bool wasPressedThisFrame => downFrame == Time.frameCount;

        // Set by the host between frames: takes effect in the next frame.
        internal void Set(bool down, int frames = int.MaxValue)
        {
            int next = Time.frameCount + 1;
            bool downNext = downFrame <= next && next < upFrame;
            if (down && !downNext)
            {
                downFrame = next;
                upFrame = frames == int.MaxValue ? int.MaxValue : next + frames;
            }
            else if (!down && downNext)
            {
                upFrame = next;
            }
        }
    }

    public class KeyControl : ButtonControl
    {
    }

    public class Vector2Control
    {
        private Vector2 value;
        private int frame = -1;

        public Vector2 ReadValue()
        {
            return frame == Time.frameCount ? value : Vector2.zero;
        }

        // Set by the host between frames: the value of the next frame only.
        internal void Set(Vector2 v)
        {
            int next = Time.frameCount + 1;
            value = frame == next ? value + v : v;
            frame = next;
        }
    }

    public class Keyboard
    {
        public static Keyboard current { get; internal set; } = new Keyboard();

        internal readonly Dictionary<string, KeyControl> keys = new Dictionary<string, KeyControl>();

        public KeyControl wKey => keys["w"];
        public KeyControl aKey => keys["a"];
        public KeyControl sKey => keys["s"];
        public KeyControl dKey => keys["d"];
        public KeyControl eKey => keys["e"];
        public KeyControl rKey => keys["r"];
        public KeyControl xKey => keys["x"];
        public KeyControl zKey => keys["z"];
        public KeyControl cKey => keys["c"];
        public KeyControl digit1Key => keys["1"];
        public KeyControl digit2Key => keys["2"];
        public KeyControl spaceKey => keys["space"];
        public KeyControl escapeKey => keys["escape"];
        public KeyControl leftShiftKey => keys["leftShift"];
        public KeyControl leftCtrlKey => keys["leftCtrl"];
        public KeyControl leftArrowKey => keys["leftArrow"];
        public KeyControl rightArrowKey => keys["rightArrow"];

        internal Keyboard()
        {
            string[] names = { "w", "a", "s", "d", "e", "r", "x", "z", "c", "1", "2", "space", "escape",
                "leftShift", "leftCtrl", "leftArrow", "rightArrow" };
            foreach (string name in names)
            {
                keys[name] = new KeyControl();
            }
        }
    }

    public class Mouse
    {
        public static Mouse current { get; internal set; } = new Mouse();

        public ButtonControl leftButton { get; } = new ButtonControl();
        public Vector2Control delta { get; } = new Vector2Control();
    }

    public class InputValue
    {
        private readonly object value;

        internal InputValue(object value)
        {
            this.value = value;
        }

        public bool isPressed => value is float f && f >= 0.5f;

        public T Get<T>()
        {
            return value is T t ? t : default(T);
        }
    }

    // Send Messages style: each frame compares keyboard and mouse with the last frame and sends
    // OnMove, OnLook, OnAttack/OnFire, OnInteract, OnNext and OnPrevious to its object's behaviours.
    public class PlayerInput : MonoBehaviour
    {
        private Vector2 lastMove;
        private bool lookActive;
        private bool lastFire;
        private bool lastInteract;
        private bool lastNext;
        private bool lastPrevious;

        private void Update()
        {
            Keyboard kb = Keyboard.current;
            Mouse mouse = Mouse.current;

            float x = (kb.dKey.isPressed || kb.rightArrowKey.isPressed ? 1f : 0f)
                - (kb.aKey.isPressed || kb.leftArrowKey.isPressed ? 1f : 0f);
            float y = (kb.wKey.isPressed ? 1f : 0f) - (kb.sKey.isPressed ? 1f : 0f);
            Vector2 move = new Vector2(x, y).normalized;
            if (move != lastMove)
            {
                lastMove = move;
                gameObject.SendToBehaviours("OnMove", new InputValue(move));
            }

            Vector2 look = mouse.delta.ReadValue();
            if (look != Vector2.zero || lookActive)
            {
                lookActive = look != Vector2.zero;
                gameObject.SendToBehaviours("OnLook", new InputValue(look));
            }

            lastFire = SendButton(mouse.leftButton, lastFire, "OnAttack", "OnFire");
            lastInteract = SendButton(kb.rKey, lastInteract, "OnInteract", null);
            lastNext = SendButton(kb.digit2Key, lastNext, "OnNext", null);
            lastPrevious = SendButton(kb.digit1Key, lastPrevious, "OnPrevious", null);
        }

        private bool SendButton(ButtonControl button, bool last, string message, string message2)
        {
            bool now = button.isPressed;
            if (now != last)
            {
                gameObject.SendToBehaviours(message, new InputValue(now ? 1f : 0f));
                if (message2 != null)
                {
                    gameObject.SendToBehaviours(message2, new InputValue(now ? 1f : 0f));
                }
            }
            return now;
        }
    }
}

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : Behaviour
    {
    }
}

namespace UnityEngine
{
    public enum KeyCode { C = 99, X = 120, Z = 122 }

    // Legacy input, reading the same keyboard as the Input System.
    public static class Input
    {
        public static bool GetKeyDown(KeyCode key)
        {
            Keyboard kb = Keyboard.current;
            switch (key)
            {
                case KeyCode.C: return kb.cKey.wasPressedThisFrame;
                case KeyCode.X: return kb.xKey.wasPressedThisFrame;
                case KeyCode.Z: return kb.zKey.wasPressedThisFrame;
                default: return false;
            }
        }
    }

    internal static class InputState
    {
        // The frame in which the host's click reaches the UI (EventSystem.IsPointerOverGameObject).
        internal static int uiClickFrame = -1;

        internal static void Reset()
        {
            Keyboard.current = new Keyboard();
            Mouse.current = new Mouse();
            uiClickFrame = -1;
        }
    }

    // The host's input side: keys, mouse button, mouse delta and clicks on Buttons, each for the next frame.
    public static partial class Host
    {
        // Keys by Input System name: w a s d e r space escape leftShift leftCtrl leftArrow rightArrow x z c 1 2.
        public static bool SetKey(string key, bool down)
        {
            KeyControl control;
            if (key == null || !Keyboard.current.keys.TryGetValue(key, out control))
            {
                return false;
            }
            control.Set(down);
            return true;
        }

        public static void SetMouseButton(bool down)
        {
            Mouse.current.leftButton.Set(down);
        }

        public static void SetMouseDelta(float dx, float dy)
        {
            Mouse.current.delta.Set(new Vector2(dx, dy));
        }

        // Clicks the enabled, interactable Button on the active object of that name: one frame runs
        // with the pointer over the UI and the left button down, then onClick runs on the release.
        public static bool Click(string objectName)
        {
            Button button = null;
            foreach (GameObject go in GameObject.All)
            {
                if (go.name != objectName || !go.activeInHierarchy)
                {
                    continue;
                }
                Button b = go.GetComponent<Button>();
                if (b != null && b.isActiveAndEnabled && b.interactable)
                {
                    button = b;
                    break;
                }
            }
            if (button == null)
            {
                return false;
            }
            InputState.uiClickFrame = Time.frameCount + 1;
            Mouse.current.leftButton.Set(true, 1);
            Step();
            button.onClick.Invoke();
            return true;
        }
    }
}
