// Stand-in for the Unity engine (UnityEngine, .UI, .Networking, .SceneManagement, .EventSystems,
// .Serialization). Not Unity: a plain engine with only the members the game scripts call, written
// from those callers, that really runs them: objects and components, the lifecycle messages,
// coroutines, Instantiate, scene loading, real HTTP, JSON, PlayerPrefs, input and time. The host
// (example/) drives it through UnityEngine.Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>The host's handle on the engine: frames, input, scenes and the log.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(Object obj, float at)> destroys = new List<(Object, float)>();
        internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        internal static readonly Stopwatch clock = Stopwatch.StartNew();
        internal static float lastFrame;
        internal static bool building;
        internal static string sceneToLoad;

        /// <summary>Builds a named scene; set by the host.</summary>
        public static Action<string> SceneBuilder;
        /// <summary>Runs once a frame after the scripts (tweens hook in here).</summary>
        public static event Action FrameTick;
        public static readonly List<string> Log = new List<string>();
        public static bool Quitting { get; internal set; }

        public static IEnumerable<GameObject> Objects => objects.ToList();

        public static void AddLog(string line)
        {
            lock (Log) Log.Add(line);
            Console.WriteLine(line);
        }

        /// <summary>Runs the builder with waking held back, then wakes what it made.</summary>
        internal static void Build(Action build)
        {
            building = true;
            try { build(); } finally { building = false; }
            foreach (var go in objects.ToList())
                if (go.activeInHierarchy) go.Wake();
        }

        public static void LoadScene(string name)
        {
            foreach (var go in objects.ToList())
                if (go.transform.parent == null && !go.persistent) Object.DestroyNow(go);
            Build(() => SceneBuilder(name));
        }

        public static void PressKey(KeyCode key) => keys.Add(key);

        /// <summary>A new run: every object goes (persistent ones too) and the run's state is cleared.</summary>
        public static void Reset()
        {
            foreach (var go in objects.ToList())
                if (go.transform.parent == null) Object.DestroyNow(go);
            coroutines.Clear();
            destroys.Clear();
            keys.Clear();
            sceneToLoad = null;
            Quitting = false;
            lastFrame = (float)clock.Elapsed.TotalSeconds;
            PlayerPrefs.ints.Clear();
            Screen.fullScreen = false;
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            lock (Log) Log.Clear();
        }

        internal static void Safe(Action call)
        {
            try { call(); }
            catch (Exception e) { Report(e); }
        }

        internal static void Report(Exception e)
        {
            if (e is TargetInvocationException t && t.InnerException != null) e = t.InnerException;
            Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }

        public static void Frame()
        {
            float now = (float)clock.Elapsed.TotalSeconds;
            // As in Unity, a long gap between frames counts as at most a third of a second.
            Time.deltaTime = Math.Min(now - lastFrame, 1f / 3);
            Time.time = now;
            lastFrame = now;
            Input.down = new HashSet<KeyCode>(keys);
            keys.Clear();
            var live = objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
            foreach (var b in live)
                if (!b.started && b.isActiveAndEnabled) { b.started = true; Safe(() => b.Send("Start")); }
            foreach (var b in live)
                if (b.started && b.isActiveAndEnabled) Safe(() => b.Send("Update"));
            foreach (var c in coroutines.ToList()) c.Step();
            FrameTick?.Invoke();
            Input.down = new HashSet<KeyCode>();
            foreach (var d in destroys.ToList())
                if (d.at <= Time.time) { destroys.Remove(d); Object.DestroyNow(d.obj); }
            if (sceneToLoad != null)
            {
                string name = sceneToLoad;
                sceneToLoad = null;
                LoadScene(name);
            }
        }

        /// <summary>Application.Quit's end: every script hears OnApplicationQuit.</summary>
        public static void Quit()
        {
            if (Quitting) return;
            Quitting = true;
            foreach (var b in objects.SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList())
                Safe(() => b.Send("OnApplicationQuit"));
        }
    }

    public class Object
    {
        public string name;
        internal bool destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed, bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object other ? this == other : base.Equals(o);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>Clones the original's whole hierarchy under parent; references inside it point into the clone.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original is Component c ? c.gameObject : (GameObject)(Object)original;
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(source, parent, map);
            copy.name += "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Value is Component comp) Remap(comp, map);
            if (!Engine.building && copy.activeInHierarchy) copy.Wake();
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, false);
            map[source] = go;
            go.activeSelf = source.activeSelf;
            foreach (var comp in source.components)
            {
                // Every field is copied here, serialized or not. Unity's Instantiate copies only
                // serialized fields and leaves the rest at their initial values.
                var clone = (Component)comp.MemberwiseClone();
                clone.gameObject = go;
                clone.destroyed = false;
                if (clone is MonoBehaviour mb) { mb.awake = mb.started = false; mb.enabledFired = false; }
                if (clone is Transform t) { go.transform = t; t.children = new List<Transform>(); t.parent = null; }
                go.components.Add(clone);
                map[comp] = clone;
            }
            go.transform.SetParent(parent);
            foreach (var child in source.transform.children.ToList()) CloneTree(child.gameObject, go.transform, map);
            return go;
        }

        static void Remap(Component comp, Dictionary<Object, Object> map)
        {
            for (var type = comp.GetType(); type != typeof(Object); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object v = f.GetValue(comp);
                    if (v is Object o && map.TryGetValue(o, out var mapped)) f.SetValue(comp, mapped);
                    else if (v is UnityEngine.Events.UnityEvent) f.SetValue(comp, Activator.CreateInstance(v.GetType()));
                    else if (v is IList list && v.GetType().IsGenericType && f.Name != "children")
                    {
                        var copy = (IList)Activator.CreateInstance(v.GetType());
                        foreach (var item in list) copy.Add(item is Object io && map.TryGetValue(io, out var m) ? m : item);
                        f.SetValue(comp, copy);
                    }
                }
        }

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (!ReferenceEquals(obj, null)) Engine.destroys.Add((obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            GameObject go = obj as GameObject ?? ((Component)obj).gameObject;
            foreach (var child in go.transform.children.ToList()) DestroyNow(child.gameObject);
            if (go.activeInHierarchy) go.Disable();
            foreach (var b in go.components.OfType<MonoBehaviour>())
                if (b.awake) Engine.Safe(() => b.Send("OnDestroy"));
            foreach (var comp in go.components) comp.destroyed = true;
            go.destroyed = true;
            Engine.coroutines.RemoveAll(c => c.owner.gameObject == go);
            go.transform.SetParent(null);
            Engine.objects.Remove(go);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? ((Component)target).gameObject;
            go.persistent = true;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool persistent;
        public Transform transform;
        public bool activeSelf { get; internal set; } = true;

        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool withTransform)
        {
            this.name = name;
            Engine.objects.Add(this);
            if (withTransform) { transform = new RectTransform { gameObject = this }; components.Add(transform); }
        }

        public bool activeInHierarchy => !destroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            bool was = activeInHierarchy;
            if (!value && was) Disable();
            activeSelf = value;
            if (value && activeInHierarchy && !Engine.building) Wake();
        }

        /// <summary>Awake (once) and OnEnable for this object and its active children.</summary>
        internal void Wake()
        {
            foreach (var b in components.OfType<MonoBehaviour>().ToList())
            {
                if (!b.awake) { b.awake = true; Engine.Safe(() => b.Send("Awake")); }
                if (b.enabled && !b.enabledFired && activeInHierarchy) { b.enabledFired = true; Engine.Safe(() => b.Send("OnEnable")); }
            }
            foreach (var child in transform.children.ToList())
                if (child.gameObject.activeSelf && activeInHierarchy) child.gameObject.Wake();
        }

        internal void Disable()
        {
            foreach (var child in transform.children.ToList())
                if (child.gameObject.activeSelf) child.gameObject.Disable();
            foreach (var b in components.OfType<MonoBehaviour>().ToList())
            {
                Engine.coroutines.RemoveAll(c => c.owner == b);
                if (b.enabledFired) { b.enabledFired = false; Engine.Safe(() => b.Send("OnDisable")); }
            }
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new()
        {
            var comp = new T { gameObject = this };
            foreach (var f in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && f.GetValue(comp) == null && f.FieldType.IsClass
                    && f.FieldType.IsDefined(typeof(SerializableAttribute)) && !typeof(Object).IsAssignableFrom(f.FieldType)
                    && f.FieldType.GetConstructor(Type.EmptyTypes) != null)
                    f.SetValue(comp, Activator.CreateInstance(f.FieldType));
            components.Add(comp);
            if (!Engine.building && activeInHierarchy) Wake();
            return comp;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        internal new object MemberwiseClone() => base.MemberwiseClone();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awake, started, enabledFired;

        internal void Send(string message)
        {
            for (var type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                var m = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null) continue;
                if (m.Invoke(this, null) is IEnumerator routine) StartCoroutine(routine);
                return;
            }
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + gameObject.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            Engine.coroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopAllCoroutines() => Engine.coroutines.RemoveAll(c => c.owner == this);
    }

    public class Coroutine
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waiting;
        float resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }

        internal void Step()
        {
            if (!Engine.coroutines.Contains(this)) return;
            if (waiting is WaitForSeconds && Time.time < resumeAt) return;
            if (waiting is AsyncOperation op && !op.isDone) return;
            waiting = null;
            while (stack.Count > 0)
            {
                bool more = false;
                try { more = stack.Peek().MoveNext(); }
                catch (Exception e) { Engine.Report(e); stack.Clear(); break; }
                if (!more) { stack.Pop(); continue; }
                object current = stack.Peek().Current;
                if (current is IEnumerator nested) { stack.Push(nested); continue; }
                waiting = current;
                if (current is WaitForSeconds w) resumeAt = Time.time + w.seconds;
                return;
            }
            Engine.coroutines.Remove(this);
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class AsyncOperation : YieldInstruction
    {
        public volatile bool isDone;
    }

    public class Transform : Component
    {
        internal Transform parent;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localScale = Vector3.one;
        public Vector3 localPosition = Vector3.zero;
        public Vector3 localEulerAngles = Vector3.zero;

        public Transform Parent => parent;
        public IEnumerable<Transform> Children => children;

        public void SetParent(Transform p)
        {
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
        }
    }

    public class RectTransform : Transform { }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
        public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
    }

    public static class Debug
    {
        public static void Log(object message) => Engine.AddLog(message?.ToString());
        public static void LogWarning(object message) => Engine.AddLog("Warning: " + message);
        public static void LogError(object message) => Engine.AddLog("Error: " + message);
    }

    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        /// <summary>
        /// This is a writable field in this stub, which the host sets; in Unity it is a read-only
        /// property chosen by the platform.
        /// </summary>
        public static string persistentDataPath = ".";
        /// <summary>
        /// This is writable in this stub so the host's net command can switch it; Unity reports it
        /// read-only from the device.
        /// </summary>
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static bool runInBackground;
        public static void Quit() => Engine.Quit();
    }

    public enum FullScreenMode { FullScreenWindow, Windowed }

    public static class SleepTimeout { public const int NeverSleep = -1; }

    /// <summary>A screen that only keeps its state.</summary>
    public static class Screen
    {
        public static int sleepTimeout;
        public static bool fullScreen;
        public static FullScreenMode fullScreenMode = FullScreenMode.Windowed;
    }

    public enum KeyCode { Space, Escape, Keypad0, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9, KeypadEnter, F11 }

    public static class Input
    {
        internal static HashSet<KeyCode> down = new HashSet<KeyCode>();
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        /// <summary>
        /// Only keys given to Engine.PressKey count in this stub; Unity's anyKeyDown also counts
        /// mouse buttons.
        /// </summary>
        public static bool anyKeyDown => down.Count > 0;
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Newtonsoft.Json writes public properties as well as fields, and skips private fields
        /// marked with this stub's SerializeField. Unity's JsonUtility writes only public and
        /// SerializeField fields.
        /// </summary>
        public static string ToJson(object obj) => Newtonsoft.Json.JsonConvert.SerializeObject(obj);
        /// <summary>
        /// Newtonsoft also reads top-level arrays and dictionaries, which Unity's JsonUtility
        /// cannot.
        /// </summary>
        public static T FromJson<T>(string json) => Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
    }

    /// <summary>Values kept for the run.</summary>
    public static class PlayerPrefs
    {
        internal static readonly Dictionary<string, int> ints = new Dictionary<string, int>();
        public static int GetInt(string key, int defaultValue = 0) => ints.TryGetValue(key, out int v) ? v : defaultValue;
        public static void SetInt(string key, int value) => ints[key] = value;
        public static void DeleteKey(string key) => ints.Remove(key);
        /// <summary>
        /// Save does nothing here. Values exist only in memory until Engine.Reset clears them,
        /// whereas Unity writes PlayerPrefs to the device and keeps them between runs.
        /// </summary>
        public static void Save() { }
    }

    public static class Random
    {
        static readonly System.Random rng = new System.Random();
        /// <summary>
        /// NextDouble stays below 1, so max itself is never returned here, while Unity's float
        /// Range can return max.
        /// </summary>
        public static float Range(float min, float max) => min + (float)rng.NextDouble() * (max - min);
    }

    public static class Mathf
    {
        public static int Min(int a, int b) => Math.Min(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
    }

    public static class SystemInfo
    {
        /// <summary>
        /// This stub returns the machine name, so two machines with the same name get the same
        /// value; Unity returns a device-specific identifier.
        /// </summary>
        public static string deviceUniqueIdentifier => Environment.MachineName;
    }

    public class Sprite : Object { public Sprite(string name) { this.name = name; } }

    public class AudioClip : Object { public AudioClip(string name) { this.name = name; } }

    /// <summary>A device stand-in: playing a clip logs its name.</summary>
    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip) => Debug.Log("Sound: " + clip.name);
    }

    public class CanvasGroup : Behaviour { public float alpha = 1f; }

    /// <summary>The Android bridge stand-in: currentActivity.moveTaskToBack logs and returns true.</summary>
    public class AndroidJavaObject : IDisposable
    {
        protected readonly string className;
        public AndroidJavaObject(string className) { this.className = className; }
        public T Call<T>(string methodName, params object[] args)
        {
            Debug.Log("Android: " + className + "." + methodName + "(" + string.Join(", ", args) + ")");
            return (T)(object)true;
        }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
        public T GetStatic<T>(string fieldName) => (T)(object)new AndroidJavaObject(fieldName);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field)]
    public class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke()
        {
            foreach (var l in listeners.ToList()) Engine.Safe(() => l());
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }
    public interface ISelectHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler { void OnDeselect(BaseEventData eventData); }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Loads at the end of the frame: the scene's objects go, then the host builds the named one.</summary>
        public static void LoadScene(string sceneName) => Engine.sceneToLoad = sceneName;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour { }

    public class Image : Graphic { public Sprite sprite; }

    public class Text : Graphic { public string text = ""; }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public Image image { get => targetImage ?? GetComponent<Image>(); set => targetImage = value; }
        Image targetImage;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : Events.UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    /// <summary>
    /// The value is stored as given here; Unity clamps a Slider's value to its minValue to maxValue
    /// range, 0 to 1 by default.
    /// </summary>
    public class Slider : Selectable { public float value; }

    public class InputField : Selectable
    {
        public enum ContentType { Standard, Password }
        public string text = "";
        public ContentType contentType;
        /// <summary>
        /// Does nothing here; in Unity it rebuilds the field's shown label from text right away.
        /// </summary>
        public void ForceLabelUpdate() { }
    }
}

