// Stand-in for the Unity engine, which is not rebuilt: the members that the scripts call, a Transform
// hierarchy, and the player loop (Engine.RunFrame). System.Numerics does the math.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using N = System.Numerics;

namespace UnityEngine;

public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
public class SerializeField : Attribute { }

public struct Vector2(float x, float y)
{
    public float x = x, y = y;
    public float magnitude => MathF.Sqrt(x * x + y * y);
}

public struct Vector3(float x, float y, float z)
{
    public float x = x, y = y, z = z;
    public static Vector3 up => new(0, 1, 0);
    public static Vector3 forward => new(0, 0, 1);
    public static Vector3 right => new(1, 0, 0);
    public float magnitude => ((N.Vector3)this).Length();
    public Vector3 normalized => N.Vector3.Normalize(this);
    public static float Distance(Vector3 a, Vector3 b) => N.Vector3.Distance(a, b);
    public static float Dot(Vector3 a, Vector3 b) => N.Vector3.Dot(a, b);
    public static Vector3 operator +(Vector3 a, Vector3 b) => N.Vector3.Add(a, b);
    public static Vector3 operator -(Vector3 a, Vector3 b) => N.Vector3.Subtract(a, b);
    public static Vector3 operator *(float d, Vector3 a) => N.Vector3.Multiply(d, a);
    public static implicit operator N.Vector3(Vector3 v) => new(v.x, v.y, v.z);
    public static implicit operator Vector3(N.Vector3 v) => new(v.X, v.Y, v.Z);
    public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
}

public struct Quaternion
{
    public float x, y, z, w;
    public static Quaternion identity => N.Quaternion.Identity;
    // Z, then X, then Y, as yaw, pitch and roll compose.
    public static Quaternion Euler(float x, float y, float z) =>
        N.Quaternion.CreateFromYawPitchRoll(y * MathF.PI / 180, x * MathF.PI / 180, z * MathF.PI / 180);
    public static Quaternion Slerp(Quaternion a, Quaternion b, float t) => N.Quaternion.Slerp(a, b, Mathf.Clamp(t, 0, 1));
    public static Quaternion operator *(Quaternion a, Quaternion b) => N.Quaternion.Multiply(a, b);
    public static Vector3 operator *(Quaternion q, Vector3 v) => N.Vector3.Transform(v, q);
    public static implicit operator N.Quaternion(Quaternion q) => new(q.x, q.y, q.z, q.w);
    public static implicit operator Quaternion(N.Quaternion q) => new() { x = q.X, y = q.Y, z = q.Z, w = q.W };
}

public struct Plane
{
    public float distance;
    /// <summary>
    /// The normal is dropped and only the distance is kept, unlike Unity's Plane, which also stores
    /// the normalized inNormal.
    /// </summary>
    public Plane(Vector3 inNormal, float d) { distance = d; }
}

public static class Mathf
{
    public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
    public static float Abs(float f) => Math.Abs(f);
}

public static class Time
{
    public static float deltaTime { get; internal set; }
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
}

public class WaitForSeconds(float seconds)
{
    internal readonly float seconds = seconds;
}

public enum PrimitiveType { Cube }

public class Object
{
    /// <summary>
    /// Removal happens at once, and a GameObject argument is left in the scene, unlike Unity, which
    /// destroys either kind at the end of the frame.
    /// </summary>
    public static void Destroy(Object obj) { if (obj is Component c) c.gameObject.components.Remove(c); }

    /// <summary>
    /// Only each object's own active flag is checked, so a component under an inactive parent is
    /// still found, whereas Unity skips it.
    /// </summary>
    public static T[] FindObjectsOfType<T>() where T : Object =>
        Engine.scene.Where(g => g.activeSelf).SelectMany(g => g.components).OfType<T>().ToArray();
}

public class GameObject : Object
{
    public string name;
    public bool activeSelf { get; private set; } = true;
    public readonly Transform transform;
    internal readonly List<Component> components = new();

    public GameObject(string name)
    {
        this.name = name;
        transform = AddComponent<Transform>();
        Engine.scene.Add(this);
    }

    public void SetActive(bool value) => activeSelf = value;

    // Runs Reset() as the editor does.
    public T AddComponent<T>() where T : Component, new()
    {
        var c = new T { gameObject = this };
        components.Add(c);
        (c as MonoBehaviour)?.Call("Reset");
        return c;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    /// <summary>
    /// Only a BoxCollider is added, while Unity's primitive also gets a MeshFilter and a
    /// MeshRenderer.
    /// </summary>
    public static GameObject CreatePrimitive(PrimitiveType type) => new GameObject(type.ToString()).AddComponent<BoxCollider>().gameObject;
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
}

public class BoxCollider : Component { }

public class Transform : Component
{
    public Vector3 localPosition;
    public Quaternion localRotation = Quaternion.identity;
    /// <summary>
    /// Starts at zero and is never applied to positions, while Unity starts at one and scales child
    /// positions.
    /// </summary>
    public Vector3 localScale;
    Transform parent;
    readonly List<Transform> children = new();

