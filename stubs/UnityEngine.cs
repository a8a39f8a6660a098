// Stand-in for the Unity engine (UnityEngine): only the members that src/, example/ and tests/ call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public static Vector3 one => new(1, 1, 1);
    public static Vector3 back => new(0, 0, -1);
    public static Vector3 forward => new(0, 0, 1);
    public float this[int i] => i == 0 ? x : i == 1 ? y : z;
    public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
    public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : default;
    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator -(Vector3 a) => new(-a.x, -a.y, -a.z);
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator *(float d, Vector3 a) => a * d;
    public static Vector3 operator /(Vector3 a, float d) => new(a.x / d, a.y / d, a.z / d);
    public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
}

public struct Ray { public Vector3 origin, direction; }

public struct RaycastHit { public Collider collider; public Vector3 point; }

public struct LayerMask
{
    public int value;
    public static implicit operator int(LayerMask mask) => mask.value;
}

public class Object
{
    internal static readonly List<Component> live = new();

    public static GameObject Instantiate(GameObject original, Transform parent)
    {
        // Unity's Instantiate copies the original with its components and children; here the
        // prefab's build runs on a new object instead.
        GameObject copy = new(original.name + "(Clone)");
        copy.transform.SetParent(parent);
        original.build(copy);
        return copy;
    }

    public static void Destroy(GameObject gameObject)
    {
        // Takes effect at once, detaching the object and sending OnDestroy, whereas Unity destroys
        // objects at the end of the current frame.
        while (gameObject.transform.childCount > 0)
            Destroy(gameObject.transform.GetChild(0).gameObject);
        gameObject.transform.SetParent(null);
        foreach (Component component in gameObject.components)
            if (live.Remove(component)) component.Send("OnDestroy");
    }

    public static T FindObjectOfType<T>() => live.OfType<T>().FirstOrDefault();
}

public class GameObject : Object
{
    public string name, tag = "Untagged";
    public int layer;
    public readonly Transform transform;
    internal readonly List<Component> components = new();
    internal readonly Action<GameObject> build;

    // With a build, this is a prefab: Instantiate runs the build on each fresh copy.
    public GameObject(string name, Action<GameObject> build = null)
    {
        this.name = name;
        this.build = build;
        transform = AddComponent<Transform>();
    }

    public T AddComponent<T>() where T : Component, new()
    {
        T component = new T { gameObject = this };
        components.Add(component);
        live.Add(component);
        component.Send("Awake");
        return component;
    }

    public void SendMessage(string methodName, object value)
    {
        foreach (Component component in components) component.Send(methodName, value);
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public string name => gameObject.name;

    public T GetComponent<T>() where T : class => gameObject.components.OfType<T>().FirstOrDefault();
    public T GetComponentInParent<T>() where T : class => GetComponent<T>() ?? transform.parent?.GetComponentInParent<T>();
    public T GetComponentInChildren<T>() where T : class =>
        GetComponent<T>() ?? transform.children.Select(child => child.GetComponentInChildren<T>()).FirstOrDefault(found => found != null);
    public bool CompareTag(string tag) => gameObject.tag == tag;

    internal void Send(string method, params object[] args) =>
        GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null);
}

public class MonoBehaviour : Component { internal bool started; }

public class Transform : Component
{
    internal readonly List<Transform> children = new();
    private Vector3 upDirection = new(0, 1, 0), rightDirection = new(1, 0, 0), forwardDirection = Vector3.forward;
    public Transform parent { get; private set; }
    public Vector3 localPosition;
    public Vector3 localScale = Vector3.one;

    public Vector3 position
    {
        // Only adds the parent's position, ignoring rotation and scale, unlike Unity's world
        // position.
        get => parent == null ? localPosition : parent.position + localPosition;
        set => localPosition = parent == null ? value : value - parent.position;
    }

    public Vector3 lossyScale =>
        parent == null ? localScale : new(parent.lossyScale.x * localScale.x, parent.lossyScale.y * localScale.y, parent.lossyScale.z * localScale.z);

    /// <summary>
    /// These directions are stored apart from each other with no rotation behind them; in Unity,
    /// setting one of them rotates the transform and so changes the other two.
    /// </summary>
    public Vector3 up { get => upDirection; set => upDirection = value.normalized; }
    public Vector3 right { get => rightDirection; set => rightDirection = value.normalized; }
    public Vector3 forward { get => forwardDirection; set => forwardDirection = value.normalized; }
    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];

    public void SetParent(Transform newParent)
    {
        parent?.children.Remove(this);
        parent = newParent;
        newParent?.children.Add(this);
    }
}

