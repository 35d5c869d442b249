// Stand-in for the Unity engine (namespace UnityEngine): only the members the plug-in and its host
// use. Not the engine: no scene, no rendering, no physics; the host sets input, screen and time.
using System.Collections.Generic;
using Numerics = System.Numerics;

namespace UnityEngine
{
    public class Object
    {
        // The plug-in tests objects with `if (obj)` and `obj ? a : b`.
        public static implicit operator bool(Object exists) => exists is not null;
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();
        public Transform transform { get; } = new Transform();

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component => (T)components.Find(c => c is T);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class BoxCollider : Component
    {
        public Vector3 size;
    }

    public class Transform
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
    }

    /// <summary>Left-handed like the engine: x right, y up, z forward.</summary>
    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public static Vector3 right => new Vector3(1, 0, 0);

        public float magnitude => ToNumerics().Length();
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

        /// <summary>Degrees from one to the other, positive when turning from forward toward right about up.</summary>
        public static float SignedAngle(Vector3 from, Vector3 to, Vector3 axis)
        {
            // A zero vector has no direction: no angle to it.
            if (from.magnitude < 1e-5f || to.magnitude < 1e-5f)
                return 0f;
            Numerics.Vector3 a = Numerics.Vector3.Normalize(from.ToNumerics());
            Numerics.Vector3 b = Numerics.Vector3.Normalize(to.ToNumerics());
            float angle = System.MathF.Acos(System.Math.Clamp(Numerics.Vector3.Dot(a, b), -1f, 1f)) * 180f / System.MathF.PI;
            return Numerics.Vector3.Dot(axis.ToNumerics(), Numerics.Vector3.Cross(a, b)) < 0 ? -angle : angle;
        }

        internal Numerics.Vector3 ToNumerics() => new Numerics.Vector3(x, y, z);
        internal static Vector3 From(Numerics.Vector3 v) => new Vector3(v.X, v.Y, v.Z);
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion
    {
        private Numerics.Quaternion q;

        private Quaternion(Numerics.Quaternion q) => this.q = q;

        public static Quaternion identity => new Quaternion(Numerics.Quaternion.Identity);

        public static Quaternion AngleAxis(float degrees, Vector3 axis) =>
            new Quaternion(Numerics.Quaternion.CreateFromAxisAngle(Numerics.Vector3.Normalize(axis.ToNumerics()), degrees * System.MathF.PI / 180f));

        /// <summary>The rotation whose forward is the given one and whose up leans toward the given up.</summary>
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            Numerics.Vector3 f = Numerics.Vector3.Normalize(forward.ToNumerics());
            Numerics.Vector3 r = Numerics.Vector3.Normalize(Numerics.Vector3.Cross(upwards.ToNumerics(), f));
            Numerics.Vector3 u = Numerics.Vector3.Cross(f, r);
            // Rows are the images of x, y and z, as System.Numerics reads a rotation matrix.
            var m = new Numerics.Matrix4x4(r.X, r.Y, r.Z, 0, u.X, u.Y, u.Z, 0, f.X, f.Y, f.Z, 0, 0, 0, 0, 1);
            return new Quaternion(Numerics.Quaternion.Normalize(Numerics.Quaternion.CreateFromRotationMatrix(m)));
        }

        public static float Angle(Quaternion a, Quaternion b)
        {
            float dot = System.Math.Min(System.Math.Abs(Numerics.Quaternion.Dot(a.q, b.q)), 1f);
            return 2f * System.MathF.Acos(dot) * 180f / System.MathF.PI;
        }

        public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta)
        {
            float angle = Angle(from, to);
            return angle <= maxDegreesDelta ? to : new Quaternion(Numerics.Quaternion.Slerp(from.q, to.q, maxDegreesDelta / angle));
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(Numerics.Quaternion.Concatenate(b.q, a.q));
        public static Vector3 operator *(Quaternion rotation, Vector3 v) => Vector3.From(Numerics.Vector3.Transform(v.ToNumerics(), rotation.q));
    }

    public enum KeyCode
    {
        C,
        LeftShift,
        LeftControl,
        Mouse3
    }

    /// <summary>Keys and mouse as the host sets them for the current frame.</summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> released = new HashSet<KeyCode>();

        public static Vector3 mousePosition;

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyUp(KeyCode key) => released.Contains(key);

        // Host side: a key goes down, or comes up and reads as released until EndFrame.
        public static void Press(KeyCode key) => held.Add(key);

        public static void Release(KeyCode key)
        {
            held.Remove(key);
            released.Add(key);
        }

        public static void EndFrame() => released.Clear();
    }

    public static class Screen
    {
        public static int width = 1920;
        public static int height = 1080;
    }

    public static class Time
    {
        public static float fixedDeltaTime = 0.02f;
    }
}
