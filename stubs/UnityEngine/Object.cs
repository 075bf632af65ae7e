// Stand-in for UnityEngine.CoreModule's object model: Object, GameObject, Component, Behaviour,
// MonoBehaviour, ScriptableObject and the host's fixed-step loop. No rendering, no real physics.
// Prefabs (from bundles, resources, PrefabAPI) are not live; objects made by Instantiate or
// new GameObject are: there Awake runs when a component is added or cloned, Start before the
// first fixed step, and Engine.FixedStep runs FixedUpdate on every live, active behaviour.
// Destroy with a delay removes the object once that much game time has passed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0 }

    public class Object
    {
        internal static readonly object sync = new object();
        internal static readonly List<Object> all = new List<Object>();
        internal static readonly List<(Object obj, float time)> timedDestroys = new List<(Object, float)>();
        [NonSerialized] internal bool destroyed;
        private string objectName = "";

        public Object() { lock (sync) all.Add(this); }

        public virtual string name { get => objectName; set => objectName = value; }
        public HideFlags hideFlags;

        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool aGone = !a, bGone = !b;
            return aGone || bGone ? aGone && bGone : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        internal virtual Object Copy() => (Object)MemberwiseClone();

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            if (original is GameObject go) return GameObject.CloneTree(go, parent, false) as T;
            // A component is copied on its own here, still pointing at the same GameObject and not
            // added to its list; Unity's Instantiate of a component clones its whole GameObject
            // and returns the matching component.
            var copy = (T)original.Copy();
            copy.destroyed = false;
            copy.name = original.name + "(Clone)";
            lock (sync) all.Add(copy);
            return copy;
        }

        /// <summary>
        /// Destruction happens at once here; Unity's Destroy defers it to the end of the current
        /// frame, so there the object still answers as alive until then.
        /// </summary>
        public static void Destroy(Object obj) => DestroyImmediate(obj);

        public static void Destroy(Object obj, float t)
        {
            lock (sync) timedDestroys.Add((obj, Time.fixedTime + t));
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!obj) return;
            lock (sync)
            {
                if (obj is GameObject go)
                {
                    foreach (var t in go.transform.children.ToArray()) DestroyImmediate(t.gameObject);
                    go.transform.SetParent(null);
                    foreach (var c in go.components) { c.destroyed = true; all.Remove(c); }
                }
                else if (obj is Component c)
                    c.gameObject.components.Remove(c);
                obj.destroyed = true;
                all.Remove(obj);
            }
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject owner;
        public GameObject gameObject => owner;
        public Transform transform => owner.transform;
        public override string name { get => owner.name; set => owner.name = value; }
        public T GetComponent<T>() => owner.GetComponent<T>();
        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => owner.GetComponentsInChildren<T>();
        public T[] GetComponents<T>() => owner.GetComponents<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
        [NonSerialized] internal bool started;

        internal void Call(string method)
        {
            for (var t = GetType(); t != typeof(Behaviour); t = t.BaseType)
            {
                var m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) { m.Invoke(this, null); return; }
            }
        }
    }

    public class MonoBehaviour : Behaviour { }

    public class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool isPrefab;
        public int layer;
        public bool activeSelf { get; private set; } = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            Attach(new Transform());
        }

        public GameObject gameObject => this;
        public Transform transform => (Transform)components[0];
        internal bool isLive => !transform.root.gameObject.isPrefab;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) => activeSelf = value;

        private Component Attach(Component c)
        {
            c.owner = this;
            lock (sync) components.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = Attach((Component)Activator.CreateInstance(type, true));
            // Awake runs here even on an inactive GameObject; Unity waits until the object first
            // becomes active.
            if (isLive && c is Behaviour b) b.Call("Awake");
            return c;
        }

        public T GetComponent<T>()
        {
            for (int i = 0; i < components.Count; i++)
                if (components[i] is T t) return t;
            return default;
        }

        public T[] GetComponents<T>() => components.ToArray().OfType<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        /// <summary>
        /// Inactive children are searched too; Unity's overload without arguments skips inactive
        /// GameObjects.
        /// </summary>
        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            Collect(found);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found)
        {
            found.AddRange(components.ToArray().OfType<T>());
            foreach (var child in transform.children.ToArray()) child.gameObject.Collect(found);
        }

        /// <summary>Deep-clones a hierarchy, re-pointing references inside it and sharing the rest.</summary>
        internal static GameObject CloneTree(GameObject original, Transform parent, bool prefab)
        {
            var map = new Dictionary<Object, Object>();
            var root = CopyObjects(original, map);
            root.name = original.name + "(Clone)";
            root.isPrefab = prefab;
            root.transform.SetParent(parent, false);
            foreach (var pair in map)
                if (pair.Key is Component source && !(source is Transform))
                    for (var t = source.GetType(); t != typeof(Component); t = t.BaseType)
                        foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                            if (!f.IsNotSerialized && !f.IsInitOnly) f.SetValue(pair.Value, Remap(f.GetValue(source), map));
            if (root.isLive)
            {
                var behaviours = root.GetComponentsInChildren<Behaviour>();
                foreach (var b in behaviours) b.Call("Awake");
                // Start runs at once after Awake for every behaviour in the clone, inactive or
                // disabled ones too; Unity calls Start later, before the first update of a
                // behaviour that is active and enabled.
                foreach (var b in behaviours) { b.started = true; b.Call("Start"); }
            }
            return root;
        }

        private static GameObject CopyObjects(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { layer = source.layer, activeSelf = source.activeSelf };
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (var c in source.components.Skip(1))
                map[c] = copy.Attach((Component)Activator.CreateInstance(c.GetType(), true));
            foreach (var child in source.transform.children)
                CopyObjects(child.gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case Array array:
                    var arrayCopy = (Array)array.Clone();
                    for (int i = 0; i < array.Length; i++) arrayCopy.SetValue(Remap(array.GetValue(i), map), i);
                    return arrayCopy;
                case IList list when value.GetType().IsGenericType:
                    var listCopy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) listCopy.Add(Remap(item, map));
                    return listCopy;
            }
            var type = value.GetType();
            if (type.IsValueType && !type.IsPrimitive && !type.IsEnum && type.Assembly == typeof(Object).Assembly)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    f.SetValue(value, Remap(f.GetValue(value), map));
            return value;
        }
    }

    /// <summary>The host's loop: one call is one fixed step of the game.</summary>
    public static class Engine
    {
        public static void FixedStep()
        {
            Behaviour[] behaviours;
            lock (Object.sync)
                behaviours = Object.all.OfType<GameObject>().Where(g => g.isLive && g.activeInHierarchy)
                    .SelectMany(g => g.components.OfType<Behaviour>()).ToArray();
            // Start is called without checking enabled, so a disabled behaviour starts here; Unity
            // calls Start only once the behaviour is enabled.
            foreach (var b in behaviours.Where(b => !b.started)) { b.started = true; b.Call("Start"); }
            foreach (var b in behaviours)
                if (b && b.enabled) b.Call("FixedUpdate");
            Time.fixedTime += Time.fixedDeltaTime;
            Object[] due;
            lock (Object.sync)
            {
                due = Object.timedDestroys.Where(d => d.time <= Time.fixedTime).Select(d => d.obj).ToArray();
                Object.timedDestroys.RemoveAll(d => d.time <= Time.fixedTime);
            }
            foreach (var obj in due) Object.Destroy(obj);
        }
    }

    public static class Time
    {
        public static float fixedDeltaTime = 0.02f;
        public static float fixedTime;
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            lock (Object.sync) return Object.all.OfType<T>().ToArray();
        }
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();
        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
    }
}