public class Rigidbody : Component { public bool isKinematic; public Vector3 velocity; }

public class Collider : Component
{
    public bool enabled = true;
    internal Vector3 min => transform.position - transform.lossyScale / 2;
    internal Vector3 max => transform.position + transform.lossyScale / 2;
}

public class Collision { public Collider collider; }

public static class Physics
{
    private static IEnumerable<Collider> Colliders(int layerMask) =>
        Object.live.OfType<Collider>().Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0);

    public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
    {
        hitInfo = default;
        float nearest = maxDistance;
        foreach (Collider collider in Colliders(layerMask))
        {
            // Slab test: where the ray enters the box, if it does.
            float enter = 0, exit = maxDistance;
            for (int i = 0; i < 3; i++)
            {
                float t1 = (collider.min[i] - ray.origin[i]) / ray.direction[i], t2 = (collider.max[i] - ray.origin[i]) / ray.direction[i];
                enter = Math.Max(enter, Math.Min(t1, t2));
                exit = Math.Min(exit, Math.Max(t1, t2));
            }
            if (enter <= exit && enter <= nearest)
            {
                nearest = enter;
                hitInfo = new RaycastHit { collider = collider, point = ray.origin + ray.direction * enter };
            }
        }
        return hitInfo.collider != null;
    }

    public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) =>
        Colliders(layerMask).Where(c => radius >= Vector3.Distance(position,
            new(Math.Clamp(position.x, c.min.x, c.max.x), Math.Clamp(position.y, c.min.y, c.max.y), Math.Clamp(position.z, c.min.z, c.max.z)))).ToArray();
}

public class Camera : Component
{
    public static Camera main => Object.FindObjectOfType<Camera>();

    /// <summary>
    /// Offsets the camera's position by x and y and always aims along +z, unlike Unity, which maps
    /// pixel coordinates through the camera's projection.
    /// </summary>
    public Ray ScreenPointToRay(Vector3 pos) => new() { origin = transform.position + new Vector3(pos.x, pos.y, 0), direction = Vector3.forward };
}

public static class Input
{
    private static bool held, wasHeld;
    public static Vector3 mousePosition { get; private set; }

    public static void SetPointer(bool buttonHeld, Vector3 position) { held = buttonHeld; mousePosition = position; }
    public static bool GetMouseButtonDown(int button) => held && !wasHeld;
    public static bool GetMouseButton(int button) => held;
    public static bool GetMouseButtonUp(int button) => !held && wasHeld;
    internal static void Roll() => wasHeld = held;
}

public static class Time { public static float deltaTime = 0.02f; }

public static class Engine
{
    public static void Frame()
    {
        foreach (MonoBehaviour behaviour in Object.live.OfType<MonoBehaviour>().Where(b => !b.started).ToArray())
        {
            behaviour.started = true;
            behaviour.Send("Start");
        }
        foreach (MonoBehaviour behaviour in Object.live.OfType<MonoBehaviour>().Where(b => b.started).ToArray())
            behaviour.Send("Update");
        // Bodies only move by their velocity, with no gravity and no collision detection, so no
        // OnCollisionEnter is ever sent, unlike Unity's physics.
        foreach (Rigidbody body in Object.live.OfType<Rigidbody>().Where(b => !b.isKinematic))
            body.transform.position += body.velocity * Time.deltaTime;
        Input.Roll();
    }
}

public class AnimationCurve
{
    private float timeStart, valueStart, timeEnd, valueEnd;

    public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
        new() { timeStart = timeStart, valueStart = valueStart, timeEnd = timeEnd, valueEnd = valueEnd };

    public float Evaluate(float time) =>
        valueStart + (valueEnd - valueStart) * Math.Clamp((time - timeStart) / (timeEnd - timeStart), 0, 1);
}

// Each key is a file beside the program.
public static class PlayerPrefs
{
    private static string PathOf(string key) => Path.Combine(AppContext.BaseDirectory, "PlayerPrefs." + key);
    public static int GetInt(string key) => File.Exists(PathOf(key)) ? int.Parse(File.ReadAllText(PathOf(key))) : 0;
    public static void SetInt(string key, int value) => File.WriteAllText(PathOf(key), value.ToString());
}

public class AudioSource : Component
{
    public bool isPlaying;
    public void Play() { isPlaying = true; Console.WriteLine($"[sound] {name} played"); }
}

public class ParticleSystem : Component
{
    public bool isPlaying;
    public void Play() { isPlaying = true; Console.WriteLine($"[particles] {name} played at {transform.position}"); }
}

public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
public class SerializeField : Attribute { }
public class RequireComponent : Attribute { public RequireComponent(Type type) { } }
