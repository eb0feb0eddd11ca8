// Stand-in for the Unity engine: objects, components, the transform hierarchy, the lifecycle and Instantiate.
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
        public virtual string name { get; set; }

        // A destroyed object compares equal to null, as in Unity.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object other ? this == other : o is null && destroyed;
        public override int GetHashCode() => base.GetHashCode();
        /// <summary>
        /// The type part is the short class name, while Unity's Object.ToString gives the full
        /// name, such as UnityEngine.GameObject.
        /// </summary>
        public override string ToString() => name + " (" + GetType().Name + ")";

        /// <summary>Destroy takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if (!(obj is null)) Engine.destroyQueue.Add(obj);
        }

        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();

        /// <summary>
        /// Clones the object's whole tree: the scripts' public and [SerializeField] fields and the engine components'
        /// settings are copied, references into the tree point at the clone, everything else starts fresh.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var clone = CloneTree(source, null, map);
            foreach (var pair in map)
                if (pair.Key is Component component)
                    CopyFields(component, (Component)pair.Value, map);
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            clone.Refresh();
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            // The clone keeps the source's name, unlike Unity, which adds "(Clone)" to the name of
            // the root it instantiates.
            var clone = new GameObject(source.name, source.transform.GetType()) { tag = source.tag, active = source.active };
            map[source] = clone;
            map[source.transform] = clone.transform;
            clone.transform.localPosition = source.transform.localPosition;
            clone.transform.localScale = source.transform.localScale;
            clone.transform.rotation = source.transform.rotation;
            if (!(parent is null))
            {
                clone.transform.parentTransform = parent;
                parent.children.Add(clone.transform);
            }
            foreach (var component in source.components)
                if (!(component is Transform))
                    map[component] = clone.Attach(component.GetType());
            foreach (var child in source.transform.children)
                CloneTree(child.gameObject, clone.transform, map);
            return clone;
        }

        static void CopyFields(Component source, Component target, Dictionary<Object, Object> map)
        {
            for (var type = source.GetType(); type != typeof(Component) && type != typeof(Transform); type = type.BaseType)
            {
                bool engine = type.Assembly == typeof(Object).Assembly;
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || !engine && !field.IsPublic && !field.IsDefined(typeof(SerializeField)))
                        continue;
                    var value = field.GetValue(source);
                    if (value is Object obj)
                        field.SetValue(target, map.TryGetValue(obj, out var cloned) ? cloned : obj);
                    else if (value is null || value is string || field.FieldType.IsValueType)
                        field.SetValue(target, value);
                    else if (value is Array array && array.GetType().GetElementType().IsValueType)
                        field.SetValue(target, array.Clone());
                }
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new();
        internal readonly List<Component> components = new();
        internal bool active = true;

        public GameObject(string name = "New Game Object", params Type[] components)
        {
            this.name = name;
            all.Add(this);
            var transformType = components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            transform = (Transform)Attach(transformType);
            foreach (var type in components)
                if (type != transformType)
                    AddComponent(type);
        }

        public Transform transform { get; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parentTransform is null || transform.parentTransform.gameObject.activeInHierarchy);
        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            active = value;
            Refresh();
        }

        internal Component Attach(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        /// <summary>On an active object the new component wakes at once.</summary>
        public Component AddComponent(Type type)
        {
            var component = Attach(type);
            component.Sync(activeInHierarchy);
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>Depth first, on active objects only.</summary>
        public T GetComponentInChildren<T>() => activeInHierarchy ? InChildren<T>() : default;

        T InChildren<T>()
        {
            if (!active) return default;
            var found = GetComponent<T>();
            if (found != null) return found;
            foreach (var child in transform.children)
            {
                found = child.gameObject.InChildren<T>();
                if (found != null) return found;
            }
            return default;
        }

        /// <summary>Wakes, enables or disables the components of this tree after a change of activity.</summary>
        internal void Refresh()
        {
            bool now = activeInHierarchy;
            foreach (var component in components.ToArray())
                component.Sync(now);
            foreach (var child in transform.children.ToArray())
                child.gameObject.Refresh();
        }

        internal void DestroyTree()
        {
            foreach (var child in transform.children.ToArray())
                child.gameObject.DestroyTree();
            foreach (var component in components.ToArray())
                component.DestroyComponent();
            destroyed = true;
            all.Remove(this);
        }
    }

    public class Component : Object
    {
        internal bool awoken, started, enabledState;
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public bool CompareTag(string tag) => gameObject.CompareTag(tag);
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

        internal virtual void Sync(bool active) { }

        internal void DestroyComponent()
        {
            if (destroyed) return;
            Sync(false);
            if (awoken) Call("OnDestroy");
            destroyed = true;
            gameObject.components.Remove(this);
        }

        static readonly Dictionary<(Type, string), MethodInfo> methods = new();

        /// <summary>Runs a script's message; an exception is logged as an error and the caller goes on.</summary>
        internal void Call(string message)
        {
            var key = (GetType(), message);
            if (!methods.TryGetValue(key, out var method))
            {
                for (var type = GetType(); method == null && type != null; type = type.BaseType)
                    method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                methods[key] = method;
            }
            if (method == null) return;
            try
            {
                method.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }
    }

    public class Behaviour : Component
    {
        bool enabledSetting = true;

        public bool enabled
        {
            get => enabledSetting;
            set
            {
                enabledSetting = value;
                if (!(gameObject is null)) Sync(gameObject.activeInHierarchy);
            }
        }

        /// <summary>Awake then OnEnable when first active in hierarchy; OnEnable and OnDisable as it changes.</summary>
        internal override void Sync(bool active)
        {
            if (active && !awoken)
            {
                awoken = true;
                Call("Awake");
            }
            bool shouldRun = active && awoken && enabledSetting && !destroyed;
            if (shouldRun == enabledState) return;
            enabledState = shouldRun;
            Call(shouldRun ? "OnEnable" : "OnDisable");
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = this, routine = routine };
            if (Engine.Step(coroutine)) Engine.coroutines.Add(coroutine);
            return coroutine;
        }
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal float resumeAt;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    /// <summary>Position is the parent's position plus localPosition; scale and rotation do not carry over.</summary>
    public class Transform : Component
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new();
        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Quaternion rotation { get; set; }

        public Vector3 position
        {
            get => parentTransform is null ? localPosition : parentTransform.position + localPosition;
            set => localPosition = parentTransform is null ? value : value - parentTransform.position;
        }

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value);
        }

        /// <summary>Keeps the world position.</summary>
        public void SetParent(Transform newParent)
        {
            var world = position;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            position = world;
            gameObject.Refresh();
        }

        /// <summary>
        /// Only a direct child with exactly this name matches, unlike Unity's Transform.Find, which
        /// also follows a path such as "a/b" down the hierarchy.
        /// </summary>
        public Transform Find(string name) => children.FirstOrDefault(child => child.name == name);
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) { }
    }
}
