// Stand-in for the Unity engine's scene objects and its frame loop. It holds the objects'
// state and runs scripts the way the engine does; it draws nothing. Engine.Reset and
// Engine.Frame are the host's side: the program that loads a scene calls them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName = "";

        public virtual string name { get { return objectName; } set { objectName = value; } }

        static bool IsNull(Object o) { return (object)o == null || o.destroyed; }

        public static bool operator ==(Object a, Object b) {
            return IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        /// <summary>Marks the object destroyed, so it compares equal to null from then on.</summary>
        public static void Destroy(Object obj) { if ((object)obj != null) obj.destroyed = true; }

        /// <summary>Copies a GameObject with its children and components; references inside the
        /// copy point at the copy.</summary>
        public static T Instantiate<T>(T original) where T : Object {
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree((GameObject)(Object)original, null, map);
            foreach (Object clone in map.Values) {
                for (Type t = clone.GetType(); t != typeof(Object); t = t.BaseType) {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                        var value = f.GetValue(clone) as Object;
                        if ((object)value != null && map.ContainsKey(value)) f.SetValue(clone, map[value]);
                    }
                }
            }
            return (T)(Object)copy;
        }

        static GameObject CloneTree(GameObject original, Transform parent, Dictionary<Object, Object> map) {
            var copy = new GameObject(original.name);
            copy.layer = original.layer;
            copy.activeSelf = original.activeSelf;
            map[original] = copy;
            foreach (Component c in original.components) {
                var clone = (Component)c.MemberwiseClone();
                clone.gameObject = copy;
                if (clone is Transform tr) {
                    tr.children = new List<Transform>();
                    tr.parentTransform = null;
                    copy.components[0] = tr;
                    copy.transform = tr;
                    if (parent == null) {
                        tr.localPosition = original.transform.position;
                        tr.localRotation = original.transform.rotation;
                    } else {
                        tr.parentTransform = parent;
                        parent.children.Add(tr);
                    }
                } else {
                    // Unity runs Awake and OnEnable of an active copy inside Instantiate; here the
                    // copy's scripts start over and wait for the next Engine.Frame.
                    if (clone is MonoBehaviour b) b.awoken = b.started = false;
                    copy.components.Add(clone);
                }
                map[c] = clone;
            }
            foreach (Transform child in original.transform.children) CloneTree(child.gameObject, copy.transform, map);
            return copy;
        }

        public static T FindObjectOfType<T>() where T : Object {
            return Engine.objects.Where(go => go.activeInHierarchy).Select(go => go.GetComponent<T>()).FirstOrDefault(c => (object)c != null);
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public int layer;

        public Transform transform { get; internal set; }
        public bool activeSelf { get; internal set; } = true;

        public bool activeInHierarchy {
            get { return !destroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public GameObject(string name, params Type[] componentTypes) {
            this.name = name;
            transform = componentTypes.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            components.Add(transform);
            foreach (Type t in componentTypes) {
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
            }
            Engine.objects.Add(this);
        }

        public static GameObject Find(string name) {
            return Engine.objects.FirstOrDefault(go => go.activeInHierarchy && go.name == name);
        }

        public static GameObject CreatePrimitive(PrimitiveType type) {
            var go = new GameObject(type.ToString());
            go.AddComponent<Renderer>();
            return go;
        }

        /// <summary>
        /// Unity calls Awake and OnEnable of a script added to an active object at once; here they
        /// wait for the next Engine.Frame.
        /// </summary>
        public Component AddComponent(Type type) {
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public T GetComponent<T>() {
            foreach (Component c in components) {
                if (c is T found) return found;
            }
            return default(T);
        }

        /// <summary>Calls OnDisable and OnEnable at once on the live behaviours whose state changes.</summary>
        public void SetActive(bool value) {
            if (activeSelf == value) return;
            // Only scripts already awoken are counted, so activating an object whose scripts never
            // ran calls nothing now. Unity would run their Awake and OnEnable here; this stub
            // leaves them to the next frame.
            List<Behaviour> before = Engine.EnabledLive(this);
            activeSelf = value;
            List<Behaviour> after = Engine.EnabledLive(this);
            foreach (Behaviour b in before.Except(after)) Engine.Call(b, "OnDisable");
            foreach (Behaviour b in after.Except(before)) Engine.Call(b, "OnEnable");
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform { get { return gameObject.transform; } }

        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;

        public bool enabled {
            get { return isEnabled; }
            set {
                if (isEnabled == value) return;
                isEnabled = value;
                var mb = this as MonoBehaviour;
                if (mb != null && mb.awoken && gameObject.activeInHierarchy) Engine.Call(this, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }

        public static void print(object message) { Debug.Log(message); }
    }

    public class Transform : Component
    {
        internal Transform parentTransform;
        internal List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Vector3 position {
            // Parent scale is left out; Unity's world position also applies each parent's scale.
            get { return parentTransform == null ? localPosition : parentTransform.position + parentTransform.rotation * localPosition; }
            set { localPosition = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position); }
        }

        public Quaternion rotation {
            get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
            set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 localEulerAngles {
            get { return localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        /// <summary>Setting the parent keeps the world pose.</summary>
        public Transform parent {
            get { return parentTransform; }
            set {
                Vector3 p = position;
                Quaternion r = rotation;
                if (parentTransform != null) parentTransform.children.Remove(this);
                parentTransform = value;
                if (value != null) value.children.Add(this);
                position = p;
                rotation = r;
            }
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 right { get { return rotation * new Vector3(1, 0, 0); } }
        public Vector3 up { get { return rotation * Vector3.up; } }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index) { return children[index]; }

        public void Rotate(Vector3 eulerAngles) { localRotation = localRotation * Quaternion.Euler(eulerAngles); }

        public void LookAt(Transform target) { LookAt(target.position); }

        public void LookAt(Vector3 worldPosition) { rotation = Quaternion.LookRotation(worldPosition - position); }

        /// <summary>A child by name, or a descendant by a path such as "Model/base/attach".</summary>
        public Transform Find(string path) {
            Transform t = this;
            foreach (string part in path.Split('/')) {
                t = t.children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public Transform FindChild(string name) { return Find(name); }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }

    public class Camera : Behaviour
    {
        public Rect rect = new Rect(0, 0, 1, 1);
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
    }

    public class Renderer : Component
    {
        Material instance;

        /// <summary>This renderer's own material.</summary>
        public Material material { get { return instance ?? (instance = new Material()); } set { instance = value; } }

        public Material[] materials { get { return new[] { material }; } }
    }

    /// <summary>Holds its settings; draws nothing.</summary>
    public class LineRenderer : Renderer
    {
        public bool useWorldSpace = true;
        public void SetVertexCount(int count) { }
        public void SetPosition(int index, Vector3 position) { }
        public void SetColors(Color start, Color end) { }
        public void SetWidth(float start, float end) { }
    }

    public class Material : Object
    {
        public Color color = new Color(1, 1, 1);
        public Texture mainTexture;
        public Shader shader;
        public int renderQueue;

        /// <summary>
        /// Only _Color and _MainTex are kept, the properties behind color and mainTexture; Unity's
        /// material stores any property by name.
        /// </summary>
        public void SetColor(string property, Color value) { if (property == "_Color") color = value; }
        public void SetTexture(string property, Texture value) { if (property == "_MainTex") mainTexture = value; }
        // Blend settings and keywords only matter to a renderer, and none runs here.
        public void SetFloat(string property, float value) { }
        public void SetInt(string property, int value) { }
        public void EnableKeyword(string keyword) { }
        public void DisableKeyword(string keyword) { }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Always returns a shader, unlike Unity, which returns null for a name it cannot find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Texture : Object
    {
        public int width;
        public int height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        /// <summary>
        /// Does nothing here; Unity copies pixels from the active render target into the texture.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }
    }

    public struct WebCamDevice
    {
        public string name;
    }

    /// <summary>Plays only a device that devices names.</summary>
    public class WebCamTexture : Texture
    {
        public static WebCamDevice[] devices = new WebCamDevice[0];
        public string deviceName;
        public bool isPlaying;

        public WebCamTexture(string deviceName) : this(deviceName, 640, 480) { }

        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight) {
            this.deviceName = name = deviceName;
            width = requestedWidth;
            height = requestedHeight;
        }

        public void Play() { isPlaying = devices.Any(d => d.name == deviceName); }
        public void Stop() { isPlaying = false; }
    }

    public class TextMesh : Component
    {
        public string text = "";
    }

    /// <summary>The project ships no assets, so nothing is found.</summary>
    public static class Resources
    {
        public static Object Load(string path) { return null; }
    }

    public sealed class Coroutine
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal object waitingFor;
        internal float resumeAt;
        internal int steppedInFrame;
        internal bool done;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public enum PrimitiveType { Sphere }

    public enum CameraClearFlags { Skybox = 1, Nothing = 4 }

    /// <summary>The host's side of the engine: it resets the scene and runs frames.</summary>
    public static class Engine
    {
        internal static List<GameObject> objects = new List<GameObject>();
        static List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static int frameCount;

        /// <summary>Drops every object and all static state.</summary>
        public static void Reset() {
            foreach (GameObject go in objects) {
                go.destroyed = true;
                foreach (Component c in go.components) c.destroyed = true;
            }
            objects = new List<GameObject>();
            coroutines = new List<Coroutine>();
            frameCount = 0;
            Time.time = Time.deltaTime = 0;
            Input.Reset();
            Screen.width = 1920;
            Screen.height = 1080;
            GUIUtility.systemCopyBuffer = "";
            Application.productName = "";
            Application.openedURL = null;
            PlayerPrefs.Reset();
            WebCamTexture.devices = new WebCamDevice[0];
            SteamVR_Controller.Reset();
        }

        public static void Frame(float deltaTime) {
            frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            List<GameObject> live = objects.ToList();
            foreach (GameObject go in live) {
                if (!go.activeInHierarchy) continue;
                foreach (SteamVR_TrackedObject tracked in go.components.OfType<SteamVR_TrackedObject>()) tracked.ApplyPose();
            }
            foreach (GameObject go in live) {
                foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToList()) {
                    if (!go.activeInHierarchy) break;
                    // Unity runs every Awake of a loaded scene before any Start. Here each script
                    // gets Awake, OnEnable and Start in turn, object by object in creation order,
                    // so an earlier object's Start can run before a later one's Awake.
                    if (!b.awoken) {
                        b.awoken = true;
                        Call(b, "Awake");
                        if (b.enabled) Call(b, "OnEnable");
                    }
                    if (!b.enabled) continue;
                    if (!b.started) {
                        b.started = true;
                        Call(b, "Start");
                    }
                    Call(b, "Update");
                }
            }
            foreach (Coroutine c in coroutines.ToList()) {
                // Unity stops a script's coroutines when its object is deactivated; here only
                // destruction ends them, so an inactive object's coroutines keep stepping.
                if (!c.done && !c.owner.destroyed && c.steppedInFrame != frameCount && Ready(c)) Step(c);
            }
            coroutines.RemoveAll(c => c.done || c.owner.destroyed);
            foreach (GameObject go in live) {
                if (!go.activeInHierarchy || go.GetComponent<Camera>() == null) continue;
                foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>()) {
                    if (b.awoken && b.enabled) Call(b, "OnPostRender");
                }
            }
            Input.ClearEdges();
            SteamVR_Controller.ClearEdges();
        }

        internal static List<Behaviour> EnabledLive(GameObject root) {
            var found = new List<Behaviour>();
            if (!root.activeInHierarchy) return found;
            found.AddRange(root.components.OfType<MonoBehaviour>().Where(b => b.awoken && b.enabled));
            foreach (Transform child in root.transform.children) found.AddRange(EnabledLive(child.gameObject));
            return found;
        }

        /// <summary>Calls a script method by name, public or private; an exception is logged and
        /// the frame goes on.</summary>
        internal static void Call(Behaviour b, string method) {
            Type type = b.GetType();
            if (!methods.TryGetValue((type, method), out MethodInfo info)) {
                for (Type t = type; info == null && t != null; t = t.BaseType) {
                    info = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                methods[(type, method)] = info;
            }
            if (info == null) return;
            try {
                info.Invoke(b, null);
            } catch (TargetInvocationException e) {
                Debug.Log(e.InnerException);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
            var c = new Coroutine { routine = routine, owner = owner };
            Step(c);
            if (!c.done) coroutines.Add(c);
            return c;
        }

        static bool Ready(Coroutine c) {
            if (c.waitingFor is WaitForSeconds) return Time.time >= c.resumeAt;
            if (c.waitingFor is Coroutine inner) return inner.done;
            return true;
        }

        static void Step(Coroutine c) {
            c.steppedInFrame = frameCount;
            try {
                c.done = !c.routine.MoveNext();
            } catch (Exception e) {
                Debug.Log(e);
                c.done = true;
            }
            if (c.done) return;
            c.waitingFor = c.routine.Current;
            if (c.waitingFor is WaitForSeconds wait) c.resumeAt = Time.time + wait.seconds;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum BlendMode { One = 1, OneMinusSrcAlpha = 10 }
}
