// Stand-in for Unity's UnityEngine assembly (the engine can't run here): objects, game objects,
// components, copying and destroying, and the Awake/OnDestroy messages as the engine sends them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
    public enum HideFlags { None = 0, DontUnloadUnusedAsset = 32 }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public class Object {
        static int s_lastId;
        readonly int m_id = ++s_lastId;
        internal bool m_destroyed;

        public virtual string name { get; set; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID () => m_id;

        /// A destroyed object compares equal to null, as in the engine.
        static bool IsNull (Object o) => ReferenceEquals(o, null) || o.m_destroyed;
        public static bool operator == (Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator != (Object a, Object b) => !(a == b);
        public override bool Equals (object other) => other is Object o && this == o;
        public override int GetHashCode () => m_id;

        /// <summary>
        /// The object is torn down at once: it compares equal to null, its components leave the
        /// game object and OnDestroy runs before this call returns. Unity defers destruction until
        /// the end of the current frame.
        /// </summary>
        public static void Destroy (Object obj) {
            if (obj == null) return;
            if (obj is GameObject go) {
                if (go.transform.parent != null) go.transform.parent.m_children.Remove(go.transform);
                go.DestroyTree();
            } else if (obj is Component c) {
                c.gameObject.m_components.Remove(c);
                c.Destroyed();
            } else obj.m_destroyed = true;
        }

        /// Copies the game object (or the component's game object) with its whole hierarchy: public and
        /// [SerializeField] fields are copied, references into the hierarchy point at the copies, lists
        /// get their own copy, and the copies are awoken once everything is in place.
        public static T Instantiate<T> (T original) where T : Object {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            var copies = new Dictionary<Object, Object>();
            GameObject copy = source.CloneTree(null, copies);
            copy.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in copies)
                if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, copies);
            copy.SetActive(source.activeSelf);
            return (T)copies[original];
        }

        static void CopyFields (Object from, Object to, Dictionary<Object, Object> copies) {
            for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
                        f.SetValue(to, CopyValue(f.GetValue(from), copies));
        }

        static object CopyValue (object value, Dictionary<Object, Object> copies) {
            if (value is Object o && copies.TryGetValue(o, out Object copy)) return copy;
            // Only generic lists get their own copy. An array fails the generic test and stays
            // shared between original and copy, as does any plain class instance, whereas Unity's
            // serialization gives the copy its own array and its own instances of serializable
            // classes.
            if (!(value is IList list) || !value.GetType().IsGenericType) return value;
            var own = (IList)Activator.CreateInstance(value.GetType());
            foreach (object item in list) own.Add(CopyValue(item, copies));
            return own;
        }
    }

    public sealed class GameObject : Object {
        internal readonly List<Component> m_components = new List<Component>();
        bool m_active = true;

        public GameObject (string name) {
            this.name = name;
            AddComponent<Transform>();
        }

        public Transform transform => (Transform)m_components[0];
        public bool activeSelf => m_active;
        public bool activeInHierarchy => m_active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// Activating an object awakes every component in its hierarchy that hasn't been awoken yet.
        public void SetActive (bool value) {
            m_active = value;
            if (activeInHierarchy) WakeTree();
        }

        void WakeTree () {
            if (!m_active) return;
            foreach (Component c in m_components.ToArray()) c.Wake();
            foreach (Transform child in transform.m_children.ToArray()) child.gameObject.WakeTree();
        }

        public T AddComponent<T> () where T : Component => (T)Add(typeof(T));

        Component Add (Type type) {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            m_components.Add(c);
            if (activeInHierarchy) c.Wake();
            return c;
        }

        public T GetComponent<T> () {
            foreach (Component c in m_components)
                if (c is T found) return found;
            return default(T);
        }

        public T[] GetComponentsInChildren<T> (bool includeInactive) {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        void Collect<T> (List<T> found, bool includeInactive) {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (Component c in m_components)
                if (c is T t) found.Add(t);
            foreach (Transform child in transform.m_children) child.gameObject.Collect(found, includeInactive);
        }

        /// Copies this object, its transform and components (fields not yet copied) and its children.
        /// Each copy stays inactive until its subtree is built; the root until Instantiate is done.
        internal GameObject CloneTree (Transform parent, Dictionary<Object, Object> copies) {
            var copy = new GameObject(name) { m_active = false };
            copies[this] = copy;
            copies[transform] = copy.transform;
            copy.transform.SetParent(parent, false);
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            for (int i = 1; i < m_components.Count; i++) copies[m_components[i]] = copy.Add(m_components[i].GetType());
            foreach (Transform child in transform.m_children) child.gameObject.CloneTree(copy.transform, copies);
            if (parent != null) copy.m_active = m_active;
            return copy;
        }

        internal void DestroyTree () {
            foreach (Transform child in transform.m_children) child.gameObject.DestroyTree();
            foreach (Component c in m_components) c.Destroyed();
            m_destroyed = true;
        }
    }

    public class Component : Object {
        bool m_awoken;

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T> () => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T> (bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);

        /// <summary>
        /// Only Awake and OnDestroy are ever sent in this stub. Unity also sends OnEnable, Start
        /// and OnDisable, so SetActive(false) or clearing a Behaviour's enabled field sends nothing
        /// here.
        /// </summary>
        internal void Wake () {
            if (m_awoken) return;
            m_awoken = true;
            Send("Awake");
        }

        internal void Destroyed () {
            if (m_awoken) Send("OnDestroy");
            m_destroyed = true;
        }

        /// Calls the most derived parameterless method of that name, whatever its access.
        void Send (string message) {
            for (Type t = GetType(); t != null; t = t.BaseType) {
                MethodInfo m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
                if (m != null) {
                    m.Invoke(this, null);
                    return;
                }
            }
        }
    }

    public class Behaviour : Component {
        public bool enabled = true;
    }

    public class ScriptableObject : Object {
        public static T CreateInstance<T> () where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }
}
