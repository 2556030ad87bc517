// Stands in for the game engine: the object model (objects, game objects, components, transforms), copying and destroying.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Base of every engine object: a name, an id, and null-equality once destroyed.</summary>
    public class Object
    {
        static int nextId;
        int id = System.Threading.Interlocked.Increment(ref nextId);
        string objName;
        [NonSerialized]
        internal bool destroyed;

        public virtual string name { get { return objName; } set { objName = value; } }

        public int GetInstanceID() { return id; }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        static bool IsNull(Object o) { return (object)o == null || o.destroyed; }

        public static bool operator ==(Object x, Object y) { return ReferenceEquals(x, y) || (IsNull(x) && IsNull(y)); }
        public static bool operator !=(Object x, Object y) { return !(x == y); }
        public static implicit operator bool(Object exists) { return !IsNull(exists); }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && IsNull(this); }
        public override int GetHashCode() { return id; }

        public static void Destroy(Object obj) { Destroy(obj, 0); }

        /// <summary>Destroys at the end of the frame in which t seconds of scaled time have passed.</summary>
        public static void Destroy(Object obj, float t)
        {
            if ((object)obj != null)
            {
                EngineHost.destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
            }
        }

        public static void DestroyObject(Object obj) { Destroy(obj, 0); }
        public static void DestroyImmediate(Object obj) { EngineHost.DestroyNow(obj); }

        /// <summary>
        /// Marks the root of the object's tree as kept, even when called on a child; Unity acts
        /// only on root game objects, or components on them, and gives a warning otherwise.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject g = target as GameObject ?? (target as Component)?.gameObject;
            if (g != null)
            {
                g.transform.root.gameObject.kept = true;
            }
        }

        public static Object FindObjectOfType(Type type)
        {
            Object[] all = FindObjectsOfType(type);
            return all.Length > 0 ? all[0] : null;
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

        /// <summary>Live, active scene objects of the type (no assets).</summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject g in EngineHost.objects)
            {
                if (!g.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(g))
                {
                    found.Add(g);
                }
                foreach (Component c in g.components)
                {
                    if (type.IsInstanceOfType(c))
                    {
                        found.Add(c);
                    }
                }
            }
            // An array of the type asked for, as the engine gives, so callers may cast it.
            Object[] typed = (Object[])Array.CreateInstance(type, found.Count);
            found.CopyTo(typed);
            return typed;
        }

        public static T[] FindObjectsOfType<T>() where T : Object { return Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T)o); }

        public static Object Instantiate(Object original) { return Clone(original, null, Quaternion.identity); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, position, rotation); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, Quaternion.identity); }

        /// <summary>Copies the object tree with its components' serialized fields, remapping references inside the tree, then wakes the copy.</summary>
        static Object Clone(Object original, Vector3? position, Quaternion rotation)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                Object o = (Object)original.MemberwiseClone();
                o.id = System.Threading.Interlocked.Increment(ref nextId);
                o.name = original.name + "(Clone)";
                return o;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(src.transform, null, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component c && !(c is Transform))
                {
                    CopyFields(c, pair.Value, map);
                }
            }
            copy.name = src.name + "(Clone)";
            copy.transform.position = position ?? src.transform.position;
            copy.transform.rotation = position.HasValue ? rotation : src.transform.rotation;
            if (copy.activeInHierarchy)
            {
                GameObject.ActiveChanged(copy, true);
            }
            return map[original];
        }

        static GameObject CopyTree(Transform t, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject g = new GameObject(t.name) { tag = t.gameObject.tag, layer = t.gameObject.layer };
            g.active = t.gameObject.active;
            map[t.gameObject] = g;
            map[t] = g.transform;
            g.transform.Attach(parent);
            g.transform.localPosition = t.localPosition;
            g.transform.localRotation = t.localRotation;
            g.transform.localScale = t.localScale;
            foreach (Component c in t.gameObject.components)
            {
                if (!(c is Transform))
                {
                    map[c] = g.Add(c.GetType(), false);
                }
            }
            foreach (Transform child in t.children)
            {
                CopyTree(child, g.transform, map);
            }
            return g;
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            Assembly engine = typeof(Object).Assembly;
            for (Type t = src.GetType(); t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // For classes outside the engine assembly, only public fields are copied.
                    // Unity also copies private fields marked SerializeField, which here keep the
                    // values the new component was built with.
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (t.Assembly == engine || (f.IsPublic && Serialized(f.FieldType))))
                    {
                        f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
                    }
                }
            }
        }

        /// <summary>Whether the engine keeps fields of this type: primitives, strings, enums, engine values and objects, serializable classes, arrays and lists of them.</summary>
        static bool Serialized(Type t)
        {
            if (t.IsArray)
            {
                return Serialized(t.GetElementType());
            }
            if (t.IsGenericType)
            {
                return t.GetGenericTypeDefinition() == typeof(List<>) && Serialized(t.GetGenericArguments()[0]);
            }
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t.Namespace == "UnityEngine" || typeof(Object).IsAssignableFrom(t)
                || (t.IsDefined(typeof(SerializableAttribute), false) && !t.FullName.StartsWith("System."));
        }

        /// <summary>Copies arrays, lists and serializable plain classes by value; engine objects inside the copied tree are remapped.</summary>
        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v is Object o)
            {
                Object m;
                return map.TryGetValue(o, out m) ? m : o;
            }
            if (v is Array a)
            {
                Array c = (Array)a.Clone();
                for (int i = 0; i < c.Length; i++)
                {
                    c.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                }
                return c;
            }
            Type t = v?.GetType();
            if (v is IList l && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList c = (IList)Activator.CreateInstance(t);
                foreach (object x in l)
                {
                    c.Add(CopyValue(x, map, depth + 1));
                }
                return c;
            }
            if (t != null && t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && depth < 8 && !(v is Delegate) && !t.FullName.StartsWith("System."))
            {
                object c = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(v, null);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public))
                {
                    f.SetValue(c, CopyValue(f.GetValue(v), map, depth + 1));
                }
                return c;
            }
            return v;
        }
    }

    /// <summary>An object in the scene tree: a transform, components, a tag, a layer and an active flag.</summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool inScene;
        internal bool kept;
        internal bool active = true;

        public GameObject() : this("New Game Object")
        {
        }

        /// <summary>Joins the scene, unless built as a resource.</summary>
        public GameObject(string name)
        {
            this.name = name;
            tag = "Untagged";
            components.Add(new Transform { go = this });
            if (!EngineHost.buildingAsset)
            {
                inScene = true;
                EngineHost.objects.Add(this);
            }
        }

        public string tag { get; set; }
        public int layer { get; set; }
        public Transform transform { get { return (Transform)components[0]; } }
        public GameObject gameObject { get { return this; } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        /// <summary>Activating wakes the tree's behaviours (Awake, OnEnable); deactivating sends OnDisable and stops their coroutines.</summary>
        public void SetActive(bool value)
        {
            if (active == value)
            {
                return;
            }
            bool was = activeInHierarchy;
            active = value;
            if (was != activeInHierarchy)
            {
                ActiveChanged(this, !was);
            }
        }

        internal static void ActiveChanged(GameObject g, bool now)
        {
            if (!g.inScene)
            {
                return;
            }
            foreach (Component c in g.components.ToArray())
            {
                if (c is MonoBehaviour b && !b.destroyed)
                {
                    if (now)
                    {
                        EngineHost.Wake(b);
                    }
                    else
                    {
                        if (b.awoken && b.enabled)
                        {
                            EngineHost.Message(b, "OnDisable");
                        }
                        EngineHost.StopCoroutines(b, null);
                    }
                }
            }
            foreach (Transform child in g.transform.children.ToArray())
            {
                if (child.gameObject.active)
                {
                    ActiveChanged(child.gameObject, now);
                }
            }
        }

        /// <summary>
        /// No collider is added here; Unity gives each primitive a collider as well as its mesh
        /// filter and renderer.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject g = new GameObject(type.ToString());
            g.AddComponent<MeshFilter>();
            g.AddComponent<MeshRenderer>();
            return g;
        }

        /// <summary>An active scene object by name, or by a path of names separated by '/'.</summary>
        public static GameObject Find(string name)
        {
            bool rootOnly = name.StartsWith("/");
            string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
            foreach (GameObject g in EngineHost.objects)
            {
                if (g.name == parts[0] && g.activeInHierarchy && (!rootOnly || g.transform.parent == null))
                {
                    Transform t = parts.Length == 1 ? g.transform : g.transform.Find(parts[1]);
                    if (t != null && t.gameObject.activeInHierarchy)
                    {
                        return t.gameObject;
                    }
                }
            }
            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            GameObject[] all = FindGameObjectsWithTag(tag);
            return all.Length > 0 ? all[0] : null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // An undefined tag gives an empty array here; Unity throws a UnityException for a tag
            // that is not defined.
            return EngineHost.objects.FindAll(g => g.tag == tag && g.activeInHierarchy).ToArray();
        }

        /// <summary>A text mesh comes with the mesh renderer it draws with, as in the engine.</summary>
        public T AddComponent<T>() where T : Component
        {
            // Unity also adds the components that a RequireComponent attribute names; here only
            // the text mesh case adds a second component.
            T c = (T)Add(typeof(T), true);
            if (c is TextMesh && renderer == null)
            {
                Add(typeof(MeshRenderer), true);
            }
            return c;
        }

        /// <summary>Adds the component class of that name from any loaded assembly.</summary>
        public Component AddComponent(string className)
        {
            Type t = EngineHost.FindType(className);
            if (t == null)
            {
                Debug.LogError("AddComponent: no component class named " + className);
                return null;
            }
            return Add(t, true);
        }

        internal Component Add(Type type, bool wake)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            if (inScene && c is MonoBehaviour b)
            {
                EngineHost.behaviours.Add(b);
                if (wake && activeInHierarchy)
                {
                    EngineHost.Wake(b);
                }
            }
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }

        public Component GetComponent(string type)
        {
            return components.Find(c => c.GetType().Name == type || c.GetType().FullName == type);
        }

        public T[] GetComponents<T>() where T : Component { return components.FindAll(c => c is T).ConvertAll(c => (T)c).ToArray(); }

        public Component GetComponentInChildren(Type t)
        {
            List<Component> found = new List<Component>();
            Collect(t, false, found);
            return found.Count > 0 ? found[0] : null;
        }

        public T GetComponentInChildren<T>() where T : Component { return (T)GetComponentInChildren(typeof(T)); }
        public T[] GetComponentsInChildren<T>() where T : Component { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        {
            List<Component> found = new List<Component>();
            Collect(typeof(T), includeInactive, found);
            return found.ConvertAll(c => (T)c).ToArray();
        }

        void Collect(Type t, bool includeInactive, List<Component> found)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            found.AddRange(components.FindAll(t.IsInstanceOfType));
            foreach (Transform child in transform.children)
            {
                child.gameObject.Collect(t, includeInactive, found);
            }
        }

        /// <summary>Calls the method of that name on every behaviour of this object.</summary>
        public void SendMessage(string methodName)
        {
            SendMessage(methodName, EngineHost.NoArg);
        }

        public void SendMessage(string methodName, object value)
        {
            bool received = false;
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour b && EngineHost.Message(b, methodName, value))
                {
                    received = true;
                }
            }
            if (!received)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }
    }

    /// <summary>A part of a game object.</summary>
    public class Component : Object
    {
        [NonSerialized]
        internal GameObject go;

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go?.transform; } }
        public override string name { get { return go?.name; } set { go.name = value; } }
        public string tag { get { return go.tag; } set { go.tag = value; } }
        public Collider collider { get { return go.collider; } }
        public Rigidbody rigidbody { get { return go.rigidbody; } }
        public Renderer renderer { get { return go.renderer; } }
        public ParticleSystem particleSystem { get { return go.particleSystem; } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public GUIText guiText { get { return GetComponent<GUIText>(); } }
        public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }
        public Component GetComponent(Type type) { return go.GetComponent(type); }
        public T GetComponent<T>() where T : Component { return go.GetComponent<T>(); }
        public Component GetComponentInChildren(Type t) { return go.GetComponentInChildren(t); }
        public T GetComponentInChildren<T>() where T : Component { return go.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() where T : Component { return go.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component { return go.GetComponentsInChildren<T>(includeInactive); }
    }

    /// <summary>Position, rotation and scale in a parent chain; enumerates its children.</summary>
    public class Transform : Component, IEnumerable
    {
        [NonSerialized]
        internal Transform p;
        [NonSerialized]
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 lp;
        Vector3 ls = Vector3.one;
        Quaternion lr = Quaternion.identity;

        public Vector3 localPosition { get { return lp; } set { lp = value; } }
        public Quaternion localRotation { get { return lr; } set { lr = value; } }
        public Vector3 localScale { get { return ls; } set { ls = value; } }
        public Vector3 position { get { return p == null ? lp : p.TransformPoint(lp); } set { lp = p == null ? value : p.InverseTransformPoint(value); } }
        public Quaternion rotation { get { return p == null ? lr : p.rotation * lr; } set { lr = p == null ? value : Quaternion.Inverse(p.rotation) * value; } }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 localEulerAngles { get { return lr.eulerAngles; } set { lr = Quaternion.Euler(value); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
        public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromTo(Vector3.right, value); } }
        public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromTo(Vector3.up, value); } }
        internal Vector3 lossyScale { get { return p == null ? ls : Vector3.Scale(p.lossyScale, ls); } }

        Vector3 TransformPoint(Vector3 v)
        {
            Vector3 w = lr * Vector3.Scale(ls, v) + lp;
            return p == null ? w : p.TransformPoint(w);
        }

        Vector3 InverseTransformPoint(Vector3 w)
        {
            Vector3 q = Quaternion.Inverse(lr) * ((p == null ? w : p.InverseTransformPoint(w)) - lp);
            return Divide(q, ls);
        }

        static Vector3 Divide(Vector3 a, Vector3 b)
        {
            return new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
        }

        /// <summary>Setting the parent keeps the world position, rotation and scale.</summary>
        public Transform parent
        {
            get { return p; }
            set
            {
                if (ReferenceEquals(value, p))
                {
                    return;
                }
                Vector3 wp = position, ws = lossyScale;
                Quaternion wr = rotation;
                bool was = go.activeInHierarchy;
                Attach(value);
                position = wp;
                rotation = wr;
                ls = p == null ? ws : Divide(ws, p.lossyScale);
                if (was != go.activeInHierarchy)
                {
                    GameObject.ActiveChanged(go, !was);
                }
            }
        }

        internal void Attach(Transform parent)
        {
            p?.children.Remove(this);
            p = parent;
            p?.children.Add(this);
        }

        public Transform root { get { return p == null ? this : p.root; } }

        /// <summary>A child by name, or a descendant by a path of names separated by '/'.</summary>
        public Transform Find(string name)
        {
            Transform t = this;
            foreach (string part in name.Split('/'))
            {
                t = t.children.Find(c => c.name == part);
                if (t == null)
                {
                    return null;
                }
            }
            return t;
        }

        public Transform FindChild(string name) { return Find(name); }
        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
        public void LookAt(Transform target) { LookAt(target.position); }
        public void LookAt(Vector3 worldPosition) { rotation = Quaternion.LookRotation(worldPosition - position); }
        public void Rotate(Vector3 eulerAngles) { lr = lr * Quaternion.Euler(eulerAngles); }
        public void Rotate(float xAngle, float yAngle, float zAngle) { Rotate(new Vector3(xAngle, yAngle, zAngle)); }
        public void Rotate(Vector3 axis, float angle) { lr = lr * Quaternion.AngleAxis(angle, axis); }
        public void Translate(Vector3 translation) { position += rotation * translation; }
    }

    /// <summary>Primitive shapes for CreatePrimitive.</summary>
    public enum PrimitiveType
    {
        /// <summary>
        /// Only Quad exists here; Unity's enum also has Sphere, Capsule, Cylinder, Cube and Plane
        /// at 0 to 4.
        /// </summary>
        Quad = 5
    }

    /// <summary>Editor menu placement; no effect here.</summary>
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName)
        {
        }
    }

    /// <summary>Editor-mode running; no effect here.</summary>
    public sealed class ExecuteInEditMode : Attribute
    {
    }

    /// <summary>Hides a field in the editor; no effect here.</summary>
    public sealed class HideInInspector : Attribute
    {
    }

    /// <summary>Declares components a script needs; no effect here.</summary>
    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type requiredComponent)
        {
        }

        public RequireComponent(Type requiredComponent, Type requiredComponent2)
        {
        }
    }
}
