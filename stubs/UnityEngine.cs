// Stand-in for the game engine (UnityEngine): plain types with the members the plug-in calls,
// and a frame loop (Engine) that the host drives with simulated time.
using System;
using System.Collections.Generic;
using System.Reflection;
using Il2CppInterop.Runtime.InteropTypes;

namespace UnityEngine
{
    public class Object : Il2CppObjectBase
    {
        internal static readonly List<Object> Live = new();
        public string name;
        public Object() { Live.Add(this); }
        /// <summary>
        /// Only drops the object from the live list at once; Unity defers destruction to the end of
        /// the frame and also destroys the object itself.
        /// </summary>
        public static void Destroy(Object obj) => Live.Remove(obj);
    }

    public class ScriptableObject : Object { }

    public class GameObject : Object
    {
        public Transform transform = new();
        public GameObject(string name) { this.name = name; }
    }

    public class Transform
    {
        public Vector3 position;
        public Quaternion rotation;
    }

    public class Component : Object
    {
        GameObject go;
        /// <summary>
        /// Any component, even one made with new, gets its own GameObject on first use; Unity does
        /// not allow a MonoBehaviour made with new and attaches components only through
        /// AddComponent.
        /// </summary>
        public GameObject gameObject => go ??= new GameObject(GetType().Name);
        public Transform transform => gameObject.transform;
    }

    public class MonoBehaviour : Component
    {
        public MonoBehaviour() { }
        public MonoBehaviour(IntPtr ptr) { }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => default;
        public static float Distance(Vector3 a, Vector3 b)
            => MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
        /// <summary>
        /// Exact comparison of each axis here, while Unity's operator counts vectors that are only
        /// approximately equal as equal.
        /// </summary>
        public static bool operator ==(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object o) => o is Vector3 v && v == this;
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
    }

    public struct Quaternion { }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public static class Mathf
    {
        public static int RoundToInt(float f) => (int)MathF.Round(f);
    }

    public static class Screen
    {
        public static int width = 1920, height = 1080;
    }

    public static class Time
    {
        public static float unscaledTime, deltaTime;
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Comma, Minus, Period, Slash,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow, PageUp, PageDown,
        RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0, Mouse1, Mouse2,
        JoystickButton0, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4,
        JoystickButton5, JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9
    }

    // Keys are down for the frame the host presses them.
    public static class Input
    {
        internal static readonly HashSet<KeyCode> Down = new();
        public static bool GetKey(KeyCode key) => Down.Contains(key);
        /// <summary>
        /// Same as GetKey here, since keys are held for one frame only; in Unity GetKey stays true
        /// while a key is held and GetKeyDown only on the frame it goes down.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) => Down.Contains(key);
    }

    public class Texture2D : Object
    {
        public Texture2D(int width, int height) { }
        /// <summary>
        /// Stores nothing here; in Unity SetPixel and Apply change the texture's pixels.
        /// </summary>
        public void SetPixel(int x, int y, Color color) { }
        public void Apply() { }
    }

    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor;
    }

    public class GUIStyle
    {
        public GUIStyleState normal = new();
        public int fontSize;
        /// <summary>
        /// A fixed estimate of half the font size per character, where Unity measures the text with
        /// the style's font.
        /// </summary>
        public Vector2 CalcSize(GUIContent content) => new(content.text.Length * fontSize * 0.5f, fontSize);
    }

    public class GUIContent
    {
        public static readonly GUIContent none = new("");
        public string text;
        public GUIContent(string text) { this.text = text; }
    }

    // What is drawn is not rendered: a label's text is printed each time it changes.
    public static class GUI
    {
        internal static string shown, drawn;
        /// <summary>
        /// Draws and prints nothing, so only labels appear in the output.
        /// </summary>
        public static void Box(Rect position, GUIContent content, GUIStyle style) { }
        public static void Label(Rect position, string text, GUIStyle style)
        {
            drawn = text;
            if (text != shown) Engine.Print("[Screen] " + text);
        }
    }

    public static class Resources
    {
        public static Object[] FindObjectsOfTypeAll(Type type) => Object.Live.FindAll(type.IsInstanceOfType).ToArray();
    }

    // The engine's frame loop: the game's own update, then each component's Update, then OnGUI.
    public static class Engine
    {
        public const float FrameSeconds = 1f / 60f;
        public static Action<string> Output = Console.WriteLine;
        public static Action GameUpdate;
        static readonly List<(Action update, Action gui)> components = new();

        public static void Print(string line) => Output(line);

        public static T AddComponent<T>() where T : MonoBehaviour
        {
            var c = (T)Activator.CreateInstance(typeof(T), IntPtr.Zero);
            components.Add((Find(c, "Update"), Find(c, "OnGUI")));
            return c;
        }

        static Action Find(object c, string name)
        {
            var m = c.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return m == null ? null : (Action)m.CreateDelegate(typeof(Action), c);
        }

        public static void Frame(params KeyCode[] keys)
        {
            Input.Down.Clear();
            Input.Down.UnionWith(keys);
            Time.deltaTime = FrameSeconds;
            Time.unscaledTime += FrameSeconds;
            GameUpdate?.Invoke();
            foreach (var c in components.ToArray()) c.update?.Invoke();
            GUI.drawn = null;
            foreach (var c in components.ToArray()) c.gui?.Invoke();
            GUI.shown = GUI.drawn;
            Input.Down.Clear();
        }

        public static void Run(float seconds)
        {
            for (int i = (int)MathF.Round(seconds / FrameSeconds); i > 0; i--) Frame();
        }
    }
}
