// Stand-in for the Unity engine: its object model and the lifecycle messages the module relies on.
// Nothing is rendered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        private bool _destroyed;

        // False when null or destroyed, as in Unity.
        public static implicit operator bool(Object obj) => obj != null && !obj._destroyed;

        /// <summary>
        /// Destruction takes effect at once here, unlike Unity, which finishes destroying the
        /// object after the current frame's update loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!obj)
                return;
            if (obj is GameObject go)
                foreach (var component in go.components.ToArray())
                    Destroy(component);
            if (obj is Component c)
            {
                if (c is Behaviour b && b.enabled && c.gameObject.activeSelf)
                    c.Send("OnDisable");
                c.Send("OnDestroy");
                c.gameObject.components.Remove(c);
            }
            obj._destroyed = true;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public string tag = "Untagged";
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name)
        {
            this.name = name;
        }

        public void SetActive(bool value)
        {
            if (value == activeSelf)
                return;
            activeSelf = value;
            foreach (var b in components.OfType<Behaviour>().Where(b => b.enabled).ToArray())
                b.Send(value ? "OnEnable" : "OnDisable");
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            var c = (Component)Activator.CreateInstance(componentType);
            c.gameObject = this;
            c.name = name;
            components.Add(c);
            // Awake runs here even when the object is inactive, unlike Unity, which delays it
            // until the object becomes active.
            c.Send("Awake");
            if (activeSelf && c is Behaviour)
                c.Send("OnEnable");
            return c;
        }

        public T GetComponent<T>() => GetComponents<T>().FirstOrDefault();

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        // Calls a message method (such as OnEnable) the way Unity does, private or not.
        internal void Send(string message) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (value == _enabled)
                    return;
                _enabled = value;
                if (gameObject.activeSelf)
                    Send(value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour { }

    public class Camera : Behaviour
    {
        private static readonly List<Camera> s_cameras = new List<Camera>();

        public Camera()
        {
            s_cameras.Add(this);
        }

        /// <summary>
        /// Unlike Unity, which returns the first enabled camera with the tag, this stub skips only
        /// destroyed cameras.
        /// </summary>
        public static Camera main => s_cameras.FirstOrDefault(c => c && c.gameObject.tag == "MainCamera");
    }

    // The loaded assets hold their file's content; nothing compiles or draws them.
    public class Asset : Object
    {
        public string text;
    }

    public class Shader : Asset { }

    public class ComputeShader : Asset { }

    public class Texture2D : Asset { }

    public static class Application
    {
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogError(object message) => Console.Error.WriteLine(message);
    }
}
