// A stand-in for the Unity engine, not Unity itself: values, sprites, the 2D camera, input and
// PlayerPrefs kept in memory.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;

        public HeaderAttribute(string header) => this.header = header;
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static float Distance(Vector3 a, Vector3 b) =>
            (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f, 1f);
        public static Color yellow => new Color(1f, 0.92f, 0.016f, 1f);
    }

    /// <summary>A placeholder: it has a name and no art.</summary>
    public class Sprite
    {
        public string name;
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool enabled = true;
    }

    /// <summary>An orthographic 2D camera of size 5 at (0, 0, -10), over a 1920×1080 screen.</summary>
    public class Camera
    {
        public static Camera main { get; } = new Camera();

        private const float size = 5f, width = 1920f, height = 1080f, cameraZ = -10f;

        public Vector3 ScreenToWorldPoint(Vector3 position) => new Vector3(
            (position.x - width / 2) / (height / 2) * size,
            (position.y - height / 2) / (height / 2) * size,
            cameraZ + position.z);
    }

    public enum KeyCode
    {
        Space,
        A,
        D
    }

    /// <summary>The host sets the state (SetKey, SetMouse); the scripts read it.</summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> wentDown = new HashSet<KeyCode>();
        private static bool mouseHeld;

        public static Vector3 mousePosition { get; private set; }

        public static bool GetKeyDown(KeyCode key) => wentDown.Contains(key);
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetMouseButton(int button) => button == 0 && mouseHeld;

        /// <summary>Not in Unity: a key goes down or up; GetKeyDown holds until the frame's end.</summary>
        public static void SetKey(KeyCode key, bool down)
        {
            if (!down) held.Remove(key);
            else if (held.Add(key)) wentDown.Add(key);
        }

        /// <summary>Not in Unity: the left button held or not, at a point in screen pixels.</summary>
        public static void SetMouse(bool down, Vector3 position)
        {
            mouseHeld = down;
            mousePosition = position;
        }

        internal static void EndFrame() => wentDown.Clear();

        internal static void Reset()
        {
            held.Clear();
            wentDown.Clear();
            mouseHeld = false;
        }
    }

    /// <summary>Kept in memory for the run.</summary>
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, int> ints = new Dictionary<string, int>();

        public static int GetInt(string key, int defaultValue) => ints.TryGetValue(key, out int value) ? value : defaultValue;
        public static void SetInt(string key, int value) => ints[key] = value;
        public static void Save() { }
        public static void DeleteAll() => ints.Clear();
    }
}
