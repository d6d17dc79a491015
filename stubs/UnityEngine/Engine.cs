// Stand-in for Unity's player loop (engine stand-in, no renderer): scene load, frames, lifecycle messages found by
// reflection, coroutines, Invoke timers, deferred Destroy, Instantiate's deep copy, and the host's pointer/key input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class Engine
    {
        sealed class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public float due;
        }

        const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Behaviour> pendingStart = new List<Behaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Invocation> invocations = new List<Invocation>();
        static readonly List<Object> toDestroy = new List<Object>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        static readonly HashSet<KeyCode> keysPending = new HashSet<KeyCode>();
        static bool loaded;
        static int frame;
        static double clock;
        static bool pressPending;
        static bool releasePending;
        static Vector2 releasePosition;
        static GameObject mouseTarget;

        public static event Action Resetting;

        public static IReadOnlyList<GameObject> Objects
        {
            get { return objects.ToArray(); }
        }

        public static void Reset(string persistentDataPath)
        {
            // Unlike a Unity scene unload, the old objects get no OnDisable or OnDestroy; they are
            // only marked destroyed.
            foreach (GameObject go in objects)
            {
                go.destroyed = true;
                foreach (Component c in go.components)
                {
                    c.destroyed = true;
                }
            }
            objects.Clear();
            pendingStart.Clear();
            coroutines.Clear();
            invocations.Clear();
            toDestroy.Clear();
            keysPending.Clear();
            loaded = false;
            frame = 0;
            pressPending = releasePending = false;
            mouseTarget = null;
            clock = 0;
            Time.deltaTime = Time.time = Time.realtimeSinceStartup = 0f;
            Input.Clear();
            Application.persistentDataPath = persistentDataPath;
            Resetting?.Invoke();
        }

        public static void LoadScene()
        {
            loaded = true;
            foreach (GameObject go in objects.ToArray())
            {
                if (go.activeInHierarchy)
                {
                    RefreshTree(go, false);
                }
            }
            Broadcast("OnApplicationPause", false);
        }

        public static void Frame(float step = 1f / 60f)
        {
            frame++;
            Time.deltaTime = step;
            clock += step;
            // Time.realtimeSinceStartup follows the stepped clock here, so it advances by exactly
            // step per frame (1/60 s by default); in Unity it is wall-clock time, and deltaTime
            // varies with the real frame length.
            Time.time = Time.realtimeSinceStartup = (float)clock;
            Input.keys.UnionWith(keysPending);
            keysPending.Clear();

            if (pressPending)
            {
                pressPending = false;
                Input.buttonDown = Input.buttonHeld = true;
                mouseTarget = Physics.PointerTarget(Input.pointer);
                Send(mouseTarget, "OnMouseDown");
            }
            else if (releasePending)
            {
                releasePending = false;
                Input.pointer = releasePosition;
                Input.buttonHeld = false;
                Send(mouseTarget, "OnMouseUp");
                mouseTarget = null;
            }
            else if (Input.buttonHeld)
            {
                Send(mouseTarget, "OnMouseDrag");
            }

            RunStarts();
            // Update is the only per-frame message this loop sends to behaviours; Unity also has
            // FixedUpdate and LateUpdate passes, which get no calls here.
            foreach (GameObject go in objects.ToArray())
            {
                foreach (Component c in go.components.ToArray())
                {
                    if (c is Behaviour b && b.started && b.enabledSelf && !b.destroyed && go.activeInHierarchy)
                    {
                        Call(b, "Update");
                    }
                }
            }

            foreach (Coroutine co in coroutines.ToArray())
            {
                if (!co.done && !(co.waitingOn is WaitForEndOfFrame) && Ready(co))
                {
                    Step(co);
                }
            }
            foreach (Invocation inv in invocations.ToArray())
            {
                if (Time.time >= inv.due)
                {
                    invocations.Remove(inv);
                    if (!inv.owner.destroyed)
                    {
                        Call(inv.owner, inv.method);
                    }
                }
            }

            Animator.UpdateAll(Time.deltaTime);
            // Trigger checks come after Update and the coroutines here; in Unity trigger messages
            // come from the physics step, which runs before Update.
            Physics.CheckTriggers();

            foreach (Coroutine co in coroutines.ToArray())
            {
                if (!co.done && co.waitingOn is WaitForEndOfFrame)
                {
                    Step(co);
                }
            }
            coroutines.RemoveAll(co => co.done);

            Input.keys.Clear();
            Input.buttonDown = false;
            Object[] doomed = toDestroy.ToArray();
            toDestroy.Clear();
            foreach (Object o in doomed)
            {
                DestroyNow(o);
            }
        }

        public static void PointerDown(Vector2 screen)
        {
            Input.pointer = screen;
            pressPending = true;
        }

        public static void PointerMove(Vector2 screen)
        {
            Input.pointer = screen;
        }

        public static void PointerUp(Vector2 screen)
        {
            releasePosition = screen;
            if (!pressPending)
            {
                Input.pointer = screen;
            }
            releasePending = true;
        }

        public static void HoldKey(KeyCode key)
        {
            keysPending.Add(key);
        }

        public static void Pause(bool paused)
        {
            Broadcast("OnApplicationPause", paused);
        }

        public static void Quit()
        {
            Broadcast("OnApplicationQuit");
        }

        internal static void Send(GameObject go, string message, params object[] args)
        {
            if (!go)
            {
                return;
            }
            foreach (Component c in go.components.ToArray())
            {
                if (c is Behaviour b && b.enabledSelf && !b.destroyed)
                {
                    Call(b, message, args);
                }
            }
        }

        // To every behaviour (enabled or not) of the active objects.
        static void Broadcast(string message, params object[] args)
        {
            foreach (GameObject go in objects.ToArray())
            {
                foreach (Component c in go.components.ToArray())
                {
                    if (c is Behaviour b && !b.destroyed && go.activeInHierarchy)
                    {
                        Call(b, message, args);
                    }
                }
            }
        }

        // ---- objects and the lifecycle ----

        internal static void Register(GameObject go)
        {
            objects.Add(go);
        }

        internal static Component Attach(GameObject go, Component c)
        {
            if (c is Transform t && go.components.Count > 0)
            {
                Transform old = go.transform;
                if (!(t is RectTransform) || old is RectTransform)
                {
                    return old;
                }
                t.localPos = old.localPos;
                t.localRot = old.localRot;
                t.localScl = old.localScl;
                t.parentTransform = old.parentTransform;
                if (old.parentTransform != null)
                {
                    List<Transform> siblings = old.parentTransform.children;
                    siblings[siblings.IndexOf(old)] = t;
                }
                t.children.AddRange(old.children);
                foreach (Transform child in t.children)
                {
                    child.parentTransform = t;
                }
                old.destroyed = true;
                t.go = go;
                go.components[0] = t;
                return t;
            }
            c.go = go;
            go.components.Add(c);
            return c;
        }

        internal static void RefreshTree(GameObject go, bool children = true)
        {
            if (!loaded)
            {
                return;
            }
            foreach (Component c in go.components.ToArray())
            {
                if (c is Behaviour b)
                {
                    Refresh(b);
                }
            }
            if (children)
            {
                foreach (Transform child in go.transform.children.ToArray())
                {
                    RefreshTree(child.go);
                }
            }
        }

        // Brings one behaviour in line with its object's state: first-activation Awake, OnEnable/OnDisable,
        // and stopping its coroutines once its object is inactive.
        internal static void Refresh(Behaviour b)
        {
            if (!loaded || b.go == null || b.destroyed)
            {
                return;
            }
            bool active = b.go.activeInHierarchy;
            if (active && !b.awoken)
            {
                b.awoken = true;
                pendingStart.Add(b);
                Call(b, "Awake");
                active = b.go.activeInHierarchy;
            }
            bool enable = active && b.enabledSelf && !b.destroyed;
            if (enable && !b.onEnableCalled)
            {
                b.onEnableCalled = true;
                Call(b, "OnEnable");
            }
            else if (!enable && b.onEnableCalled)
            {
                b.onEnableCalled = false;
                Call(b, "OnDisable");
            }
            if (!active)
            {
                StopCoroutines(b);
            }
        }

        static void RunStarts()
        {
            bool any = true;
            while (any)
            {
                any = false;
                Behaviour[] waiting = pendingStart.ToArray();
                pendingStart.Clear();
                foreach (Behaviour b in waiting)
                {
                    if (b.destroyed)
                    {
                        continue;
                    }
                    if (!b.enabledSelf || !b.go.activeInHierarchy)
                    {
                        pendingStart.Add(b);
                        continue;
                    }
                    any = true;
                    b.started = true;
                    if (Call(b, "Start") is IEnumerator routine && b is MonoBehaviour mb)
                    {
                        StartCoroutine(mb, routine);
                    }
                }
            }
        }

        internal static void DestroyLater(Object obj)
        {
            if (obj)
            {
                toDestroy.Add(obj);
            }
        }

        /// <summary>
        /// A Transform on its own falls through every branch and nothing happens; Unity also
        /// refuses to destroy a Transform, but it logs an error for it.
        /// </summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                List<GameObject> tree = new List<GameObject>();
                CollectTree(go, tree);
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.components.ToArray())
                    {
                        if (c is Behaviour b && b.onEnableCalled)
                        {
                            b.onEnableCalled = false;
                            Call(b, "OnDisable");
                        }
                    }
                }
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.components.ToArray())
                    {
                        if (c is Behaviour b && b.awoken)
                        {
                            Call(b, "OnDestroy");
                        }
                    }
                }
                foreach (GameObject g in tree)
                {
                    g.destroyed = true;
                    foreach (Component c in g.components)
                    {
                        c.destroyed = true;
                        if (c is MonoBehaviour mb)
                        {
                            StopCoroutines(mb);
                        }
                    }
                    objects.Remove(g);
                }
                Transform parent = go.transform.parentTransform;
                if (parent != null)
                {
                    parent.children.Remove(go.transform);
                }
            }
            else if (obj is Component comp && !(obj is Transform))
            {
                if (comp is Behaviour b)
                {
                    if (b.onEnableCalled)
                    {
                        b.onEnableCalled = false;
                        Call(b, "OnDisable");
                    }
                    if (b.awoken)
                    {
                        Call(b, "OnDestroy");
                    }
                    StopCoroutines(b);
                }
                comp.destroyed = true;
                comp.go.components.Remove(comp);
            }
            else if (!(obj is Component))
            {
                obj.destroyed = true;
            }
        }

        static void CollectTree(GameObject go, List<GameObject> tree)
        {
            tree.Add(go);
            foreach (Transform child in go.transform.children)
            {
                CollectTree(child.go, tree);
            }
        }

        // ---- messages by reflection ----

        static MethodInfo FindMethod(Type type, string name, int argc)
        {
            var key = (type, name, argc);
            if (methods.TryGetValue(key, out MethodInfo found))
            {
                return found;
            }
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour); t = t.BaseType)
            {
                MethodInfo noArgs = null;
                foreach (MethodInfo m in t.GetMethods(Declared))
                {
                    if (m.Name == name && !m.IsGenericMethodDefinition)
                    {
                        int n = m.GetParameters().Length;
                        if (n == argc)
                        {
                            found = m;
                        }
                        else if (n == 0)
                        {
                            noArgs = m;
                        }
                    }
                }
                found = found ?? noArgs;
            }
            methods[key] = found;
            return found;
        }

        static object Call(Behaviour b, string name, params object[] args)
        {
            MethodInfo m = FindMethod(b.GetType(), name, args.Length);
            if (m == null)
            {
                return null;
            }
            try
            {
                return m.Invoke(b, m.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException ?? e);
                return null;
            }
        }

        static void LogException(Exception e)
        {
            List<string> lines = new List<string>();
            foreach (string line in (e.StackTrace ?? "").Split('\n'))
            {
                if (!line.Contains("System.Reflection.") && !line.Contains("InvokeStub_"))
                {
                    lines.Add(line.TrimEnd());
                }
            }
            Console.Error.WriteLine(e.GetType().Name + ": " + e.Message + Environment.NewLine + string.Join(Environment.NewLine, lines));
        }

        // ---- coroutines and Invoke ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (!owner.go.activeInHierarchy)
            {
                Console.Error.WriteLine("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co)
        {
            if (co != null)
            {
                co.done = true;
            }
        }

        internal static void StopCoroutines(Behaviour owner)
        {
            foreach (Coroutine co in coroutines)
            {
                if (co.owner == (object)owner)
                {
                    co.done = true;
                }
            }
        }

        internal static void Invoke(MonoBehaviour owner, string method, float delay)
        {
            invocations.Add(new Invocation { owner = owner, method = method, due = Time.time + delay });
        }

        static bool Ready(Coroutine co)
        {
            if (frame <= co.waitFrame)
            {
                return false;
            }
            object w = co.waitingOn;
            if (w is Coroutine other)
            {
                return other.done;
            }
            if (w is WaitForSeconds)
            {
                return Time.time >= co.resumeTime;
            }
            PropertyInfo isDone = w?.GetType().GetProperty("isDone", BindingFlags.Instance | BindingFlags.Public);
            return isDone == null || isDone.PropertyType != typeof(bool) || (bool)isDone.GetValue(w);
        }

        // Runs a coroutine to its next yield (nested enumerators run inline, as Unity does).
        static void Step(Coroutine co)
        {
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    LogException(e);
                    co.done = true;
                    return;
                }
                if (!moved)
                {
                    co.stack.Pop();
                    co.done = co.stack.Count == 0;
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.waitingOn = y;
                co.waitFrame = frame;
                if (y is WaitForSeconds wait)
                {
                    co.resumeTime = Time.time + wait.seconds;
                }
                return;
            }
        }

        // ---- Instantiate ----

        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            if (!original)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.go;
            // Only game objects and components can be cloned here; Unity's Instantiate also copies
            // other objects, such as materials or scriptable objects.
            if (source == null)
            {
                throw new NotSupportedException("Instantiate of " + original.GetType().Name);
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root = CopyStructure(source, map);
            foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
            {
                if (pair.Key is Component c)
                {
                    CopyComponent(c, (Component)pair.Value, map);
                }
            }
            root.name = source.name + "(Clone)";
            Transform rt = root.transform;
            Transform st = source.transform;
            // A given position or rotation is written as the local value even when a parent is
            // passed; Unity's Instantiate with a parent treats them as world values. Without them,
            // a parentless clone gets the source's world pose and a parented one its local pose.
            rt.localPos = position ?? (parent == null ? st.position : st.localPos);
            rt.localRot = rotation ?? (parent == null ? st.rotation : st.localRot);
            if (parent != null)
            {
                rt.parentTransform = parent;
                parent.children.Add(rt);
            }
            RefreshTree(root);
            return (Object)map[original];
        }

        static GameObject CopyStructure(GameObject source, Dictionary<object, object> map)
        {
            GameObject copy = new GameObject(source.name);
            copy.active = source.active;
            copy.tag = source.tag;
            copy.layer = source.layer;
            map[source] = copy;
            foreach (Component c in source.components)
            {
                map[c] = c is Transform ? Attach(copy, c is RectTransform ? new RectTransform() : new Transform())
                    : Attach(copy, (Component)Activator.CreateInstance(c.GetType(), true));
            }
            foreach (Transform child in source.transform.children)
            {
                Transform ct = CopyStructure(child.go, map).transform;
                ct.parentTransform = copy.transform;
                copy.transform.children.Add(ct);
            }
            return copy;
        }

        static void CopyComponent(Component source, Component copy, Dictionary<object, object> map)
        {
            if (source is Transform st)
            {
                Transform ct = (Transform)copy;
                ct.localPos = st.localPos;
                ct.localRot = st.localRot;
                ct.localScl = st.localScl;
                if (st is RectTransform sr)
                {
                    ((RectTransform)ct).sizeDelta = sr.sizeDelta;
                }
                return;
            }
            if (source is Behaviour sb)
            {
                ((Behaviour)copy).enabledSelf = sb.enabledSelf;
            }
            CopyFields(source.GetType(), source, copy, map);
        }

        // Game types: public and [SerializeField] fields, as Unity serializes them; stand-in types: every field.
        static void CopyFields(Type type, object source, object copy, Dictionary<object, object> map)
        {
            for (Type t = type; t != null && t != typeof(object) && t != typeof(MonoBehaviour) && t != typeof(Behaviour)
                && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                bool stub = t.Assembly == typeof(Engine).Assembly;
                foreach (FieldInfo f in t.GetFields(Declared))
                {
                    if (!stub && !IsSerialized(f))
                    {
                        continue;
                    }
                    if (CopyValue(f.GetValue(source), map, stub, out object value))
                    {
                        f.SetValue(copy, value);
                    }
                }
            }
        }

        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false))
            {
                return false;
            }
            if (f.IsPublic)
            {
                return true;
            }
            foreach (object a in f.GetCustomAttributes(false))
            {
                if (a.GetType().Name == "SerializeField")
                {
                    return true;
                }
            }
            return false;
        }

        static bool CopyValue(object v, Dictionary<object, object> map, bool stub, out object result)
        {
            // Null is kept as null; Unity's serializer instead gives a null array, list or
            // serializable class field a new empty value in the clone.
            result = v;
            if (v == null || v is string || v is Type || v.GetType().IsValueType)
            {
                return true;
            }
            // An object reached twice maps to the one copy, so shared references and cycles
            // survive; Unity's serializer copies a plain serializable class separately at each
            // field that holds it.
            if (map.TryGetValue(v, out object mapped))
            {
                result = mapped;
                return true;
            }
            if (v is Object)
            {
                return true;
            }
            Type t = v.GetType();
            if (v is Delegate d)
            {
                result = stub ? Rebind(d, map) : null;
                return stub;
            }
            if (v is Array a)
            {
                Array arr = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = arr;
                for (int i = 0; i < a.Length; i++)
                {
                    if (CopyValue(a.GetValue(i), map, stub, out object e))
                    {
                        arr.SetValue(e, i);
                    }
                }
                result = arr;
                return true;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(t);
                map[v] = list;
                foreach (object item in (IList)v)
                {
                    list.Add(CopyValue(item, map, stub, out object e) ? e : null);
                }
                result = list;
                return true;
            }
            // Dictionaries are copied, with values copied deep and keys kept as they stand;
            // Unity's serializer leaves dictionary fields out, so there a clone keeps the value
            // its constructor gave.
            if (v is IDictionary dict && t.GetConstructor(Type.EmptyTypes) != null)
            {
                IDictionary copy = (IDictionary)Activator.CreateInstance(t);
                map[v] = copy;
                foreach (DictionaryEntry entry in dict)
                {
                    copy[entry.Key] = CopyValue(entry.Value, map, stub, out object e) ? e : null;
                }
                result = copy;
                return true;
            }
            bool stubType = t.Assembly == typeof(Engine).Assembly;
            bool gameSerializable = t.IsDefined(typeof(SerializableAttribute), false) && (t.Namespace == null || !t.Namespace.StartsWith("System"));
            if (!stubType && !gameSerializable)
            {
                return stub;
            }
            object clone = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            map[v] = clone;
            CopyFields(t, v, clone, map);
            result = clone;
            return true;
        }

        static Delegate Rebind(Delegate d, Dictionary<object, object> map)
        {
            Delegate result = null;
            foreach (Delegate part in d.GetInvocationList())
            {
                Delegate p = part;
                // Only a part whose target is an object of the copied tree is rebound; a lambda's
                // closure or an object outside the tree stays the original target.
                if (part.Target is Object && map.TryGetValue(part.Target, out object target))
                {
                    p = Delegate.CreateDelegate(part.GetType(), target, part.Method);
                }
                result = Delegate.Combine(result, p);
            }
            return result;
        }
    }
}