namespace UnityEngine.Networking
{
    public class UploadHandler { internal byte[] data; }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public class DownloadHandler { public string text { get; internal set; } = ""; }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    /// <summary>Real HTTP through HttpClient.</summary>
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        /// <summary>
        /// Every request here gives up after 30 seconds with ConnectionError and "Request timed
        /// out". Unity's UnityWebRequest has no timeout unless its timeout property is set.
        /// </summary>
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        readonly string url, method;
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        public UploadHandler uploadHandler;
        public DownloadHandler downloadHandler;
        public Result result { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };
        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, "DELETE");

        public static UnityWebRequest PostWwwForm(string uri, string form)
        {
            var www = new UnityWebRequest(uri, "POST") { uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(form)), downloadHandler = new DownloadHandlerBuffer() };
            www.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
            return www;
        }

        public void SetRequestHeader(string name, string value) => headers[name] = value;

        public void Dispose() { }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation();
            result = Result.InProgress;
            Task.Run(async () =>
            {
                try
                {
                    var req = new HttpRequestMessage(new HttpMethod(method), url);
                    if (uploadHandler != null)
                    {
                        req.Content = new ByteArrayContent(uploadHandler.data);
                        if (headers.TryGetValue("Content-Type", out var type))
                            req.Content.Headers.TryAddWithoutValidation("Content-Type", type);
                    }
                    foreach (var h in headers)
                        if (h.Key != "Content-Type") req.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    using var res = await http.SendAsync(req);
                    string body = await res.Content.ReadAsStringAsync();
                    responseCode = (long)res.StatusCode;
                    if (downloadHandler != null) downloadHandler.text = body;
                    if (res.IsSuccessStatusCode) result = Result.Success;
                    else { result = Result.ProtocolError; error = "HTTP/1.1 " + responseCode + " " + res.ReasonPhrase; }
                }
                catch (TaskCanceledException) { result = Result.ConnectionError; error = "Request timed out"; }
                catch (Exception e) { result = Result.ConnectionError; error = "Cannot connect to destination host (" + e.Message + ")"; }
                op.isDone = true;
            });
            return op;
        }
    }
}
