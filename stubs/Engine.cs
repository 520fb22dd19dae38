// Stand-in for the Unity engine's object model (Object, GameObject, Component, Transform,
// MonoBehaviour, ScriptableObject, Resources), its clock, its screen, its scene manager and its
// player loop. The engine is not on this machine: this holds only what the plug-in, the example
// and the tests call, and runs it in-process, one frame per EngineLoop.Frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [Flags] public enum HideFlags { None = 0, HideAndDontSave = 61 }

    public class Object
    {
        private static int next;
        // Every object not yet destroyed, in the order it was made.
        internal static readonly List<Object> live = new List<Object>();
        private readonly int id = ++next;
        private bool destroyed;

        public Object() { live.Add(this); }
        public string name { get; set; } = "";
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => id;

        // As in the engine, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object u ? this == u : o == null && destroyed;
        public override int GetHashCode() => id;

        public static void Destroy(Object obj) { if (obj != null) obj.Kill(); }
        internal virtual void Kill() { destroyed = true; live.Remove(this); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject g = target as GameObject ?? (target as Component)?.gameObject;
            if (g != null) g.kept = true;
        }

        public static T[] FindObjectsOfType<T>() where T : Object => live.OfType<T>().ToArray();
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.FindObjectsOfType<T>();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool kept;

        public GameObject(string name) { this.name = name; transform = AddComponent<Transform>(); }
        public Transform transform { get; }
        public int layer { get; set; }

        /// <summary>Makes the component and runs its Awake, as the engine does.</summary>
        public T AddComponent<T>() where T : Component
        {
            T c = Activator.CreateInstance<T>();
            c.gameObject = this;
            components.Add(c);
            EngineLoop.Call(c, "Awake");
            return c;
        }

        // Its children and components go with it.
        internal override void Kill()
        {
            foreach (Transform child in transform) Destroy(child.gameObject);
            foreach (Component c in components.ToArray()) c.Kill();
            transform.parent = null;
            base.Kill();
        }

        internal bool Kept => kept || transform.parent != null && transform.parent.gameObject.Kept;
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => gameObject.components.OfType<T>().ToArray();

        /// <summary>Its own object first, then each parent up to the root.</summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        /// <summary>Its own object first, then its children depth first.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var l = new List<T>(GetComponents<T>());
            foreach (Transform child in transform) l.AddRange(child.GetComponentsInChildren<T>(includeInactive));
            return l.ToArray();
        }

        internal override void Kill() { gameObject?.components.Remove(this); base.Kill(); }
    }

    public class MonoBehaviour : Component { }

    public class ScriptableObject : Object { }

    /// <summary>Position only, no rotation or scale: a child moves with its parent.</summary>
    public sealed class Transform : Component, IEnumerable
    {
        private readonly List<Transform> children = new List<Transform>();
        private Transform above;
        private Vector3 local;

        public Vector3 position
        {
            get => above != null ? above.position + local : local;
            set => local = above != null ? value - above.position : value;
        }

        /// <summary>Setting it keeps the world position, as the engine's default does.</summary>
        public Transform parent
        {
            get => above;
            set
            {
                Vector3 world = position;
                above?.children.Remove(this);
                above = value;
                above?.children.Add(this);
                position = world;
            }
        }

        public Vector3 forward { get; set; } = new Vector3(0f, 0f, 1f);
        public Vector3 up { get; set; } = new Vector3(0f, 1f, 0f);
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
    }

    /// <summary>1920x1080 unless the host sets another size.</summary>
    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    /// <summary>
    /// Stand-in only: the engine's player loop. Each frame advances the clock, runs Update on every
    /// live MonoBehaviour, then OnGUI once for Layout and once for Repaint.
    /// </summary>
    public static class EngineLoop
    {
        public static void Frame(float seconds)
        {
            Time.time += seconds;
            Time.unscaledTime += seconds;
            MonoBehaviour[] all = Object.FindObjectsOfType<MonoBehaviour>();
            foreach (MonoBehaviour b in all) if (b != null) Call(b, "Update");
            foreach (EventType pass in new[] { EventType.Layout, EventType.Repaint })
            {
                Event.current.type = pass;
                if (pass == EventType.Repaint) GUI.drawn.Clear();
                foreach (MonoBehaviour b in all)
                {
                    if (b == null) continue;
                    GUI.color = Color.white;
                    GUI.matrix = Matrix4x4.identity;
                    Call(b, "OnGUI");
                }
            }
        }

        /// <summary>Calls the script's own message method, private or not, if it has one.</summary>
        internal static void Call(object target, string message)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) { m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null); return; }
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        private static Scene active = new Scene { name = "Start" };
        public static event Action<Scene> sceneUnloaded;

        /// <summary>Stand-in only in part: destroys every object not kept by DontDestroyOnLoad,
        /// then raises sceneUnloaded for the scene left.</summary>
        public static void LoadScene(string sceneName)
        {
            foreach (GameObject g in Object.FindObjectsOfType<GameObject>())
                if (g != null && !g.Kept) Object.Destroy(g);
            Scene old = active;
            active = new Scene { name = sceneName };
            sceneUnloaded?.Invoke(old);
        }
    }
}
