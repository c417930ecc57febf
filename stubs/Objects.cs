// Stand-in for Unity's object model (UnityEngine.Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform): only what the game's scripts and the example call. Rotation is about
// z alone, as in the game's 2D scenes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type type;
        public RequireComponent(Type type) { this.type = type; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public class Object
    {
        internal bool destroyed;
        public string name { get; set; }

        static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b) => Alive(a) ? ReferenceEquals(a, b) : !Alive(b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o && this == o;
        public override int GetHashCode() => base.GetHashCode();

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        /// <summary>
        /// Clones the whole hierarchy with its components and their serialized fields (public or
        /// [SerializeField]); references to objects inside the original point to the clone's.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var clones = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject copy = Clone(source, clones);
            foreach (var pair in clones)
                if (pair.Key is Component from && !(from is Transform))
                    CopyFields(from, (Component)pair.Value, clones);
            if (parent != null)
                copy.transform.Reparent(parent);
            else
                copy.Enter(Engine.NewObjectScene);
            return (T)clones[original];
        }

        static GameObject Clone(GameObject source, Dictionary<Object, Object> clones)
        {
            // Every clone keeps its source's name, while Unity adds "(Clone)" to the name of the
            // copied root.
            var copy = new GameObject(source.name, null);
            copy.SetActive(source.activeSelf);
            clones[source] = copy;
            clones[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component c in source.components)
            {
                if (c is Transform)
                    continue;
                Component cc = copy.Attach((Component)Activator.CreateInstance(c.GetType(), true));
                if (c is Behaviour b)
                    ((Behaviour)cc).enabled = b.enabled;
                clones[c] = cc;
            }
            foreach (Transform child in source.transform.children)
                Clone(child.gameObject, clones).transform.Reparent(copy.transform);
            return copy;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> clones)
        {
            for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField)))
                        f.SetValue(to, Remap(f.GetValue(from), clones));
        }

        static object Remap(object value, Dictionary<Object, Object> clones)
        {
            if (value is Object o && clones.TryGetValue(o, out Object clone))
                return clone;
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++)
                    copy.SetValue(Remap(copy.GetValue(i), clones), i);
                return copy;
            }
            // Other reference values, such as lists or plain class instances, are shared between
            // original and clone, whereas Unity's serialization gives the clone its own copies of
            // serializable lists and classes.
            return value;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal SceneData scene;
        bool m_active = true;

        public Transform transform { get; }

        /// <summary>New objects go into the scene being built, else the active scene.</summary>
        public GameObject(string name) : this(name, Engine.NewObjectScene) { }

        internal GameObject(string name, SceneData scene)
        {
            this.name = name;
            transform = (Transform)Attach(new Transform());
            Enter(scene);
        }

        internal void Enter(SceneData scene)
        {
            this.scene = scene;
            scene?.roots.Add(this);
        }

        public bool activeSelf => m_active;

        public bool activeInHierarchy =>
            m_active && !destroyed && (transform.parent == null ? scene != null : transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            bool wasActive = activeInHierarchy;
            m_active = value;
            // Only a change from active to inactive sends anything; turning an object back on
            // sends no OnEnable here, where Unity calls OnEnable on its now active behaviours.
            if (wasActive && !value)
                foreach (Behaviour b in Engine.Collect<Behaviour>(this))
                    Engine.Send(b, "OnDisable");
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T t)
                    return t;
            return default;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Adds the components named by [RequireComponent] first, as Unity does.</summary>
        Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (!r.type.IsAbstract && components.Find(r.type.IsInstanceOfType) == null)
                    AddComponent(r.type);
            return Attach((Component)Activator.CreateInstance(type, true));
        }

        internal Component Attach(Component c)
        {
            c.gameObject = this;
            // The name is copied once, so renaming the object later leaves its components' names
            // unchanged, whereas in Unity a component's name is always its object's name.
            c.name = name;
            components.Add(c);
            return c;
        }

        internal void Destroy()
        {
            destroyed = true;
            foreach (Component c in components)
                c.destroyed = true;
            foreach (Transform child in transform.children)
                child.gameObject.Destroy();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        bool m_enabled = true;

        public bool enabled
        {
            get => m_enabled;
            set
            {
                bool was = isActiveAndEnabled;
                m_enabled = value;
                // Enabling sends no OnEnable here, unlike Unity; only a change from active to
                // disabled sends OnDisable.
                if (was && !value)
                    Engine.Send(this, "OnDisable");
            }
        }

        public bool isActiveAndEnabled => m_enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        /// <summary>Runs to the first yield at once; `yield return null` resumes next frame.</summary>
        public void StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
    }

    public class Transform : Component
    {
        Vector3 m_localPosition;
        Vector3 m_localScale = Vector3.one;
        Transform m_parent;
        internal readonly List<Transform> children = new List<Transform>();

        public Quaternion localRotation { get; set; }
        public Vector3 localPosition { get => m_localPosition; set => m_localPosition = value; }
        public Vector3 localScale { get => m_localScale; set => m_localScale = value; }

        public Transform parent
        {
            get => m_parent;
            set
            {
                Vector3 p = position;
                Quaternion r = rotation;
                // World position and rotation are restored after the move but world scale is not,
                // whereas Unity's parent setter also adjusts localScale to keep the world scale.
                Reparent(value);
                position = p;
                rotation = r;
            }
        }

        /// <summary>Moves this object under another parent, keeping its local values.</summary>
        internal void Reparent(Transform newParent)
        {
            if (m_parent != null)
                m_parent.children.Remove(this);
            else
                gameObject.scene?.roots.Remove(gameObject);
            m_parent = newParent;
            if (newParent == null)
                gameObject.Enter(gameObject.scene);
            else
            {
                newParent.children.Add(this);
                gameObject.scene = newParent.gameObject.scene;
            }
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public Vector3 lossyScale => m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale);

        public Vector3 position
        {
            get => m_parent == null ? m_localPosition : m_parent.position + m_parent.rotation * Vector3.Scale(m_parent.lossyScale, m_localPosition);
            set
            {
                if (m_parent == null)
                {
                    m_localPosition = value;
                    return;
                }
                Vector3 local = Quaternion.Euler(0, 0, -m_parent.rotation.angle) * (value - m_parent.position);
                Vector3 s = m_parent.lossyScale;
                m_localPosition = new Vector3(local.x / s.x, local.y / s.y, local.z / s.z);
            }
        }

        public Quaternion rotation
        {
            get => m_parent == null ? localRotation : Quaternion.Euler(0, 0, m_parent.rotation.angle + localRotation.angle);
            set => localRotation = m_parent == null ? value : Quaternion.Euler(0, 0, value.angle - m_parent.rotation.angle);
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value.x, value.y, value.z); }

        /// <summary>Moves along the object's own axes.</summary>
        public void Translate(Vector3 translation) => position += rotation * translation;

        public void Rotate(Vector3 eulers) => Rotate(eulers.x, eulers.y, eulers.z);
        /// <summary>
        /// Only the z angle is applied; x and y are ignored, unlike Unity.
        /// </summary>
        public void Rotate(float xAngle, float yAngle, float zAngle) => localRotation = Quaternion.Euler(0, 0, localRotation.angle + zAngle);
    }
}
