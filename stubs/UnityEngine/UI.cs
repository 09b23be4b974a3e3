// Stand-in for the engine's UI (UnityEngine.UI Image, Text, Button; Canvas, RectTransform,
// RectTransformUtility) and the host's screen print and taps.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        internal void Invoke()
        {
            foreach (UnityAction a in listeners.ToArray()) a();
        }
    }
}

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
    }

    public class RectTransform : Component
    {
        public Vector2 sizeDelta { get; set; }
    }

    public static class RectTransformUtility
    {
        /// <summary>A screen point in the rectangle's local space: with no canvas scaling here, the
        /// point less the rectangle's position.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 p = rect.transform.position;
            localPoint = new Vector2(screenPoint.x - p.x, screenPoint.y - p.y);
            return true;
        }
    }

    public static partial class Engine
    {
        /// <summary>What the screen shows: the GUI controls drawn in the last frame, the enabled
        /// UI texts and buttons, and the visible renderers with their colour.</summary>
        public static string[] DescribeScreen()
        {
            List<string> lines = new List<string> { "screen " + Screen.width + "x" + Screen.height };
            lines.AddRange(GUI.lastFrame.Select(c => "gui " + c));
            foreach (GameObject go in objects.Where(o => !o.destroyed && o.activeInHierarchy))
            {
                foreach (Text t in go.components.OfType<Text>().Where(t => t.enabled))
                    lines.Add("ui-text " + go.name + " \"" + t.text + "\" " + t.color);
                foreach (UI.Button b in go.components.OfType<UI.Button>().Where(b => b.enabled))
                {
                    Image img = go.GetComponent<Image>();
                    if (img == null || img.enabled) lines.Add("ui-button " + go.name);
                }
                foreach (Renderer r in go.components.OfType<Renderer>().Where(r => r.enabled))
                    lines.Add("renderer " + go.name + " " + r.material.color + " at " + go.transform.position
                        + " rot " + go.transform.rotation.eulerAngles + " scale " + go.transform.localScale);
            }
            return lines.ToArray();
        }

        /// <summary>Typed text: to the open on-screen keyboard, else to the focused text field.
        /// False when neither takes it.</summary>
        public static bool Type(string text)
        {
            TouchScreenKeyboard k = TouchScreenKeyboard.current;
            if (k != null && k.active && !k.done && !k.wasCanceled)
            {
                k.text += text;
                return true;
            }
            return GUI.Type(text);
        }

        /// <summary>A tap at a screen point, seen by the GUI in the next frame.</summary>
        public static void Tap(float x, float y)
        {
            GUI.Tap(x, y);
        }

        /// <summary>A tap on a UI button by its object's name, or else on the centre of the GUI
        /// control drawn last frame with that label (or, failing that, one whose label holds it).
        /// False when there is neither.</summary>
        public static bool Tap(string target)
        {
            GameObject go = GameObject.Find(target);
            UI.Button b = go == null ? null : go.GetComponent<UI.Button>();
            if (b != null && b.enabled)
            {
                b.onClick.Invoke();
                return true;
            }
            GUI.Control c = GUI.lastFrame.LastOrDefault(k => k.text == target) ?? GUI.lastFrame.LastOrDefault(k => k.text.Contains(target));
            if (c == null) return false;
            GUI.Tap(c.rect.x + c.rect.width / 2, c.rect.y + c.rect.height / 2);
            return true;
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;

        internal override void Attached()
        {
            if (gameObject.GetComponent<RectTransform>() == null) gameObject.AddComponent<RectTransform>();
        }
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class Text : Graphic
    {
        public string text { get; set; } = string.Empty;
        public Font font { get; set; }
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
    }

    public class Button : Behaviour
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }
}