    public Vector3 position
    {
        get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
        set => localPosition = parent == null ? value : Inverse(parent.rotation) * (value - parent.position);
    }

    public Quaternion rotation
    {
        get => parent == null ? localRotation : parent.rotation * localRotation;
        set => localRotation = parent == null ? value : Inverse(parent.rotation) * value;
    }

    // The shortest turn that takes the world up onto the given direction.
    public Vector3 up
    {
        set
        {
            var v = N.Vector3.Normalize(value);
            rotation = N.Quaternion.Normalize(new N.Quaternion(N.Vector3.Cross(N.Vector3.UnitY, v), 1 + v.Y));
        }
    }

    // Degrees 0 to 360, read back from the Z, X, Y order of Quaternion.Euler.
    public Vector3 localEulerAngles
    {
        get
        {
            var q = localRotation;
            float Degrees(double radians) => (float)((radians * 180 / Math.PI % 360 + 360) % 360);
            return new Vector3(Degrees(Math.Asin(Math.Clamp(2 * (q.w * q.x - q.y * q.z), -1, 1))),
                               Degrees(Math.Atan2(2 * (q.x * q.z + q.w * q.y), 1 - 2 * (q.x * q.x + q.y * q.y))),
                               Degrees(Math.Atan2(2 * (q.x * q.y + q.w * q.z), 1 - 2 * (q.x * q.x + q.z * q.z))));
        }
        set => localRotation = Quaternion.Euler(value.x, value.y, value.z);
    }

    public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

    /// <summary>
    /// Only a direct child with an exactly matching name is found; Unity's Find also takes
    /// slash-separated paths.
    /// </summary>
    public Transform Find(string name) => children.FirstOrDefault(c => c.gameObject.name == name);

    public void SetParent(Transform p, bool worldPositionStays)
    {
        var (pos, rot) = (position, rotation);
        parent?.children.Remove(this);
        parent = p;
        p?.children.Add(this);
        if (worldPositionStays)
            (position, rotation) = (pos, rot);
    }

    // Keeps up on the world's up side.
    public void LookAt(Vector3 worldPosition)
    {
        var f = N.Vector3.Normalize(worldPosition - position);
        var r = N.Vector3.Normalize(N.Vector3.Cross(N.Vector3.UnitY, f));
        var u = N.Vector3.Cross(f, r);
        rotation = N.Quaternion.CreateFromRotationMatrix(new N.Matrix4x4(r.X, r.Y, r.Z, 0, u.X, u.Y, u.Z, 0, f.X, f.Y, f.Z, 0, 0, 0, 0, 1));
    }

    static Quaternion Inverse(Quaternion q) => N.Quaternion.Inverse(q);
}

public class MonoBehaviour : Component
{
    internal bool started;
    // Invoke calls and coroutines: when each is due, and what runs then and returns the next time.
    readonly List<(float at, Func<float, float?> run)> timers = new();

    public void StartCoroutine(string methodName)
    {
        var routine = (IEnumerator)Call(methodName);
        Func<float, float?> step = _ => routine.MoveNext() ? Engine.time + ((routine.Current as WaitForSeconds)?.seconds ?? 0) : null;
        Schedule(step(Engine.time), step);
    }

    public void InvokeRepeating(string methodName, float time, float repeatRate) =>
        Schedule(Engine.time + time, at => { Call(methodName); return at + repeatRate; });

    void Schedule(float? at, Func<float, float?> run)
    {
        if (at != null)
            timers.Add((at.Value, run));
    }

    internal void RunTimers()
    {
        foreach (var t in timers.Where(t => t.at <= Engine.time).ToList())
        {
            timers.Remove(t);
            Schedule(t.run(t.at), t.run);
        }
    }

    // Script methods are found by name, private ones too.
    internal object Call(string name) =>
        GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
}

// The engine's player loop.
public static class Engine
{
    internal static readonly List<GameObject> scene = new();
    internal static float time;
    internal static int frame;

    public static void LoadEmptyScene()
    {
        scene.Clear();
        SteamVR_Controller.devices.Clear();
    }

    // One frame: Start once before the first Update, then Update, the Invoke calls and coroutines
    // that are due, and LateUpdate, for each MonoBehaviour on an active GameObject.
    public static void RunFrame(float deltaTime)
    {
        frame++;
        time += deltaTime;
        Time.deltaTime = deltaTime;
        var behaviours = Object.FindObjectsOfType<MonoBehaviour>();
        foreach (var b in behaviours.Where(b => !b.started))
        {
            b.started = true;
            b.Call("Start");
        }
        foreach (var b in behaviours)
            b.Call("Update");
        foreach (var b in behaviours)
            b.RunTimers();
        foreach (var b in behaviours)
            b.Call("LateUpdate");
    }
}
