// Stand-in for Unity's engine (UnityEngine): only what this project calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum HideFlags
    {
        None = 0, HideAndDontSave = 61
    }

    public class Object
    {
        public virtual string name { get; set; } = "";
        public HideFlags hideFlags { get; set; }

        // Instantiate's copy; types holding arrays or lists override it to copy them too.
        protected virtual Object Clone() => (Object)MemberwiseClone();

        public static T Instantiate<T>(T original) where T : Object
        {
            T copy = (T)original.Clone();
            copy.name = original.name + "(Clone)";
            return copy;
        }

        // A component leaves its GameObject; a GameObject leaves the scene with its components.
        // Other objects hold only managed memory, so the stand-in keeps nothing for them.
        public static void DestroyImmediate(Object obj)
        {
            if (obj is Component c) c.gameObject?.components.Remove(c);
            else if (obj is GameObject go) GameObject.scene.Remove(go);
        }

        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.scene.SelectMany(go => go.components.Prepend<Object>(go)).OfType<T>().ToArray();
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            scene.Add(this);
        }

        public Transform transform { get; }
        // Kept as set; nothing here draws by layer.
        public int layer { get; set; }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour { }

    // Transforms have no parents here: local and world space are the same.
    public class Transform : Component
    {
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        // No parents here, so the world scale is the local one.
        public Vector3 lossyScale => localScale;
        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(localScale, p);
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public void LookAt(Vector3 target) => rotation = Quaternion.LookRotation(target - position, Vector3.up);
    }

    public static class Debug
    {
        public static void LogWarning(object message) => Console.Error.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    public class RangeAttribute : Attribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }
}
