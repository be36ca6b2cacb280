// Stand-in for the Unity engine, which no package registry serves. It is not the engine: it holds only the
// members that src/ calls, doing their work in plain C#, and (in Scene) the engine's own part that the
// example and the tests drive: the live objects and the frame loop. No rendering, sound or physics beyond
// moving each Rigidbody by its velocity.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        // As in the engine, a destroyed object compares equal to null.
        static bool Gone(Object o) => (object)o == null || o.destroyed;
        public static bool operator ==(Object a, Object b) => Gone(a) ? Gone(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => this == other as Object;
        public override int GetHashCode() => base.GetHashCode();

        // Makes a live copy of a GameObject: new component instances, so their field initializers run, given
        // the original's public fields; a field that named the original or one of its components names the copy's.
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            GameObject from = (GameObject)original, copy = new GameObject(from.name + "(Clone)");
            var map = new Dictionary<Object, Object> { [from] = copy, [from.transform] = copy.transform };
            foreach (Component c in from.components.Skip(1))
            {
                Component made = (Component)Activator.CreateInstance(c.GetType());
                made.gameObject = copy;
                copy.components.Add(made);
                map[c] = made;
            }
            foreach (Component c in from.components.Skip(1))
                foreach (FieldInfo field in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    object value = field.GetValue(c);
                    field.SetValue(map[c], value is Object o && map.ContainsKey(o) ? map[o] : value);
                }
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            foreach (Component c in copy.components) c.Call("Awake");
            return copy;
        }

        // The object leaves the scene at the end of the frame in which its delay has passed.
        public static void Destroy(Object obj, float t = 0f)
        {
            GameObject o = (GameObject)obj;
            o.removeAt = Math.Min(o.removeAt, Time.time + t);
        }

        public static Object FindObjectOfType(Type type) =>
            Scene.objects.SelectMany(o => o.components).FirstOrDefault(type.IsInstanceOfType);
    }

    public class GameObject : Object
    {
        public string name;
        internal readonly List<Component> components = new List<Component>();
        internal float removeAt = float.PositiveInfinity;

        // A new object is live in the scene; Scene.Prefab takes one out of play.
        public GameObject(string name)
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
            Scene.objects.Add(this);
        }

        public Transform transform => (Transform)components[0];

        public static GameObject Find(string name) => Scene.objects.Find(o => o.name == name);

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        // A component that joins a live object wakes at once.
        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T { gameObject = this };
            components.Add(c);
            if (Scene.objects.Contains(this)) c.Call("Awake");
            return c;
        }
    }

    public class Component : Object
    {
        internal bool started;

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        // Calls the method of that name on each component of this object that has one.
        public void SendMessage(string methodName, params object[] args)
        {
            foreach (Component c in gameObject.components.ToArray()) c.Call(methodName, args);
        }

        internal void Call(string methodName, params object[] args)
        {
            MethodInfo m = GetType().GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (m != null && m.GetParameters().Length == args.Length)
                m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null);
        }
    }

    public class MonoBehaviour : Component { }

    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;

        public void LookAt(Vector3 worldPosition) => rotation = Quaternion.LookRotation(worldPosition - position);
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 position => transform.position;
    }

    public class AnimationState
    {
        public float speed = 1f;
    }

    public class Animation : Component
    {
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

        // The clip it last faded to, so that a run can read what the model plays.
        public string fadedTo;

        public AnimationState this[string clip] =>
            states.TryGetValue(clip, out AnimationState state) ? state : states[clip] = new AnimationState();

        public void CrossFade(string clip) => fadedTo = clip;
    }

    public class AudioClip : Object { }

    public class AudioSource : Component
    {
        public float pitch = 1f;

        // How many clips it has played.
        public int oneShots;

        public void PlayOneShot(AudioClip clip) => oneShots++;
    }

    // A flat terrain at one height.
    public class Terrain : Component
    {
        public float height;

        public float SampleHeight(Vector3 worldPosition) => height;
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

        public static Vector3 zero => new Vector3(0, 0, 0);
        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => magnitude > 1e-5f ? this * (1 / magnitude) : zero;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public override string ToString() => $"({x:F1}, {y:F1}, {z:F1})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        // Faces along forward with up kept up: a tilt about x, then a turn about y.
        public static Quaternion LookRotation(Vector3 forward)
        {
            if (forward.magnitude < 1e-5f) return identity;
            Vector3 f = forward.normalized;
            float yaw = MathF.Atan2(f.x, f.z) / 2, pitch = -MathF.Asin(Math.Clamp(f.y, -1f, 1f)) / 2;
            return new Quaternion(MathF.Cos(yaw) * MathF.Sin(pitch), MathF.Sin(yaw) * MathF.Cos(pitch),
                -MathF.Sin(yaw) * MathF.Sin(pitch), MathF.Cos(yaw) * MathF.Cos(pitch));
        }

        public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            t = Math.Clamp(t, 0f, 1f);
            float dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w, sign = dot < 0 ? -1 : 1;
            float angle = MathF.Acos(Math.Min(dot * sign, 1f)), sin = MathF.Sin(angle);
            float wa = sin < 1e-5f ? 1 - t : MathF.Sin((1 - t) * angle) / sin;
            float wb = sign * (sin < 1e-5f ? t : MathF.Sin(t * angle) / sin);
            return new Quaternion(wa * a.x + wb * b.x, wa * a.y + wb * b.y, wa * a.z + wb * b.z, wa * a.w + wb * b.w);
        }
    }

    // SplitMix64, whose mixing keeps draws after consecutive seeds apart: the scripts reseed with whole seconds.
    public static class Random
    {
        static ulong state = (ulong)System.Random.Shared.NextInt64();

        public static int seed { set => state = (ulong)value; }

        public static float Range(float min, float max)
        {
            ulong z = state += 0x9E3779B97F4A7C15;
            z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9;
            z = (z ^ (z >> 27)) * 0x94D049BB133111EB;
            return min + (float)((z ^ (z >> 31)) >> 40) / (1 << 24) * (max - min);
        }
    }

    public static class Mathf
    {
        public static float Round(float f) => MathF.Round(f);
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime => 1f / 60f;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    // The engine's own part, which the scripts never call: the live objects and the frame loop.
    public static class Scene
    {
        public static readonly List<GameObject> objects = new List<GameObject>();

        // Empties the scene and sets the clock back to zero.
        public static void Clear()
        {
            objects.Clear();
            Time.time = 0;
        }

        // An object out of play until it is instantiated: no Awake, Start or Update, not found by Find.
        public static GameObject Prefab(string name)
        {
            GameObject prefab = new GameObject(name);
            objects.Remove(prefab);
            return prefab;
        }

        // Every component of type T on a live object.
        public static List<T> All<T>() => objects.SelectMany(o => o.components).OfType<T>().ToList();

        public static void Run(float seconds)
        {
            for (float end = Time.time + seconds; Time.time < end;) Frame();
        }

        // Start for each component not yet started, Update for all, then each Rigidbody moves by its velocity,
        // the clock advances, and destroyed objects whose delay has passed leave the scene.
        public static void Frame()
        {
            Component[] live = objects.SelectMany(o => o.components).ToArray();
            foreach (Component c in live.Where(c => !c.started))
            {
                c.started = true;
                c.Call("Start");
            }
            foreach (Component c in live) c.Call("Update");
            foreach (Rigidbody body in live.OfType<Rigidbody>()) body.transform.position += body.velocity * Time.deltaTime;
            Time.time += Time.deltaTime;
            foreach (GameObject o in objects.Where(o => o.removeAt <= Time.time).ToArray())
            {
                objects.Remove(o);
                o.destroyed = true;
                o.components.ForEach(c => c.destroyed = true);
            }
        }
    }
}
