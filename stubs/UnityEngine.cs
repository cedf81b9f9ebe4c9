// Stands in for the Unity engine (UnityEngine): objects and components, frames and time, input, 2D picking,
// immediate-mode GUI labels and PlayerPrefs. Engine runs the frames; host/ builds the scenes and drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        static bool IsNull(Object o) { return (object)o == null || o.destroyed; }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public static bool operator ==(Object a, Object b) { return IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return o is Object other && this == other; }
        public override int GetHashCode() { return base.GetHashCode(); }
        /// <summary>
        /// Gives the bare name, whereas Unity appends the type in parentheses.
        /// </summary>
        public override string ToString() { return name; }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            GameObject copy = Engine.Copy((GameObject)original, null);
            copy.transform.position = position;
            copy.transform.localRotation = rotation;
            return copy;
        }

        public static void Destroy(Object obj, float t = 0)
        {
            if (!obj) return;
            if (t > 0) { Engine.Schedule(t, obj, () => Destroy(obj)); return; }
            // Destruction takes effect at once here, whereas Unity defers it to the end of the
            // current frame.
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToList()) Destroy(child.gameObject);
                go.transform.parent = null;
                Engine.objects.Remove(go);
                foreach (Component c in go.components) c.destroyed = true;
            }
            else if (obj is Component c) c.gameObject.components.Remove(c);
            obj.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object obj)
        {
            ((GameObject)obj).keep = true;
        }
    }

    public class GameObject : Object
    {
        public Transform transform;
        internal List<Component> components = new List<Component>();
        internal bool active = true, keep;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this, name = name };
            Engine.objects.Add(this);
        }

        public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
        public void SetActive(bool value) { active = value; }
        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes<RequireComponent>(true))
                if (!components.Any(c => r.type.IsInstanceOfType(c))) AddComponent(r.type);
            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            component.name = name;
            components.Add(component);
            return component;
        }

        public static GameObject Find(string path)
        {
            string[] parts = path.Split('/');
            foreach (GameObject go in Engine.objects.ToList())
            {
                if (!go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
                Transform t = go.transform;
                int i = parts.Length - 1;
                while (i > 0 && t.parent != null && t.parent.name == parts[i - 1]) { t = t.parent; i--; }
                if (i == 0 && (parts.Length == 1 || t.parent == null)) return go;
            }
            return null;
        }

        /// <summary>
        /// A message that no behaviour has a method for is passed over silently, whereas Unity by
        /// default logs an error for a message with no receiver.
        /// </summary>
        public void SendMessage(string method, object value = null)
        {
            foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToList())
                Engine.Call(b, method, value == null ? new object[0] : new[] { value });
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform { get { return gameObject.transform; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
    }

    public class Transform : Component
    {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1, 1, 1);
        internal List<Transform> children = new List<Transform>();
        Transform parentTransform;

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                if (parentTransform != null) parentTransform.children.Remove(this);
                // The local position is kept, so the world position shifts with the new parent,
                // whereas Unity's parent setter keeps the world position.
                parentTransform = value;
                if (value != null) value.children.Add(this);
            }
        }

        public Vector3 position
        {
            // Only local positions are summed, and the parents' rotation and scale are ignored,
            // unlike Unity.
            get { return parent == null ? localPosition : parent.position + localPosition; }
            set { localPosition = parent == null ? value : value - parent.position; }
        }

        public Transform FindChild(string childName)
        {
            return children.FirstOrDefault(c => c.name == childName);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public void Invoke(string method, float time)
        {
            Engine.Schedule(time, this, () => Engine.Call(this, method, new object[0]));
        }

        public void StartCoroutine(string method, object value)
        {
            // The routine keeps running after its object is deactivated, whereas Unity stops
            // coroutines then.
            Engine.Step(this, (IEnumerator)Engine.Call(this, method, new[] { value }));
        }
    }

    public class WaitForSeconds
    {
        public float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public Type type;
        public RequireComponent(Type type) { this.type = type; }
    }

    public class Sprite : Object { }

    public class SpriteRenderer : Component
    {
        public Color color = Color.white;
        public string sortingLayerName = "Default";
        public Sprite sprite;
    }

    public class Collider2D : Behaviour
    {
        public Vector2 size = new Vector2(1, 1);
    }

    public class PolygonCollider2D : Collider2D { }

    public class BoxCollider2D : Collider2D { }

    public class Camera : Behaviour
    {
        public static Camera main { get { return Engine.objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null); } }
        /// <summary>
        /// Returns its argument unchanged, so screen and world coordinates are the same here,
        /// whereas Unity projects through the camera.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
    }

    public static class Physics2D
    {
        public static Collider2D OverlapPoint(Vector2 point)
        {
            // Every collider counts as an axis-aligned box of its size around its object's
            // position, ignoring shape, rotation and scale, and the one whose centre is nearest
            // wins.
            return Engine.objects.Where(o => o.activeInHierarchy)
                .SelectMany(o => o.components.OfType<Collider2D>())
                .Where(c => c.enabled && Math.Abs(c.transform.position.x - point.x) <= c.size.x / 2 && Math.Abs(c.transform.position.y - point.y) <= c.size.y / 2)
                .OrderBy(c => Math.Pow(c.transform.position.x - point.x, 2) + Math.Pow(c.transform.position.y - point.y, 2))
                .FirstOrDefault();
        }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static explicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static bool operator ==(Vector3 a, Vector3 b) { Vector3 d = a - b; return d.x * d.x + d.y * d.y + d.z * d.z < 1e-10f; }
        public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }
        public override bool Equals(object o) { return o is Vector3 v && this == v; }
        public override int GetHashCode() { return 0; }
        public override string ToString() { return string.Format("({0}, {1}, {2})", Math.Round(x, 2), Math.Round(y, 2), Math.Round(z, 2)); }
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }

        public static Quaternion Euler(float ex, float ey, float ez)
        {
            double r = Math.PI / 360, cx = Math.Cos(ex * r), sx = Math.Sin(ex * r), cy = Math.Cos(ey * r), sy = Math.Sin(ey * r), cz = Math.Cos(ez * r), sz = Math.Sin(ez * r);
            return new Quaternion((float)(sx * cy * cz + cx * sy * sz), (float)(cx * sy * cz - sx * cy * sz), (float)(cx * cy * sz - sx * sy * cz), (float)(cx * cy * cz + sx * sy * sz));
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white { get { return new Color(1, 1, 1); } }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public static class Random
    {
        static System.Random random = new System.Random();
        public static void InitState(int seed) { random = new System.Random(seed); }
        public static int Range(int min, int max) { return random.Next(min, max); }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
    }

    public static class PlayerPrefs
    {
        static string loadedPath;
        static Dictionary<string, string> prefs;

        static Dictionary<string, string> Prefs
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("PLAYERPREFS") ?? "playerprefs.json";
                if (path != loadedPath)
                {
                    prefs = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
                    loadedPath = path;
                }
                return prefs;
            }
        }

        static void Save() { File.WriteAllText(loadedPath, JsonSerializer.Serialize(prefs)); }
        public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
        public static string GetString(string key) { return Prefs.TryGetValue(key, out string value) ? value : string.Empty; }
        public static void SetString(string key, string value) { Prefs[key] = value; Save(); }
        public static void DeleteAll() { Prefs.Clear(); Save(); }
    }

    public enum KeyCode { Escape }

    public static class Input
    {
        public static Vector3 mousePosition;
        internal static bool mouseDown;
        internal static KeyCode? keyDown;

        public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }
        public static bool GetKeyDown(KeyCode key) { return keyDown == key; }
        public static void Tap(float x, float y) { mousePosition = new Vector3(x, y, 0); mouseDown = true; }
        public static void Key(KeyCode key) { keyDown = key; }
    }

    public static class Application
    {
        public static bool quit;
        public static void Quit() { quit = true; }
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed size, whereas Unity gives the size of the current window.
        /// </summary>
        public static int width { get { return 800; } }
        public static int height { get { return 600; } }
    }

    public static class Time
    {
        public static float time, timeSinceLevelLoad;
    }

    public class GUIStyle { }

    public class GUISkin
    {
        public GUIStyle box = new GUIStyle();
        public GUIStyle[] customStyles = new GUIStyle[0];
    }

    public static class GUI
    {
        public static GUISkin skin = new GUISkin();
        public static void Label(Rect position, string text) { Engine.labels.Add(text); }
    }

    public static class GUILayout
    {
        public static void BeginArea(Rect screenRect, GUIStyle style = null) { }
        public static void EndArea() { }
        public static void Label(string text, GUIStyle style = null) { Engine.labels.Add(text); }
        public static bool Button(string text) { Engine.labels.Add("[" + text + "]"); return text == Engine.pressedCaption; }
    }

    /// <summary>The engine's own loop: scene loading, frames, timers and coroutines. host/ and the tests drive it.</summary>
    public static class Engine
    {
        public static List<GameObject> objects = new List<GameObject>();
        public static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        public static List<string> labels = new List<string>();
        public static string pressedCaption, sceneName;
        static string pendingScene;
        static List<(float time, Object owner, Action action)> timers = new List<(float, Object, Action)>();

        public static void LoadScene(string name)
        {
            pendingScene = name;
        }

        public static void LoadNow(string name)
        {
            foreach (GameObject go in objects.Where(o => o.transform.parent == null && !o.keep).ToList()) Object.Destroy(go);
            pendingScene = null;
            sceneName = name;
            Time.timeSinceLevelLoad = 0;
            scenes[name]();
        }

        /// <summary>Makes a prefab: an object kept out of the scene, for Instantiate to copy.</summary>
        public static GameObject Template(GameObject go)
        {
            foreach (Transform t in go.transform.children) Template(t.gameObject);
            objects.Remove(go);
            return go;
        }

        internal static GameObject Copy(GameObject original, Transform parent)
        {
            // The copy starts active whatever the original's state, and child rotations are not
            // copied, whereas Unity keeps both.
            GameObject copy = new GameObject(original.name);
            copy.transform.parent = parent;
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localScale = original.transform.localScale;
            foreach (Component c in original.components)
            {
                // This is a shallow clone, so fields that point into the original hierarchy still
                // point there and flags such as started carry over; a clone of a started behaviour
                // never gets Start, whereas Unity remaps such references and runs Start on the
                // clone.
                Component clone = (Component)c.GetType().GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, null);
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            foreach (Transform child in original.transform.children) Copy(child.gameObject, copy.transform);
            return copy;
        }

        internal static void Schedule(float delay, Object owner, Action action)
        {
            timers.Add((Time.time + delay, owner, action));
        }

        internal static void Step(Object owner, IEnumerator routine)
        {
            if (!routine.MoveNext()) return;
            Schedule(routine.Current is WaitForSeconds w ? w.seconds : 0, owner, () => Step(owner, routine));
        }

        /// <summary>Calls a method by name whatever its access, with the arguments it takes; null when there is none.</summary>
        public static object Call(object target, string method, object[] args)
        {
            MethodInfo m = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(x => x.Name == method).OrderByDescending(x => x.GetParameters().Length == args.Length).FirstOrDefault();
            if (m == null) return null;
            try
            {
                return m.Invoke(target, m.GetParameters().Length == args.Length ? args : new object[m.GetParameters().Length]);
            }
            catch (TargetInvocationException e)
            {
                // As in Unity, an exception in a script is logged and the frame goes on.
                Debug.LogError(e.InnerException);
                return null;
            }
        }

        public static IEnumerable<MonoBehaviour> Behaviours()
        {
            return objects.ToList().Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>().ToList()).Where(b => b.enabled && !b.destroyed);
        }

        public static void Frame(float deltaTime)
        {
            Time.time += deltaTime;
            Time.timeSinceLevelLoad += deltaTime;
            // Due timers, coroutine steps among them, run here before Start and Update, whereas
            // Unity resumes coroutines after Update.
            foreach (var timer in timers.Where(t => t.time <= Time.time).OrderBy(t => t.time).ToList())
            {
                timers.Remove(timer);
                if (timer.owner) timer.action();
            }
            // Only Start, Update and OnGUI are called here; Awake, OnEnable, LateUpdate, OnDestroy
            // and other Unity messages never are.
            foreach (MonoBehaviour b in Behaviours().Where(b => !b.started))
            {
                b.started = true;
                Call(b, "Start", new object[0]);
            }
            foreach (MonoBehaviour b in Behaviours().Where(b => b.started)) Call(b, "Update", new object[0]);
            labels.Clear();
            // OnGUI runs once per frame, whereas Unity calls it for each GUI event.
            foreach (MonoBehaviour b in Behaviours()) Call(b, "OnGUI", new object[0]);
            pressedCaption = null;
            Input.mouseDown = false;
            Input.keyDown = null;
            if (pendingScene != null) LoadNow(pendingScene);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string name) { Engine.LoadScene(name); }
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        string value = string.Empty;
        public string text { get { return value; } set { this.value = value ?? string.Empty; } }
    }

    public class Image : Behaviour
    {
        public Sprite sprite;
    }

    public class InputField : Behaviour
    {
        public string text = string.Empty;
    }

    public class Button : Behaviour
    {
        public Action onClick;

        /// <summary>A click on release: only while the button is enabled and its object active.</summary>
        public bool Press()
        {
            if (!enabled || !gameObject.activeInHierarchy) return false;
            // onClick is a plain delegate here, so a press with no handler set throws, whereas
            // Unity's click event with no listener does nothing.
            onClick();
            return true;
        }
    }
}
