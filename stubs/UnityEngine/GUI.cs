// Stand-in for the engine's immediate-mode GUI (GUI, GUISkin, GUIStyle, GUIContent): controls are
// recorded for the host's screen print, and GUI.Button is true in the frame of a tap inside it.
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUIContent
    {
        internal string text;

        public GUIContent(string text)
        {
            this.text = text;
        }
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
    }

    public class GUIStyleState
    {
        public Color textColor;
        public Texture2D background;
    }

    public class GUIStyle
    {
        public int fontSize;
        public Font font;
        public TextAnchor alignment;
        public GUIStyleState normal = new GUIStyleState();
        public GUIStyleState hover = new GUIStyleState();
        public GUIStyleState onHover = new GUIStyleState();
        public RectOffset padding = new RectOffset();
    }

    public class GUISkin : Object
    {
        public Font font;
        public GUIStyle label = new GUIStyle();
        public GUIStyle button = new GUIStyle();
        private readonly Dictionary<string, GUIStyle> styles = new Dictionary<string, GUIStyle>();

        public GUIStyle GetStyle(string styleName)
        {
            // Only "button" maps to a skin field here, so "label" and any unknown name get a fresh
            // empty style, where Unity finds the built-in and custom styles by name and warns when
            // none matches.
            if (styleName.ToLowerInvariant() == "button") return button;
            GUIStyle s;
            if (!styles.TryGetValue(styleName, out s)) styles[styleName] = s = new GUIStyle();
            return s;
        }
    }

    public static class GUI
    {
        internal class Control
        {
            public string kind, text;
            public Rect rect;

            public override string ToString()
            {
                return kind + " " + rect + " \"" + text + "\"";
            }
        }

        internal static List<Control> drawing = new List<Control>();
        internal static List<Control> lastFrame = new List<Control>();
        private static Vector2? tap, pendingTap;
        private static Rect? focus;
        private static string typed;

        public static GUISkin skin { get; set; } = new GUISkin();
        public static Color backgroundColor { get; set; } = Color.white;
        public static Color color { get; set; } = Color.white;

        internal static void Reset()
        {
            skin = new GUISkin();
            drawing.Clear();
            lastFrame.Clear();
            tap = pendingTap = null;
            focus = null;
            typed = null;
        }

        /// <summary>Text for the text field a tap has focused; false when none has focus.</summary>
        internal static bool Type(string text)
        {
            if (focus == null) return false;
            typed = (typed ?? string.Empty) + text;
            return true;
        }

        internal static void Tap(float x, float y)
        {
            pendingTap = new Vector2(x, y);
        }

        internal static void BeginFrame()
        {
            tap = pendingTap;
            pendingTap = null;
            drawing = new List<Control>();
        }

        internal static void EndFrame()
        {
            lastFrame = drawing;
            tap = null;
        }


        private static bool Hit(Rect position)
        {
            if (tap == null || !position.Contains(tap.Value)) return false;
            tap = null;
            return true;
        }

        private static bool Record(string kind, Rect position, string text)
        {
            drawing.Add(new Control { kind = kind, rect = position, text = text });
            return kind != "textfield" && Hit(position);
        }

        public static bool Button(Rect position, string text)
        {
            return Record("button", position, text);
        }

        public static bool Button(Rect position, string text, GUIStyle style)
        {
            // The style is ignored here, as in the other overloads that take one; Unity draws the
            // control with it.
            return Record("button", position, text);
        }

        public static bool Button(Rect position, Texture image)
        {
            return Record("image-button", position, image.name + " " + image.width + "x" + image.height);
        }

        public static bool Button(Rect position, Texture image, GUIStyle style)
        {
            return Button(position, image);
        }

        public static void Label(Rect position, string text)
        {
            Record("label", position, text);
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
            Record("label", position, text);
        }

        public static void Box(Rect position, string text, GUIStyle style)
        {
            Record("box", position, text);
        }

        /// <summary>A tap inside focuses the field; typed text is added to the focused one.</summary>
        public static string TextField(Rect position, string text)
        {
            if (Hit(position)) focus = position;
            // Focus is matched by rectangle, so fields with the same rectangle share it; Unity
            // tracks keyboard focus by control ID.
            if (typed != null && focus.Equals(position))
            {
                text += typed;
                typed = null;
            }
            Record("textfield", position, text);
            return text;
        }
    }
}
