// Stand-in for the engine's assets, screen and device services: Resources, Screen, PlayerPrefs,
// Application, Handheld, Input, TouchScreenKeyboard, Font, Material, Texture2D, Sprite, Camera,
// Renderer, MeshRenderer, Collider. Device requests are written on the log.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum ScreenOrientation
    {
        Portrait = 1,
        AutoRotation = 5
    }

    public enum TextAnchor
    {
        UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight
    }

    public static class Screen
    {
        /// <summary>Set by the host (setting STANDIN_SCREEN, WxH).</summary>
        public static int width = 720;
        public static int height = 1280;
        /// <summary>
        /// Setting orientation only stores the value here; in Unity it turns the display.
        /// </summary>
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live in memory only and are lost when the process ends, unlike Unity's
        /// PlayerPrefs, which persist on the device.
        /// </summary>
        private static readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public static bool HasKey(string key)
        {
            return values.ContainsKey(key);
        }

        public static void SetString(string key, string value)
        {
            values[key] = value;
        }
    }

    public static class Application
    {
        public static void OpenURL(string url)
        {
            Debug.Log("[device] OpenURL " + url);
        }
    }

    public static class Handheld
    {
        public static void Vibrate()
        {
            Debug.Log("[device] Vibrate");
        }
    }

    public static class Input
    {
        /// <summary>The device's last reading, set by the host.</summary>
        public static Vector3 acceleration { get; set; }
    }

    public enum TouchScreenKeyboardType
    {
        Default
    }

    public class TouchScreenKeyboard
    {
        /// <summary>The keyboard last opened, for the host to type into.</summary>
        public static TouchScreenKeyboard current;

        private bool shown;
        public bool active
        {
            get { return shown; }
            set { if (value != shown) Debug.Log("[device] keyboard " + (value ? "shown" : "hidden")); shown = value; }
        }
        public string text { get; set; } = string.Empty;
        public bool done { get; set; }
        public bool wasCanceled { get; set; }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection,
            bool multiline, bool secure, bool alert, string textPlaceholder)
        {
            Debug.Log("[device] keyboard opened: " + textPlaceholder);
            // The keyboard type and flags are ignored and active stays false after Open, whereas
            // Unity shows the keyboard and reports it active.
            current = new TouchScreenKeyboard { text = text };
            return current;
        }
    }

    public class Font : Object
    {
    }

    public class Material : Object
    {
        public Color color { get; set; } = Color.white;
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        internal Color[] pixels;

        public Texture2D(int width, int height)
        {
            Reinitialize(width, height, new Color[width * height]);
        }

        internal void Reinitialize(int w, int h, Color[] newPixels)
        {
            width = w;
            height = h;
            pixels = newPixels;
        }

        public void SetPixels(Color[] colors)
        {
            // An array of another length copies only what fits and raises no error, where Unity
            // reports an error for an array too short for the texture.
            Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length));
        }

        /// <summary>
        /// Apply does nothing here; in Unity it uploads the set pixels to the GPU.
        /// </summary>
        public void Apply()
        {
        }
    }

    public class Sprite : Object
    {
    }

    public class Camera : Behaviour
    {
    }

    public class Renderer : Component
    {
        private Material own;

        public bool enabled { get; set; } = true;

        /// <summary>This renderer's own material, made on first use.</summary>
        public Material material
        {
            // The first read makes a new white material, where Unity clones the renderer's shared
            // material.
            get { return own ?? (own = new Material()); }
            set { own = value; }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    /// <summary>
    /// Loads from the Resources folder next to the build: a .prefab text names one component type
    /// a line, with the property values its clones start from (e.g. volume=0); .guiskin, .ttf,
    /// .mat and .png files are placeholders of their asset type.
    /// </summary>
    public static class Resources
    {
        private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        public static Object Load(string path)
        {
            lock (loaded)
            {
                Object asset;
                if (loaded.TryGetValue(path, out asset)) return asset;
                string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
                string file = Directory.Exists(dir)
                    ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault()
                    : null;
                asset = file == null ? null : Read(file);
                if (asset != null) asset.name = Path.GetFileName(path);
                loaded[path] = asset;
                return asset;
            }
        }

        private static Object Read(string file)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".prefab":
                    GameObject prefab = new GameObject(Path.GetFileNameWithoutExtension(file), true);
                    foreach (string line in File.ReadAllLines(file))
                    {
                        string[] words = line.Trim().Split(' ');
                        if (words[0].Length == 0 || words[0].StartsWith("#")) continue;
                        prefab.AddComponent(FindType(words[0])).settings = words.Skip(1).ToArray();
                    }
                    return prefab;
                case ".guiskin":
                    return new GUISkin();
                case ".ttf":
                    return new Font();
                case ".mat":
                    return new Material();
                default:
                    return null;
            }
        }

        internal static Type FindType(string typeName)
        {
            Type t = Type.GetType("UnityEngine." + typeName) ?? Type.GetType(typeName + ",Assembly-CSharp");
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (t != null) break;
                t = a.GetType(typeName);
            }
            if (t == null) throw new TypeLoadException("no component type " + typeName);
            return t;
        }
    }
}
