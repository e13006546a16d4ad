// Stand-in for the Unity engine: UI, TextMeshPro and EventSystem components. Plain holders, written from the game's callers.
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>
    /// Holds UI, text and event-system settings as plain fields, and canvas and graphic components
    /// give their object a RectTransform when added.
    /// </summary>
    public enum RenderMode { ScreenSpaceOverlay, WorldSpace }

    public enum TextAnchor { UpperLeft, MiddleCenter = 4 }

    public enum FontStyle { Normal, Bold }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
        public int sortingOrder;

        internal override void OnAdded()
        {
            gameObject.EnsureRectTransform();
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }

    public class CanvasRenderer : Component
    {
    }
}

namespace UnityEngine.UI
{
    /// <summary>
    /// This stub only stores these values, while Unity's CanvasScaler rescales the canvas from
    /// them.
    /// </summary>
    public class CanvasScaler : Behaviour
    {
        public enum ScaleMode { ScaleWithScreenSize }

        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution = new Vector2(800f, 600f);
        public float matchWidthOrHeight;
    }

    public class GraphicRaycaster : Behaviour
    {
    }

    // Image, Text and TextMeshProUGUI: a colour and a raycast flag, on an object with a RectTransform.
    public abstract class Graphic : Behaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;

        public RectTransform rectTransform => (RectTransform)transform;

        internal override void OnAdded()
        {
            gameObject.EnsureRectTransform();
        }
    }

    public class Image : Graphic
    {
        public enum Type { Filled }

        public enum FillMethod { Horizontal, Radial360 }

        public Sprite sprite;
        public Type type;
        public FillMethod fillMethod = FillMethod.Radial360;
        public bool preserveAspect;
        private float fill = 1f;

        public float fillAmount
        {
            get { return fill; }
            set { fill = Mathf.Clamp01(value); }
        }
    }

    public class Text : Graphic
    {
        public string text = "";
        public Font font;
        public int fontSize = 14;
        public TextAnchor alignment = TextAnchor.UpperLeft;
        public FontStyle fontStyle = FontStyle.Normal;
    }

    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;
        public Color selectedColor;
        public Color disabledColor;
    }

    /// <summary>
    /// This class only holds data and never invokes onClick itself, while Unity's Button invokes it
    /// on a pointer click.
    /// </summary>
    public class Button : Behaviour
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        public bool interactable = true;
        public ColorBlock colors = new ColorBlock
        {
            normalColor = Color.white,
            highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
            pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f),
            selectedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
            disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f),
        };
    }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.UI;

    [System.Flags]
    public enum FontStyles { Normal = 0, Bold = 1 }

    public enum TextAlignmentOptions { TopLeft = 257, Center = 514, BottomRight = 1028 }

    public class TextMeshProUGUI : Graphic
    {
        public string text = "";
        public float fontSize = 36f;
        public FontStyles fontStyle = FontStyles.Normal;
        public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
        public bool enableWordWrapping = true;
        public float outlineWidth;
        public Color outlineColor = Color.black;
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour
    {
        // The last enabled live EventSystem, else any live one.
        public static EventSystem current
        {
            get
            {
                EventSystem any = null;
                EventSystem enabledOne = null;
                foreach (GameObject go in GameObject.All)
                {
                    EventSystem es = go.GetComponent<EventSystem>();
                    if (es == null)
                    {
                        continue;
                    }
                    if (any == null)
                    {
                        any = es;
                    }
                    if (es.isActiveAndEnabled)
                    {
                        enabledOne = es;
                    }
                }
                return enabledOne != null ? enabledOne : any;
            }
        }

        // True only in the frame in which the host clicked a UI object.
        public bool IsPointerOverGameObject()
        {
            return InputState.uiClickFrame == Time.frameCount;
        }
    }
}
