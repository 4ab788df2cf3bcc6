// Stand-in for the Unity engine (UnityEngine): math on System.Numerics, time, input, settings,
// downloads and the plain components the game's scripts use.
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
        public static Vector3 zero => default;
        public static Vector3 forward => new(0, 0, 1);
        public static Vector3 right => new(1, 0, 0);
        public static implicit operator System.Numerics.Vector3(Vector3 v) => new(v.x, v.y, v.z);
        public static implicit operator Vector3(System.Numerics.Vector3 v) => new(v.X, v.Y, v.Z);
        public static Vector3 operator +(Vector3 a, Vector3 b) => System.Numerics.Vector3.Add(a, b);
        public static Vector3 operator -(Vector3 a, Vector3 b) => System.Numerics.Vector3.Subtract(a, b);
        public static Vector3 operator *(Vector3 a, float d) => System.Numerics.Vector3.Multiply(a, d);
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => System.Numerics.Vector3.Lerp(a, b, Mathf.Clamp(t, 0, 1));
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion
    {
        readonly System.Numerics.Quaternion q;
        Quaternion(System.Numerics.Quaternion q) { this.q = q; }
        public static Quaternion identity => new(System.Numerics.Quaternion.Identity);
        /// <summary>Degrees about z, then x, then y.</summary>
        public static Quaternion Euler(float x, float y, float z) =>
            new(System.Numerics.Quaternion.CreateFromYawPitchRoll(y * Mathf.Deg2Rad, x * Mathf.Deg2Rad, z * Mathf.Deg2Rad));
        public static Quaternion Lerp(Quaternion a, Quaternion b, float t) => new(System.Numerics.Quaternion.Lerp(a.q, b.q, Mathf.Clamp(t, 0, 1)));
        internal static Quaternion Inverse(Quaternion r) => new(System.Numerics.Quaternion.Inverse(r.q));
        public static Quaternion operator *(Quaternion a, Quaternion b) => new(a.q * b.q);
        public static Vector3 operator *(Quaternion r, Vector3 v) => System.Numerics.Vector3.Transform(v, r.q);
    }

    public static class Mathf
    {
        public const float Deg2Rad = MathF.PI / 180f, Rad2Deg = 180f / MathF.PI;
        public static float Abs(float f) => MathF.Abs(f);
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0, 1);
    }

    public static class Random
    {
        static readonly System.Random random = new();
        /// <summary>
        /// NextDouble never reaches 1, so maxInclusive is never returned, unlike Unity's float
        /// Range, which can return the maximum.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)random.NextDouble() * (maxInclusive - minInclusive);
    }

    public struct Color
    {
        public float r, g, b;
        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        internal static int frameCount;
    }

    public enum KeyCode { A, D, S, W, Q, Space, LeftShift }

    /// <summary>The host holds keys, presses keys and mouse buttons for one frame, and moves the mouse.</summary>
    public static class Input
    {
        public static readonly HashSet<KeyCode> held = new();
        static readonly HashSet<KeyCode> pressed = new();
        static readonly HashSet<int> clicked = new();
        public static float mouseX, mouseY;

        public static void Press(KeyCode key) => pressed.Add(key);
        public static void Click(int button) => clicked.Add(button);
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKey(string name) => GetKey(Enum.Parse<KeyCode>(name, true));
        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
        public static bool GetKeyDown(string name) => GetKeyDown(Enum.Parse<KeyCode>(name, true));
        public static bool GetMouseButtonDown(int button) => clicked.Contains(button);
        /// <summary>
        /// Only Jump, mapped to Space, is known here; any other name gives false, whereas Unity
        /// throws for a button that is not set up.
        /// </summary>
        public static bool GetButton(string buttonName) => buttonName == "Jump" && GetKey(KeyCode.Space);
        public static float GetAxisRaw(string axisName) => GetAxis(axisName);
        /// <summary>
        /// Gives the raw value with no smoothing, so GetAxis equals GetAxisRaw. An unknown axis
        /// gives 0 here, while Unity throws.
        /// </summary>
        public static float GetAxis(string axisName) => axisName switch
        {
            "Horizontal" => Axis(KeyCode.D, KeyCode.A),
            "Vertical" => Axis(KeyCode.W, KeyCode.S),
            "Mouse X" => mouseX,
            "Mouse Y" => mouseY,
            _ => 0,
        };
        static float Axis(KeyCode plus, KeyCode minus) => (GetKey(plus) ? 1 : 0) - (GetKey(minus) ? 1 : 0);

        internal static void EndFrame()
        {
            pressed.Clear();
            clicked.Clear();
            mouseX = mouseY = 0;
        }
    }

    public static class Application
    {
        internal static bool quit;
        public static void Quit() => quit = true;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public static class QualitySettings
    {
        static int level;
        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => level = index;
    }

    public static class Debug
    {
        public static void LogError(object message) => Console.Error.WriteLine(message);
        public static void LogException(Exception exception) => Console.Error.WriteLine(exception);
    }

    /// <summary>A real HTTP GET; the download ends before the constructor returns, so the frame waits for it.</summary>
    public class WWW
    {
        static readonly HttpClient client = new();
        /// <summary>The body; empty when the download failed.</summary>
        public readonly string text;
        public WWW(string url)
        {
            try
            {
                text = client.GetStringAsync(url).Result;
            }
            catch (AggregateException)
            {
                text = "";
            }
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class SerializeField : Attribute { }
    public class HideInInspector : Attribute { }
    public class RequireComponent : Attribute
    {
        public RequireComponent(Type requiredComponent) { }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float depth;
        /// <summary>The enabled camera on an active object tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (var g in Host.objects)
                    if (g.tag == "MainCamera" && g.activeInHierarchy && g.GetComponent<Camera>() is { enabled: true } c) return c;
                return null;
            }
        }
    }

    public class AudioListener : Behaviour { }
    public class Light : Behaviour { public Color color; }
    public class RuntimeAnimatorController : Object { }
    public class Sprite : Object { }
    public class SpriteRenderer : Component { public Sprite sprite; }
    public class Collider : Behaviour { }
    public class CapsuleCollider : Collider { }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new();
        public RuntimeAnimatorController runtimeAnimatorController;
        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.GetValueOrDefault(name);
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool mute;
        public int timeSamples;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Only sets a flag: timeSamples never advances, whereas in Unity it moves forward while
        /// the source plays.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class AudioClip : Object
    {
        readonly float[] samples;
        public AudioClip(float[] samples) { this.samples = samples; }
        /// <summary>Copies from the offset on, wrapping at the end.</summary>
        public bool GetData(float[] data, int offsetSamples)
        {
            for (int i = 0; i < data.Length; i++) data[i] = samples[(offsetSamples + i) % samples.Length];
            return true;
        }
    }

    /// <summary>Mass 1; the loop moves it by its velocity unless kinematic. No gravity, no collisions.</summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool isKinematic;
        /// <summary>One fixed step of 0.02 s.</summary>
        public void AddForce(Vector3 force) => velocity += force * 0.02f;
    }

    /// <summary>isGrounded is set by the host, as there is no collision world here.</summary>
    public class CharacterController : Collider
    {
        public bool isGrounded;
        public Vector3 velocity { get; private set; }
        public void Move(Vector3 motion)
        {
            transform.position += motion;
            velocity = motion * (1 / Time.deltaTime);
        }
    }
}

namespace UnityEngine.UI
{
    /// <summary>Marks the namespace that PlayerController names; nothing in it is used.</summary>
    internal static class Namespace { }
}
