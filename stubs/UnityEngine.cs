// Stand-in for the Unity engine (UnityEngine): objects, GameObjects and their components,
// transforms, behaviours run frame by frame, maths and colours. Time.RunFrame() plays one frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    public class Object
    {
        static int nextId;
        /// <summary>Every object not yet destroyed, in creation order.</summary>
        internal static readonly List<Object> live = new List<Object>();
        readonly int id = ++nextId;
        internal bool destroyed;
        string objectName = "";
        public HideFlags hideFlags;

        public Object() { live.Add(this); }

        public virtual string name { get => objectName; set => objectName = value; }
        public int GetInstanceID() => id;

        public static void Destroy(Object o)
        {
            if (o == null) return;
            // Destruction is immediate in this stub, so the object compares equal to null at once,
            // where Unity waits until the end of the current frame.
            o.OnDestroyed();
        }

        internal virtual void OnDestroyed() { destroyed = true; live.Remove(this); }

        /// <summary>Unity copies any object; the plug-in only copies materials.</summary>
        internal virtual Object Copy() => throw new NotSupportedException("the stand-in copies materials only");

        public static T Instantiate<T>(T original) where T : Object
        {
            var c = (T)original.Copy();
            c.name = original.name + "(Clone)";
            return c;
        }

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object =>
            live.OfType<T>().Where(o => includeInactive || !(o is Component c) || c.gameObject.activeInHierarchy).ToArray();

        /// <summary>There are no scenes to unload here.</summary>
        public static void DontDestroyOnLoad(Object o) { }

        internal static Object FindByInstanceID(int id) => live.FirstOrDefault(o => o.id == id);

        // A destroyed object compares equal to null, as in Unity.
        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object u ? this == u : o is null && this == null;
        public override int GetHashCode() => id;
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool active = true;
        public Transform transform { get; }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            // Only RectTransform among the listed types has any effect in this stub, where Unity
            // also adds every other component type given.
            transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            transform.gameObject = this;
            this.components.Add(transform);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>Awake runs inside AddComponent, then OnEnable when the object is active.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            components.Add(c);
            if (c is MonoBehaviour b)
            {
                // Awake runs even on an inactive object in this stub, where Unity holds it back
                // until the object first becomes active.
                b.Call("Awake");
                if (activeInHierarchy && !b.destroyed) b.Call("OnEnable");
            }
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(GameObject g, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !g.activeInHierarchy) return;
            found.AddRange(g.components.OfType<T>());
            foreach (var c in g.transform.children) Collect(c.gameObject, includeInactive, found);
        }

        /// <summary>Behaviours whose object leaves or enters the hierarchy's active part get OnDisable or OnEnable.</summary>
        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            active = value;
            if (was != activeInHierarchy) Notify(this, activeInHierarchy);
        }

        static void Notify(GameObject g, bool on)
        {
            foreach (var b in g.components.OfType<MonoBehaviour>().ToList())
                if (b.enabled) b.Call(on ? "OnEnable" : "OnDisable");
            foreach (var c in g.transform.children.ToList())
                if (c.gameObject.active) Notify(c.gameObject, on);
        }

        internal override void OnDestroyed()
        {
            if (destroyed) return;
            if (activeInHierarchy) Notify(this, false);
            transform.SetParent(null);
            DestroyTree(this);
        }

        static void DestroyTree(GameObject g)
        {
            foreach (var c in g.transform.children.ToList()) DestroyTree(c.gameObject);
            foreach (var c in g.components) { c.destroyed = true; live.Remove(c); }
            g.destroyed = true;
            live.Remove(g);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        internal override void OnDestroyed()
        {
            // OnDisable is sent but OnDestroy never is in this stub, where Unity also sends
            // OnDestroy to a destroyed behaviour.
            if (this is MonoBehaviour b && b.enabled && gameObject.activeInHierarchy) b.Call("OnDisable");
            gameObject.components.Remove(this);
            base.OnDestroyed();
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;

        public Transform parent { get => parentTransform; set => SetParent(value); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            // worldPositionStays is ignored in this stub, where Unity, given true, adjusts the
            // local values to keep the world position.
            parentTransform?.children.Remove(this);
            parentTransform = p;
            p?.children.Add(this);
        }

        /// <summary>A child by name, or a descendant by an "a/b" path.</summary>
        public Transform Find(string path)
        {
            var t = this;
            foreach (var n in path.Split('/'))
                if ((t = t.children.FirstOrDefault(c => c.name == n)) == null) return null;
            return t;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition, sizeDelta;

        /// <summary>The rect around the pivot: sizeDelta plus the parent's size between the anchors.</summary>
        public Rect rect
        {
            get
            {
                var size = sizeDelta;
                if (parent is RectTransform p)
                {
                    var ps = p.rect;
                    size = new Vector2(size.x + ps.width * (anchorMax.x - anchorMin.x), size.y + ps.height * (anchorMax.y - anchorMin.y));
                }
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        /// <summary>The pivot on the screen: an overlay canvas at scale 1, its root at the origin.</summary>
        public Vector3 position
        {
            get
            {
                if (!(parent is RectTransform p)) return new Vector3(anchoredPosition.x, anchoredPosition.y, 0);
                var o = p.position;
                var r = p.rect;
                float ax = anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x, ay = anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y;
                return new Vector3(o.x + r.x + r.width * ax + anchoredPosition.x, o.y + r.y + r.height * ay + anchoredPosition.y, 0);
            }
        }
    }

    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // The camera, rotation and scale are ignored and the answer is always true in this
            // stub, where Unity returns false when the point cannot be projected onto the
            // rectangle.
            var o = rect.position;
            localPoint = new Vector2(screenPoint.x - o.x, screenPoint.y - o.y);
            return true;
        }
    }

    public class Camera : MonoBehaviour { }

    public class MonoBehaviour : Component
    {
        /// <summary>
        /// A plain field in this stub, so changing it sends no OnEnable or OnDisable, as Unity
        /// would.
        /// </summary>
        public bool enabled = true;
        internal bool started;

        /// <summary>Runs a Unity message by name; an exception is logged, as Unity does, and play goes on.</summary>
        internal void Call(string message)
        {
            var m = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            try { m?.Invoke(this, null); }
            catch (TargetInvocationException e) { Console.WriteLine($"[Unity] exception in {GetType().Name}.{message}: {e.InnerException}"); }
        }
    }

    public class ScriptableObject : Object { }

    /// <summary>Frames are played by hand here; each moves the clocks on by a fixed step.</summary>
    public static class Time
    {
        public const float FrameStep = 0.02f;
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }

        /// <summary>One frame: Start for behaviours new to it, Update for every active one, then the canvas layout.</summary>
        public static void RunFrame()
        {
            var all = Object.live.OfType<MonoBehaviour>().Where(b => b.enabled && b.gameObject.activeInHierarchy).ToList();
            foreach (var b in all)
                if (!b.started && !b.destroyed) { b.started = true; b.Call("Start"); }
            foreach (var b in all)
                if (!b.destroyed && b.enabled && b.gameObject.activeInHierarchy) b.Call("Update");
            Canvas.ForceUpdateCanvases();
            unscaledTime += FrameStep; realtimeSinceStartup += FrameStep;
        }
    }

    public static class Application
    {
        public static string persistentDataPath = "";
        /// <summary>The last address handed to the system; there is no browser or file manager here.</summary>
        public static string openedURL;
        public static void OpenURL(string url) { openedURL = url; Console.WriteLine($"[Unity] open {url}"); }
    }

    public static class GUIUtility
    {
        /// <summary>
        /// A plain field in this stub, where Unity reads and writes the system clipboard.
        /// </summary>
        public static string systemCopyBuffer = "";
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.live.OfType<T>().ToArray();
    }

    /// <summary>Unity's JSON: public fields; Unity objects in them are kept by reference.</summary>
    public static class JsonUtility
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings { Converters = { new ByReference() } };
        public static string ToJson(object o) => JsonConvert.SerializeObject(o, settings);
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, settings);

        class ByReference : JsonConverter
        {
            public override bool CanConvert(Type t) => typeof(Object).IsAssignableFrom(t);
            public override void WriteJson(JsonWriter w, object value, JsonSerializer s) =>
                new JObject { ["instanceID"] = ((Object)value).GetInstanceID() }.WriteTo(w);
            public override object ReadJson(JsonReader r, Type t, object existing, JsonSerializer s) =>
                r.TokenType == JsonToken.Null ? null : Object.FindByInstanceID((int)JObject.Load(r)["instanceID"]);
        }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0, 0);
        public static Vector2 one => new Vector2(1, 1);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public float xMin => x;
        public float yMin => y;
        public Vector2 size => new Vector2(width, height);
    }

    public static class Mathf
    {
        public static float Clamp(float v, float lo, float hi) => v < lo ? lo : v > hi ? hi : v;
        public static int Clamp(int v, int lo, int hi) => v < lo ? lo : v > hi ? hi : v;
        public static float Clamp01(float v) => Clamp(v, 0f, 1f);
        public static int RoundToInt(float v) => (int)Math.Round(v);
        public static float Max(float a, float b) => a > b ? a : b;
        public static float Min(float a, float b) => a < b ? a : b;
    }

    public static class Random
    {
        static readonly System.Random rng = new System.Random();
        /// <summary>
        /// Never reaches 1 in this stub, since NextDouble stays below 1, where Unity's value can be
        /// 1.
        /// </summary>
        public static float value => (float)rng.NextDouble();
        public static float Range(float min, float max) => min + (max - min) * value;
    }
}
