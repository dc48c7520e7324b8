// Stand-in engine core: the lifecycle messages by name, destroy at the end of the frame, cloning of object trees.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Runtime
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly HashSet<Component> awoken = new HashSet<Component>();
        static readonly HashSet<MonoBehaviour> enabledCalled = new HashSet<MonoBehaviour>();
        static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();
        static readonly List<(Object obj, float at, float delay)> destroyQueue = new List<(Object, float, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();
        internal static int deferDepth;
        internal static Scene? loadingScene;

        internal static Scene SceneForNewObject() => loadingScene ?? SceneManager.GetActiveScene();

        internal static IEnumerable<GameObject> SceneObjects() => objects.Where(g => Object.Alive(g) && !g.scene.isPrefab).ToList();

        internal static void Register(GameObject go) => objects.Add(go);

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb) behaviours.Add(mb);
            if (deferDepth == 0) Awaken(c.gameObject);
        }

        // Awake and OnEnable for each component of an active object that has not had them yet.
        internal static void Awaken(GameObject root)
        {
            if (!root.activeInHierarchy || root.scene.isPrefab) return;
            foreach (var go in Subtree(root).Where(g => g.activeInHierarchy).ToList())
                foreach (var c in go.components.ToList())
                {
                    if (!Object.Alive(c)) continue;
                    if (awoken.Add(c)) Send(c, "Awake");
                    if (c is MonoBehaviour mb && mb.isActiveAndEnabled && enabledCalled.Add(mb)) Send(mb, "OnEnable");
                }
        }

        internal static List<GameObject> Subtree(GameObject root)
        {
            var list = new List<GameObject>();
            void Walk(Transform t) { list.Add(t.gameObject); foreach (var c in t.children.ToList()) Walk(c); }
            Walk(root.transform);
            return list;
        }

        internal static HashSet<GameObject> ActiveSubtree(GameObject root)
            => new HashSet<GameObject>(Subtree(root).Where(g => g.activeInHierarchy));

        internal static void ActivationChanged(GameObject root, HashSet<GameObject> before)
        {
            if (deferDepth > 0 || root.scene.isPrefab) return;
            foreach (var go in Subtree(root))
            {
                bool was = before.Contains(go), now = go.activeInHierarchy;
                if (was && !now) Deactivated(go);
            }
            if (root.activeInHierarchy) Awaken(root);
        }

        static void Deactivated(GameObject go)
        {
            foreach (var mb in go.components.OfType<MonoBehaviour>().ToList())
            {
                mb.StopAllCoroutines();
                if (enabledCalled.Remove(mb)) Send(mb, "OnDisable");
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || deferDepth > 0 || !awoken.Contains(mb)) return;
            if (mb.isActiveAndEnabled && enabledCalled.Add(mb)) Send(mb, "OnEnable");
            else if (!mb.isActiveAndEnabled && enabledCalled.Remove(mb)) Send(mb, "OnDisable");
        }

        internal static MethodInfo FindMessage(Type type, string name)
        {
            lock (messageCache)
            {
                if (messageCache.TryGetValue((type, name), out var m)) return m;
                for (var t = type; t != null && t.Assembly != typeof(Runtime).Assembly; t = t.BaseType)
                {
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name);
                    if (m != null) break;
                }
                return messageCache[(type, name)] = m;
            }
        }

        // Calls a message by name, as Unity does; an IEnumerator result runs as a coroutine.
        internal static void Send(Component c, string name, params object[] args)
        {
            var m = FindMessage(c.GetType(), name);
            if (m == null) return;
            // A message may be declared without the argument Unity offers it.
            if (m.GetParameters().Length == 0) args = new object[0];
            try
            {
                var result = m.Invoke(c, args);
                if (result is IEnumerator e && c is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException x)
            {
                Debug.LogException(x.InnerException ?? x);
            }
        }

        internal static void SendMessage(GameObject go, string name)
        {
            foreach (var c in go.components.ToList()) if (Object.Alive(c)) Send(c, name);
        }

        internal static void SendToObject(GameObject go, string name, object arg)
        {
            if (!go.activeInHierarchy) return;
            foreach (var c in go.components.OfType<MonoBehaviour>().Where(b => b.isActiveAndEnabled).ToList()) Send(c, name, arg);
        }

        internal static IEnumerable<MonoBehaviour> Live() => behaviours.Where(b => b.isActiveAndEnabled).ToList();

        internal static void RunStarts()
        {
            foreach (var mb in Live())
                if (awoken.Contains(mb) && !started.Contains(mb) && !DestroyedUndelayed(mb) && started.Add(mb) && mb.isActiveAndEnabled) Send(mb, "Start");
        }

        // Unity gives no Start to a behaviour destroyed without a delay (itself, its object or an ancestor) before its first frame.
        static bool DestroyedUndelayed(MonoBehaviour mb)
        {
            for (var t = mb.transform; t != null; t = t.parent)
                if (destroyQueue.Any(d => d.delay <= 0 && (ReferenceEquals(d.obj, t.gameObject) || ReferenceEquals(d.obj, t))))
                    return true;
            return destroyQueue.Any(d => d.delay <= 0 && ReferenceEquals(d.obj, mb));
        }

        internal static void Broadcast(string message)
        {
            foreach (var mb in Live()) if (started.Contains(mb) && mb.isActiveAndEnabled) Send(mb, message);
        }

        internal static void BroadcastAll(string message, params object[] args)
        {
            foreach (var mb in behaviours.Where(Object.Alive).ToList()) Send(mb, message, args);
        }

        internal static void StepCoroutines()
        {
            foreach (var mb in behaviours.Where(Object.Alive).ToList())
                foreach (var co in mb.coroutines.ToList()) co.Step();
        }

        internal static void Destroy(Object obj, float delay)
        {
            if (!Object.Alive(obj)) return;
            destroyQueue.Add((obj, Time.time + delay, delay));
        }

        internal static void ProcessDestroyQueue()
        {
            var due = destroyQueue.Where(d => d.at <= Time.time).ToList();
            destroyQueue.RemoveAll(d => d.at <= Time.time);
            foreach (var (obj, _, _) in due) DestroyNow(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.Alive(obj)) return;
            if (obj is GameObject go)
            {
                var tree = Subtree(go);
                foreach (var g in tree) Deactivated(g);
                foreach (var g in tree)
                    foreach (var c in g.components.ToList())
                        if (awoken.Contains(c)) Send(c, "OnDestroy");
                if (go.transform.parent) go.transform.parent.children.Remove(go.transform);
                foreach (var g in tree)
                {
                    foreach (var c in g.components) Forget(c);
                    g.destroyed = true;
                    objects.Remove(g);
                }
            }
            else if (obj is Transform t) DestroyNow(t.gameObject);
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    mb.StopAllCoroutines();
                    if (enabledCalled.Remove(mb)) Send(mb, "OnDisable");
                }
                if (awoken.Contains(c)) Send(c, "OnDestroy");
                c.gameObject.components.Remove(c);
                Forget(c);
            }
            else obj.destroyed = true;
        }

        static void Forget(Component c)
        {
            c.destroyed = true;
            awoken.Remove(c);
            if (c is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
                behaviours.Remove(mb);
                enabledCalled.Remove(mb);
                started.Remove(mb);
            }
        }

        internal static void DestroyScene(Scene scene)
        {
            foreach (var go in objects.Where(g => Object.Alive(g) && g.transform.parent == null && g.scene == scene).ToList())
                DestroyNow(go);
        }

        // Instantiate: clones the whole tree and points references inside it at the clones.
        internal static T Clone<T>(T original, Vector3? position, Quaternion? rotation, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                // With all set, every instance field is copied, private and read-only ones
                // included, and only [NonSerialized] fields are left out; Unity's Instantiate of
                // an object that is not a GameObject or component copies just its serialized
                // fields.
                CopyFields(original, copy, new Dictionary<object, object>(), true);
                copy.name = original.name + "(Clone)";
                return (T)copy;
            }
            var map = new Dictionary<object, object>();
            deferDepth++;
            GameObject clone;
            try
            {
                clone = CloneTree(source, parent, map);
                clone.name = source.name + "(Clone)";
                if (parent == null) clone.MoveToScene(SceneForNewObject());
                if (position.HasValue) clone.transform.position = position.Value;
                if (rotation.HasValue) clone.transform.rotation = rotation.Value;
                foreach (var pair in map.ToList())
                    if (pair.Key is Component c) CopyFields(c, (Component)pair.Value, map, false);
            }
            finally { deferDepth--; }
            if (deferDepth == 0) Awaken(clone);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name);
            go.SetActive(source.activeSelf);
            go.layer = source.layer;
            map[source] = go;
            map[source.transform] = go.transform;
            if (parent != null) go.transform.SetParent(parent, false);
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            foreach (var c in source.components.Skip(1))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                if (copy is MonoBehaviour mb) behaviours.Add(mb);
                map[c] = copy;
            }
            foreach (var child in source.transform.children) CloneTree(child.gameObject, go.transform, map);
            return go;
        }

        static bool Serialized(FieldInfo f, bool engineType)
        {
            if (f.IsStatic || f.IsInitOnly && !engineType || f.IsNotSerialized) return false;
            return engineType || f.IsPublic || f.GetCustomAttribute<SerializeField>() != null;
        }

        internal static void CopyFields(object from, object to, Dictionary<object, object> map, bool all)
        {
            for (var t = from.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                bool engineType = all || t.Assembly == typeof(Runtime).Assembly;
                if (t == typeof(Component) || t == typeof(MonoBehaviour) || t == typeof(Transform)) continue;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (Serialized(f, engineType)) f.SetValue(to, CopyValue(f.GetValue(from), map));
            }
        }

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Array a:
                    var arr = (Array)a.Clone();
                    for (int i = 0; i < arr.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map), i);
                    return arr;
                case IList list when v.GetType().IsGenericType:
                    var copy = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var e in list) copy.Add(CopyValue(e, map));
                    return copy;
            }
            var type = v.GetType();
            // Value types, delegates and classes without [Serializable] are passed on as the same
            // value or instance. Unity does not serialize delegates or such classes, so it leaves
            // those fields of a clone as the clone's own constructor sets them. Unity also points
            // object references inside serializable structs at the clones, which a struct passed
            // on here does not get.
            if (type.IsValueType || type.IsSubclassOf(typeof(Delegate)) || !type.IsSerializable) return v;
            var clone = Activator.CreateInstance(type, true);
            CopyFields(v, clone, map, false);
            return clone;
        }

        internal static void Reset()
        {
            foreach (var go in objects.ToList()) DestroyNow(go);
            objects.Clear(); behaviours.Clear(); awoken.Clear(); enabledCalled.Clear(); started.Clear(); destroyQueue.Clear();
        }
    }
}
