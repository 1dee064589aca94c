// Stand-in for the Unity engine (UnityEngine): objects, components, a frame loop, plain 2D physics and the services the game calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }

        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public static bool operator ==(Object a, Object b) => (a is null || a.destroyed) ? (b is null || b.destroyed) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();

        public static T FindObjectOfType<T>() where T : Object => Engine.Scene().SelectMany(g => g.components).OfType<T>().FirstOrDefault();

        public static void Destroy(Object obj)
        {
            // Destruction happens inside this call, running OnDisable and OnDestroy and taking the
            // object out of the scene. Unity defers it to the end of the frame, so later code in
            // the same frame still finds the object.
            if (obj is GameObject go) Engine.DestroyObject(go);
            else if (obj is Component c && !c.destroyed) Engine.DestroyComponent(c);
            else if (obj != null) obj.destroyed = true;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent = null)
        {
            var copy = Engine.Clone(original, parent);
            var t = (copy as GameObject)?.transform ?? (copy as Component)?.transform;
            t.position = position;
            t.rotation = rotation;
            return copy;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isAsset;
        public string tag = "Untagged";
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public Transform transform { get; }
        public GameObject gameObject => this;

        public GameObject(string name = "New Game Object") : this(name, false) { }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            isAsset = asset;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            if (!asset) Engine.objects.Add(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.type) == null) AddComponent(r.type);
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            if (!isAsset) Engine.Awaken(c);
            return c;
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public T GetComponent<T>() => components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            activeSelf = value;
            // Only this object's own enabled behaviours get OnEnable or OnDisable, even under an
            // inactive parent. Unity also notifies active children and skips both when a parent is
            // inactive.
            foreach (var b in components.OfType<Behaviour>().ToList())
                if (b.enabled) Engine.Call(b, value ? "OnEnable" : "OnDisable");
        }

        public void SendMessage(string methodName, object value = null)
        {
            // A method that no component has is skipped silently, and every component is searched,
            // the Transform too. Unity by default logs an error when nothing receives the message
            // and calls MonoBehaviours only.
            foreach (var c in components.ToList())
                if (!c.destroyed) Engine.Call(c, methodName, value);
        }

        /// <summary>
        /// An unknown tag gives an empty array here, unlike Unity, which throws for a tag that is
        /// not defined.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.Scene().Where(g => g.tag == tag).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        private bool isEnabled = true;
        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (gameObject.activeInHierarchy && !gameObject.isAsset) Engine.Call(this, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine(routine);
            coroutines.Add(c);
            c.Step();
            return c;
        }
    }

    public sealed class Coroutine
    {
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal Coroutine(IEnumerator routine) => stack.Push(routine);
        internal bool done => stack.Count == 0;

        internal void Step()
        {
            while (stack.Count > 0)
            {
                var top = stack.Peek();
                // Apart from an unfinished AsyncOperation or a nested IEnumerator, any yielded
                // value resumes on the next frame, including a Coroutine from StartCoroutine.
                // Unity waits for a yielded Coroutine to finish.
                if (top.Current is AsyncOperation op && !op.isDone) return;
                if (!top.MoveNext()) { stack.Pop(); continue; }
                if (top.Current is IEnumerator inner) { stack.Push(inner); continue; }
                return;
            }
        }
    }

    public class AsyncOperation
    {
        public virtual bool isDone { get; }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only the constructor runs here; Unity's CreateInstance also calls the object's Awake and
        /// OnEnable.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => Activator.CreateInstance<T>();
    }

    public class Transform : Component
    {
        private Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Quaternion rotation = Quaternion.identity;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public Vector3 position
        {
            // Parent rotation and scale are ignored, and world position is just the sum of local
            // positions. Unity applies each parent's rotation and scale.
            get => parentTransform == null ? localPosition : parentTransform.position + localPosition;
            set => localPosition = parentTransform == null ? value : value - parentTransform.position;
        }

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value);
        }

        public void SetParent(Transform value)
        {
            var world = position;
            parentTransform?.children.Remove(this);
            parentTransform = value;
            value?.children.Add(this);
            position = world;
        }
    }

    public class Rigidbody2D : Component
    {
        public float mass = 1;
        public Vector2 velocity;
        public float angularVelocity;
        public float rotation;
        public Vector2 position { get => transform.position; set => transform.position = value; }

        /// <summary>The force acts over one fixed step.</summary>
        public void AddForce(Vector2 force) => velocity += force / mass * Time.fixedDeltaTime;

        internal void Step(float dt)
        {
            // Only velocity moves the body, and angular velocity changes the rotation field alone.
            // There is no gravity, drag, collision or joint response, and the transform is not
            // rotated, unlike Unity's 2D physics.
            transform.position += (Vector3)(velocity * dt);
            rotation += angularVelocity * dt;
        }
    }

    public class DistanceJoint2D : Behaviour
    {
        public Rigidbody2D connectedBody;
    }

    public class LineRenderer : Behaviour
    {
        private readonly Vector3[] positions = new Vector3[2];
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public Vector3 GetPosition(int index) => positions[index];
    }

    public class Collider2D : Behaviour { }

    public class Collision2D
    {
        public Collision2D(GameObject other) => gameObject = other;
        public GameObject gameObject { get; }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        public static Camera current => null;
    }

    public class Sprite : Object { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type type;
        public RequireComponent(Type type) => this.type = type;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0, 0);
        public float magnitude => (float)Math.Sqrt(x * x + y * y);
        public Vector2 normalized => magnitude > 1e-5f ? this / magnitude : zero;
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public override string ToString() => $"({x:F2}, {y:F2})";
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 right => new Vector3(1, 0, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);
        public float sqrMagnitude => x * x + y * y + z * z;
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-10f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object other) => other is Vector3 v && x == v.x && y == v.y && z == v.z;
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        // Unity's order: z first, then x, then y.
        public static Quaternion Euler(float ex, float ey, float ez) => Axis(0, 1, 0, ey) * Axis(1, 0, 0, ex) * Axis(0, 0, 1, ez);
        public static Quaternion Euler(Vector3 e) => Euler(e.x, e.y, e.z);

        private static Quaternion Axis(float ax, float ay, float az, float degrees)
        {
            double half = degrees * Math.PI / 360, s = Math.Sin(half);
            return new Quaternion((float)(ax * s), (float)(ay * s), (float)(az * s), (float)Math.Cos(half));
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var r = q * new Quaternion(v.x, v.y, v.z, 0) * new Quaternion(-q.x, -q.y, -q.z, q.w);
            return new Vector3(r.x, r.y, r.z);
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1);
    }

    public static class Mathf
    {
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static float Clamp01(float f) => f < 0 ? 0 : f > 1 ? 1 : f;
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();
        public static int Range(int min, int max) => random.Next(min, max);
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
    }

    public static class Time
    {
        public static float time { get; internal set; }
        /// <summary>
        /// Every frame lasts exactly 1/60 s and the fixed step equals it. In Unity deltaTime
        /// follows the real frame time and the fixed step defaults to 0.02 s.
        /// </summary>
        public static float deltaTime => Engine.frameTime;
        public static float fixedDeltaTime => Engine.frameTime;
        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine("[Error] " + message);
    }

    public static class Application
    {
        public static string version = "1.0";
        public static string persistentDataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "balloon-data");
        public static event Action quitting;

        public static void Quit()
        {
            // This only logs and raises quitting; the process and frame loop keep running, whereas
            // a built Unity player shuts down after the event.
            Debug.Log("Application.Quit");
            quitting?.Invoke();
        }

        internal static void Reset() => quitting = null;
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier =>
            Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName))).ToLowerInvariant();
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live in memory only and vanish with the process or Engine.Reset; Unity's
        /// PlayerPrefs persist on disk.
        /// </summary>
        private static readonly Dictionary<string, object> prefs = new Dictionary<string, object>();
        public static string GetString(string key) => prefs.TryGetValue(key, out var v) && v is string s ? s : "";
        public static int GetInt(string key, int defaultValue = 0) => prefs.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static void SetString(string key, string value) => prefs[key] = value;
        public static void SetInt(string key, int value) => prefs[key] = value;
        public static void DeleteAll() => prefs.Clear();
    }

    public static class ScreenCapture
    {
        // A blank 1x1 PNG stands in for the rendered frame.
        private static readonly byte[] blank = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8/5+hHgAHggJ/PchI7wAAAABJRU5ErkJggg==");

        public static void CaptureScreenshot(string filename, int superSize = 1)
        {
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(filename)));
            System.IO.File.WriteAllBytes(filename, blank);
        }
    }

    public static class JsonUtility
    {
        // Like Unity: public fields only, and a [Serializable] class field is never null.
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver
            {
                Modifiers = { info => { foreach (var p in info.Properties.Where(p => p.AttributeProvider is PropertyInfo).ToList()) info.Properties.Remove(p); } }
            }
        };

        /// <summary>
        /// System.Text.Json takes types that Unity's JsonUtility skips, such as dictionaries and
        /// fields of classes without [Serializable]. JSON made here can therefore hold more than
        /// Unity would write.
        /// </summary>
        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);
        public static T FromJson<T>(string json) => (T)Fill(JsonSerializer.Deserialize(json, typeof(T), options));

        private static object Fill(object obj)
        {
            foreach (var f in obj.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                if (f.FieldType.IsClass && Attribute.IsDefined(f.FieldType, typeof(SerializableAttribute)) && f.FieldType != typeof(string) && !f.FieldType.IsArray)
                    f.SetValue(obj, Fill(f.GetValue(obj) ?? Activator.CreateInstance(f.FieldType)));
            return obj;
        }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static Object Load(string path) => path != null && assets.TryGetValue(path, out var a) ? a : null;

        /// <summary>Stand-in only: what the build's Resources folder would hold. Prefab GameObjects stay out of the scene.</summary>
        public static void Register(string path, Object asset) => assets[path] = asset;

        /// <summary>Stand-in only: a prefab asset to fill with components (they wake only in an instantiated copy).</summary>
        public static GameObject NewPrefab(string name) => new GameObject(name, true);

        internal static void Reset() => assets.Clear();
    }

    /// <summary>Stand-in only: the scene and the frame loop that Unity runs.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal const float frameTime = 1 / 60f;
        private static readonly FrameContext context = new FrameContext();
        private static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        internal static IEnumerable<GameObject> Scene() => objects.Where(g => !g.destroyed && g.activeInHierarchy).ToList();

        /// <summary>Clears the scene and every stand-in's state, and makes this thread the game's main thread.</summary>
        public static void Reset()
        {
            foreach (var g in objects) { g.destroyed = true; g.components.ForEach(c => c.destroyed = true); }
            objects.Clear();
            Time.time = 0;
            Time.frameCount = 0;
            PlayerPrefs.DeleteAll();
            Resources.Reset();
            Application.Reset();
            context.Clear();
            SynchronizationContext.SetSynchronizationContext(context);
            TNet.TNManager.Reset();
            Doozy.Engine.Message.Reset();
            Doozy.Engine.UI.UIPopup.VisiblePopups.Clear();
            UniRx.MessageBroker.Default = new UniRx.MessageBroker();
        }

        /// <summary>Runs one frame: Start, FixedUpdate, physics, Update, coroutines, awaited continuations.</summary>
        public static void Frame()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            var behaviours = Scene().SelectMany(g => g.components).OfType<MonoBehaviour>().Where(b => b.enabled).ToList();
            foreach (var b in behaviours.Where(b => !b.started))
            {
                b.started = true;
                if (!b.destroyed && Call(b, "Start") is IEnumerator routine) b.StartCoroutine(routine);
            }
            // FixedUpdate runs exactly once per frame, before the bodies move by one frame time.
            // Unity runs it zero or more times per frame to keep a fixed rate.
            foreach (var b in behaviours) if (!b.destroyed) Call(b, "FixedUpdate");
            foreach (var rb in Scene().SelectMany(g => g.components).OfType<Rigidbody2D>()) rb.Step(frameTime);
            foreach (var b in behaviours) if (!b.destroyed) Call(b, "Update");
            foreach (var b in behaviours)
            {
                foreach (var c in b.coroutines.ToList()) if (!b.destroyed) c.Step();
                b.coroutines.RemoveAll(c => c.done);
            }
            context.Run();
            Time.time += frameTime;
            Time.frameCount++;
        }

        public static void Run(int frames)
        {
            for (int i = 0; i < frames; i++) Frame();
        }

        /// <summary>Runs frames until the condition holds (true) or the frames run out (false); waits a moment each frame for outside work.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 600)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Frame();
                Thread.Sleep(5);
            }
            return condition();
        }

        internal static void Awaken(Component c)
        {
            if (!(c is Behaviour b)) return;
            // Awake runs even when the object is inactive; Unity postpones Awake until the object
            // first becomes active.
            Call(b, "Awake");
            if (b.enabled && b.gameObject.activeInHierarchy && !b.destroyed) Call(b, "OnEnable");
        }

        internal static object Call(Component c, string name, object arg = null)
        {
            var argc = arg == null ? 0 : 1;
            var key = (c.GetType(), name, argc);
            if (!methods.TryGetValue(key, out var m))
                methods[key] = m = FindMethod(c.GetType(), x => x.Name == name && x.GetParameters().Length == argc);
            return m == null ? null : Invoke(m, c, argc == 0 ? null : new[] { arg });
        }

        /// <summary>The first instance method, of any visibility, that matches, looking from the type up to Component.</summary>
        internal static MethodInfo FindMethod(Type type, Func<MethodInfo, bool> match)
        {
            MethodInfo m = null;
            for (var t = type; m == null && t != typeof(Component); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(match);
            return m;
        }

        /// <summary>Invokes by reflection, throwing what the method threw.</summary>
        internal static object Invoke(MethodInfo m, object target, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        internal static void DestroyComponent(Component c)
        {
            if (c is Behaviour b && b.enabled && c.gameObject.activeInHierarchy) Call(c, "OnDisable");
            if (c is Behaviour) Call(c, "OnDestroy");
            c.destroyed = true;
            c.gameObject.components.Remove(c);
        }

        internal static void DestroyObject(GameObject go)
        {
            if (go.destroyed) return;
            foreach (var child in go.transform.children.ToList()) DestroyObject(child.gameObject);
            foreach (var c in go.components.ToList()) if (!(c is Transform)) DestroyComponent(c);
            go.destroyed = true;
            go.transform.destroyed = true;
            go.transform.parent = null;
            objects.Remove(go);
        }

        internal static Object Clone(Object original, Transform parent)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var root = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>();
            var copy = CopyTree(root, map);
            copy.transform.SetParent(parent);
            copy.transform.position = root.transform.position;
            // Only public fields that are neither readonly nor [NonSerialized] are copied. A plain
            // class instance stays shared with the original rather than being deep-copied as Unity
            // does for [Serializable] fields, and private [SerializeField] fields are not copied.
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)))
                foreach (var f in pair.Key.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                    if (!f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly)
                        f.SetValue(pair.Value, Remap(f.GetValue(pair.Key), map));
            foreach (var c in map.Values.OfType<Component>().ToList()) Awaken(c);
            return (Object)map[original];
        }

        private static GameObject CopyTree(GameObject source, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name) { tag = source.tag };
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.localScale = source.transform.localScale;
            go.transform.rotation = source.transform.rotation;
            foreach (var c in source.components.Where(c => !(c is Transform)))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType());
                copy.gameObject = go;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in source.transform.children)
            {
                var childCopy = CopyTree(child.gameObject, map);
                childCopy.transform.SetParent(go.transform);
                childCopy.transform.localPosition = child.localPosition;
            }
            return go;
        }

        private static object Remap(object value, Dictionary<object, object> map)
        {
            if (value != null && map.TryGetValue(value, out var mapped)) return mapped;
            if (value is IList list && value.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in list) copy.Add(Remap(item, map));
                return copy;
            }
            return value;
        }

        /// <summary>Runs awaited continuations on the frame loop, as Unity's synchronisation context does.</summary>
        private sealed class FrameContext : SynchronizationContext
        {
            private readonly Queue<(SendOrPostCallback, object)> queue = new Queue<(SendOrPostCallback, object)>();
            public override void Post(SendOrPostCallback d, object state) { lock (queue) queue.Enqueue((d, state)); }
            /// <summary>
            /// Send only queues the callback and returns at once, where the base
            /// SynchronizationContext and Unity's context run it before returning.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) => Post(d, state);
            public void Clear() { lock (queue) queue.Clear(); }

            public void Run()
            {
                for (int n = queue.Count; n > 0; n--)
                {
                    (SendOrPostCallback d, object state) item;
                    lock (queue) item = queue.Dequeue();
                    item.d(item.state);
                }
            }
        }
    }
}
