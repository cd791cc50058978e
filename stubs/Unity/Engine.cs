// Stand-in for the Unity engine (UnityEngine): the object hierarchy, the script lifecycle and the frame loop,
// as far as Echelon calls them, plus the few members its host needs to build scenes and step frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Equality here is plain reference equality; Unity overloads == so that a destroyed object
    /// compares equal to null, but in this stub a destroyed object stays non-null and only its
    /// destroyed flag shows it.
    /// </summary>
    public class Object
    {
        public virtual string name { get; set; }

        public static T Instantiate<T>(T original) where T : Object
        {
            return Engine.Clone(original);
        }

        /// <summary>
        /// Destruction happens at once, OnDisable and OnDestroy included; Unity waits until after
        /// the current frame's Update loop, and it also takes any Object, not only a GameObject.
        /// </summary>
        public static void Destroy(GameObject obj)
        {
            Engine.Destroy(obj);
        }

        public static void DestroyObject(GameObject obj)
        {
            Engine.Destroy(obj);
        }

        public static void DontDestroyOnLoad(GameObject target)
        {
            target.kept = true;
        }
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public readonly Transform transform;
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        internal bool destroyed;
        internal bool kept;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = AddComponent<Transform>();
            if (!Engine.assets)
                Engine.objects.Add(this);
        }

        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy
        {
            get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>Host: adds a component; at run time an active object wakes it at once.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            if (Engine.building == 0 && component is MonoBehaviour behaviour)
                Engine.Wake(behaviour);
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T[] GetComponents<T>()
        {
            return components.OfType<T>().ToArray();
        }

        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            active = value;
            if (Engine.building == 0 && was != activeInHierarchy)
                Engine.Switch(this, value);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToArray())
                Engine.Call(behaviour, methodName);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            // Any tag string is accepted, and an unknown one simply gives null; Unity throws for a
            // tag that is not defined.
            return Engine.objects.FirstOrDefault(o => o.tag == tag && o.activeInHierarchy);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public string tag { get { return gameObject.tag; } }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool awake;
        internal bool live;
        internal bool started;
        public bool useGUILayout = true;

        public void Invoke(string methodName, float time)
        {
            Engine.invokes.Add(Tuple.Create(this, methodName, Time.time + time));
        }

        /// <summary>Runs the named coroutine to its first yield now, then resumes it once a frame.</summary>
        public void StartCoroutine(string methodName)
        {
            IEnumerator routine = Engine.Call(this, methodName) as IEnumerator;
            if (routine != null && routine.MoveNext())
                Engine.coroutines.Add(Tuple.Create(this, routine));
        }
    }

    public class Transform : Component
    {
        private Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Vector3 localEulerAngles;

        public Transform parent
        {
            get { return parentTransform; }
            // Reparenting keeps the local position and scale, so the world position moves with the
            // new parent, while Unity's parent setter keeps the world position; no OnEnable or
            // OnDisable is sent here when the new parent changes whether the object is active in
            // the hierarchy.
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public Transform FindChild(string name)
        {
            return children.Find(c => c.name == name);
        }

        /// <summary>World position from the parents' positions and scales; rotation is ignored.</summary>
        public Vector3 position
        {
            get
            {
                if (parent == null)
                    return localPosition;
                Vector3 origin = parent.position, scale = parent.lossyScale;
                return new Vector3(origin.x + localPosition.x * scale.x, origin.y + localPosition.y * scale.y, origin.z + localPosition.z * scale.z);
            }
        }

        public Vector3 lossyScale
        {
            get
            {
                if (parent == null)
                    return localScale;
                Vector3 scale = parent.lossyScale;
                return new Vector3(localScale.x * scale.x, localScale.y * scale.y, localScale.z * scale.z);
            }
        }
    }

    public class RectTransform : Transform
    {
    }

    public enum SendMessageOptions
    {
        DontRequireReceiver
    }

    /// <summary>
    /// The engine's side of the stand-in: scenes registered by the host, the live objects in creation order,
    /// and one frame at a time of Start, Update, coroutines, invokes and trigger contacts.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Tuple<MonoBehaviour, string, float>> invokes = new List<Tuple<MonoBehaviour, string, float>>();
        internal static readonly List<Tuple<MonoBehaviour, IEnumerator>> coroutines = new List<Tuple<MonoBehaviour, IEnumerator>>();
        internal static readonly List<Action> later = new List<Action>();
        private static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
        private static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        private static HashSet<Tuple<Collider2D, Collider2D>> touching = new HashSet<Tuple<Collider2D, Collider2D>>();
        internal static int building;
        internal static bool assets;
        internal static int pending = -1;

        /// <summary>Where the engine and the stand-ins print; the host may point it elsewhere.</summary>
        public static TextWriter Output = Console.Out;

        public static IEnumerable<GameObject> Objects { get { return objects; } }

        public static void AddScene(int index, Action build)
        {
            scenes[index] = build;
        }

        /// <summary>Builds objects that stay out of the scene, such as prefabs.</summary>
        public static GameObject Asset(Func<GameObject> build)
        {
            assets = true;
            building++;
            try
            {
                return build();
            }
            finally
            {
                assets = false;
                building--;
            }
        }

        /// <summary>Destroys every root object not kept, then builds the scene and wakes what it holds.</summary>
        public static void LoadScene(int index)
        {
            pending = -1;
            foreach (GameObject root in objects.Where(o => o.transform.parent == null && !o.kept).ToArray())
                Destroy(root);
            Log("[scene] " + index);
            int first = objects.Count;
            building++;
            scenes[index]();
            building--;
            foreach (GameObject created in objects.Skip(first).ToArray())
                foreach (MonoBehaviour behaviour in created.components.OfType<MonoBehaviour>().ToArray())
                    Wake(behaviour);
        }

        /// <summary>Runs one frame with the given input held for it.</summary>
        public static void Step(bool escape = false, Vector3? tap = null)
        {
            Input.escape = escape;
            Input.click = tap.HasValue;
            if (tap.HasValue)
                Input.mousePosition = tap.Value;
            Time.time += Time.deltaTime;

            MonoBehaviour[] running = objects.Where(o => o.activeInHierarchy)
                .SelectMany(o => o.components.OfType<MonoBehaviour>()).Where(b => b.live).ToArray();
            foreach (MonoBehaviour behaviour in running)
                if (!behaviour.started && Running(behaviour))
                {
                    behaviour.started = true;
                    Call(behaviour, "Start");
                }
            foreach (MonoBehaviour behaviour in running)
                if (Running(behaviour))
                    Call(behaviour, "Update");

            foreach (var routine in coroutines.ToArray())
                if (routine.Item1.gameObject.destroyed || (Running(routine.Item1) && !routine.Item2.MoveNext()))
                    coroutines.Remove(routine);
            foreach (var call in invokes.Where(i => i.Item3 <= Time.time).OrderBy(i => i.Item3).ToArray())
            {
                invokes.Remove(call);
                if (!call.Item1.gameObject.destroyed)
                    Call(call.Item1, call.Item2);
            }
            Action[] actions = later.ToArray();
            later.Clear();
            foreach (Action action in actions)
                action();

            // Trigger contacts are checked after Update, need no Rigidbody2D and report only the
            // first frame of an overlap; Unity runs them in its physics step before Update, needs
            // a Rigidbody2D on one side, and also sends OnTriggerStay2D and OnTriggerExit2D.
            Triggers();
            Input.escape = false;
            Input.click = false;
            if (pending >= 0)
                LoadScene(pending);
        }

        internal static void Log(string line)
        {
            Output.WriteLine(line);
        }

        private static bool Running(MonoBehaviour behaviour)
        {
            return behaviour.live && behaviour.gameObject.activeInHierarchy;
        }

        /// <summary>Calls a script's method by name, public or not; an exception is printed, as the engine's console would.</summary>
        internal static object Call(MonoBehaviour behaviour, string name, object argument = null)
        {
            Type type = behaviour.GetType();
            string key = type.FullName + "." + name;
            MethodInfo method;
            if (!methods.TryGetValue(key, out method))
            {
                for (Type t = type; method == null && t != null; t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
                methods[key] = method;
            }
            if (method == null)
                return null;
            try
            {
                return method.Invoke(behaviour, method.GetParameters().Length == 0 ? null : new[] { argument });
            }
            catch (TargetInvocationException e)
            {
                Log(string.Format("[error] {0}.{1}: {2}", type.Name, name, e.InnerException));
                return null;
            }
        }

        /// <summary>Awake once, then OnEnable, for a behaviour whose object is active in the hierarchy.</summary>
        internal static void Wake(MonoBehaviour behaviour)
        {
            if (behaviour.live || !behaviour.gameObject.activeInHierarchy)
                return;
            if (!behaviour.awake)
            {
                behaviour.awake = true;
                Call(behaviour, "Awake");
            }
            if (!behaviour.live && behaviour.gameObject.activeInHierarchy)
            {
                behaviour.live = true;
                Call(behaviour, "OnEnable");
            }
        }

        /// <summary>Sends OnEnable (waking first) or OnDisable through an object and its active children.</summary>
        internal static void Switch(GameObject target, bool on)
        {
            foreach (MonoBehaviour behaviour in target.components.OfType<MonoBehaviour>().ToArray())
            {
                if (on)
                    Wake(behaviour);
                else if (behaviour.live)
                {
                    behaviour.live = false;
                    Call(behaviour, "OnDisable");
                }
            }
            foreach (Transform child in target.transform.children.ToArray())
                if (child.gameObject.active)
                    Switch(child.gameObject, on);
        }

        internal static void Destroy(GameObject target)
        {
            if (target == null || target.destroyed)
                return;
            if (target.activeInHierarchy)
                Switch(target, false);
            Remove(target);
            target.transform.parent = null;
        }

        private static void Remove(GameObject target)
        {
            target.destroyed = true;
            objects.Remove(target);
            foreach (MonoBehaviour behaviour in target.components.OfType<MonoBehaviour>())
                if (behaviour.awake)
                    Call(behaviour, "OnDestroy");
            foreach (Transform child in target.transform.children.ToArray())
                Remove(child.gameObject);
        }

        /// <summary>
        /// Copies the whole hierarchy: components get their public fields (every field of the engine's own
        /// components), with references into the original pointing at the copy's parts; the copy wakes at once.
        /// </summary>
        internal static T Clone<T>(T original) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            var map = new Dictionary<Object, Object>();
            building++;
            GameObject copy = Copy(source, null, map);
            foreach (var pair in map)
                if (pair.Key is Component && !(pair.Key is Transform))
                    for (Type t = pair.Key.GetType(); t != typeof(Component); t = t.BaseType)
                        foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                            if (field.IsPublic || t.Namespace == typeof(Object).Namespace)
                            {
                                object value = field.GetValue(pair.Key);
                                Object mapped;
                                if (value is Object && map.TryGetValue((Object)value, out mapped))
                                    value = mapped;
                                // A list or other non-Object value is shared by reference with the
                                // original, where Unity's serialization gives the copy its own
                                // list; private fields of script classes are not copied, even
                                // those Unity would serialize.
                                field.SetValue(pair.Value, value);
                            }
            building--;
            if (copy.activeInHierarchy)
                Switch(copy, true);
            return (T)map[original];
        }

        private static GameObject Copy(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            // The copy keeps the source's name exactly, while Unity appends "(Clone)" to an
            // instantiated object's name.
            var copy = new GameObject(source.name) { tag = source.tag, active = source.active };
            copy.transform.parent = parent;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localScale = source.transform.localScale;
            copy.transform.localEulerAngles = source.transform.localEulerAngles;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component component in source.components.Where(c => !(c is Transform)))
            {
                var created = (Component)Activator.CreateInstance(component.GetType());
                created.gameObject = copy;
                copy.components.Add(created);
                map[component] = created;
            }
            foreach (Transform child in source.transform.children)
                Copy(child.gameObject, copy.transform, map);
            return copy;
        }

        /// <summary>Sends OnTriggerEnter2D to both objects of each pair of active colliders that starts to overlap.</summary>
        private static void Triggers()
        {
            Collider2D[] colliders = objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<Collider2D>()).ToArray();
            var now = new HashSet<Tuple<Collider2D, Collider2D>>();
            for (int i = 0; i < colliders.Length; i++)
                for (int j = i + 1; j < colliders.Length; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    if (!Collider2D.Overlap(a, b))
                        continue;
                    var pair = Tuple.Create(a, b);
                    now.Add(pair);
                    if (touching.Contains(pair))
                        continue;
                    foreach (MonoBehaviour behaviour in a.gameObject.components.OfType<MonoBehaviour>().ToArray())
                        Call(behaviour, "OnTriggerEnter2D", b);
                    foreach (MonoBehaviour behaviour in b.gameObject.components.OfType<MonoBehaviour>().ToArray())
                        Call(behaviour, "OnTriggerEnter2D", a);
                }
            touching = now;
        }
    }
}
