// Stand-in for the Unity player loop (not a Unity API: the example and the tests drive it).
// One Step() is one frame of 1/60 s times Time.timeScale:
//   Start of new behaviours; UI click; FixedUpdate, physics step, WaitForFixedUpdate;
//   Update, due Invoke calls, coroutines; LateUpdate; destroys; a scene load asked for during the frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameTime = 1f / 60f;

        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Behaviour> pendingStart = new List<Behaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<(MonoBehaviour owner, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();
        private static readonly List<(Object target, float time)> destroys = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        internal static bool loading;

        public static int frameCount { get; private set; }

        // シーン上の GameObject（プレハブ・破棄済みを除く）
        public static IEnumerable<GameObject> SceneObjects() => objects.Where(o => o.InScene).ToList();

        public static GameObject CreatePrefab(string name) => new GameObject(name, true);

        internal static void Register(GameObject go) => objects.Add(go);

        // ─── 実行 ───
        public static void Run(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds * 60f));
            for (int i = 0; i < frames; i++) Step();
        }

        public static void Step()
        {
            frameCount++;
            Time.deltaTime = FrameTime * Time.timeScale;
            Time.time += Time.deltaTime;
            // Real time here advances a fixed 1/60 s per frame, unscaled, whatever the wall clock
            // does; Unity reads the actual elapsed real time instead.
            Time.realtimeSinceStartup += FrameTime;

            RunStarts();
            EventSystem.DispatchClick();
            RunStarts();

            // Each frame makes exactly one FixedUpdate pass and one physics step with the frame's
            // scaled delta, even when Time.timeScale is 0. Unity instead runs as many fixed steps
            // as Time.fixedDeltaTime fits into the elapsed time, which can be none or several.
            SendToAll("FixedUpdate");
            Physics2D.Simulate(Time.deltaTime);
            ResumeCoroutines(fixedPhase: true);

            SendToAll("Update");
            RunInvokes();
            ResumeCoroutines(fixedPhase: false);
            SendToAll("LateUpdate");

            RunDestroys();
            SceneManager.LoadPending();
            Input.EndFrame();
        }

        private static void SendToAll(string message)
        {
            RunStarts();
            foreach (var go in SceneObjects())
                foreach (var comp in go.components.ToList())
                    if (comp is Behaviour b && b.enabledCalled && b.started && !b.destroyed)
                        Send(b, message);
        }

        private static void RunStarts()
        {
            while (pendingStart.Count > 0)
            {
                var batch = pendingStart.ToList();
                pendingStart.Clear();
                foreach (var b in batch)
                {
                    if (b.started || !b.enabledCalled || b.destroyed) continue;
                    b.started = true;
                    if (Send(b, "Start") is IEnumerator routine) StartCoroutine((MonoBehaviour)b, routine);
                }
            }
        }

        // ─── メッセージ (Awake, Update, OnTriggerEnter2D ...) ───
        internal static object Send(Component target, string message, params object[] args)
        {
            MethodInfo method = FindMessage(target.GetType(), message, args.Length);
            if (method == null) return null;
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        internal static MethodInfo FindMessage(Type type, string message, int argCount)
        {
            if (messages.TryGetValue((type, message), out var cached)) return cached;
            MethodInfo found = null;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == argCount);
            return messages[(type, message)] = found;
        }

        // ─── 有効化: Awake / OnEnable / OnDisable ───
        internal static void Refresh(GameObject go)
        {
            foreach (var comp in go.components.ToList()) Activate(comp);
            foreach (var child in go.transform.children.ToList()) Refresh(child.gameObject);
        }

        internal static void Activate(Component comp)
        {
            GameObject go = comp.gameObject;
            bool live = !loading && !comp.destroyed && go.InScene && go.activeInHierarchy;
            if (live && !comp.awoken)
            {
                comp.awoken = true;
                Send(comp, "Awake");
                live = !comp.destroyed && go.InScene && go.activeInHierarchy;
            }
            if (!(comp is Behaviour b)) return;
            bool on = live && b.enabled && b.awoken;
            if (on && !b.enabledCalled)
            {
                b.enabledCalled = true;
                Send(b, "OnEnable");
                if (!b.started) pendingStart.Add(b);
            }
            else if (!on && b.enabledCalled)
            {
                b.enabledCalled = false;
                Send(b, "OnDisable");
            }
            if (!go.activeInHierarchy || comp.destroyed)
                coroutines.RemoveAll(c => c.owner == comp && Stop(c));
        }

        // シーンを組み終えたら、ルートから順に Awake / OnEnable
        internal static void ActivateLoaded()
        {
            foreach (var go in SceneObjects().Where(o => o.transform.parent == null)) Refresh(go);
        }

        // ─── Instantiate ───
        internal static GameObject Clone(GameObject original, Vector3? position, Quaternion? rotation)
        {
            var map = new Dictionary<Object, Object>();
            bool wasLoading = loading;
            loading = true;
            GameObject root = CloneTree(original, null, map);
            foreach (var pair in map)
                if (pair.Key is Component src) CopyFields(src, pair.Value, src.GetType(), map);
            if (position.HasValue) root.transform.position = position.Value;
            if (rotation.HasValue) root.transform.rotation = rotation.Value;
            loading = wasLoading;
            if (!loading) Refresh(root);
            return root;
        }

        private static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            // Every copy, the root included, keeps the source's name, so the result of Instantiate
            // has the prefab's exact name; Unity appends "(Clone)" to the root's name.
            var copy = new GameObject(src.name) { tag = src.tag, layer = src.layer };
            map[src] = copy;
            if (!src.activeSelf) copy.SetActive(false);
            if (src.transform is RectTransform) copy.AddComponent<RectTransform>();
            map[src.transform] = copy.transform;
            copy.transform.SetParent(parent, false);
            foreach (var comp in src.components.Skip(1).Where(c => !c.destroyed))
            {
                var clone = (Component)Activator.CreateInstance(comp.GetType(), true);
                clone.gameObject = copy;
                copy.components.Add(clone);
                map[comp] = clone;
            }
            foreach (var child in src.transform.children) CloneTree(child.gameObject, copy.transform, map);
            return copy;
        }

        private static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
                        yield return f;
        }

        private static void CopyFields(object src, object dst, Type type, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields(type))
            {
                object value = CloneValue(f.GetValue(src), map, out bool copied);
                if (copied) f.SetValue(dst, value);
            }
        }

        private static object CloneValue(object value, Dictionary<Object, Object> map, out bool copied)
        {
            copied = true;
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _:
                    return value;
                case Array array:
                    var newArray = (Array)array.Clone();
                    for (int i = 0; i < array.Length; i++) newArray.SetValue(CloneValue(array.GetValue(i), map, out _), i);
                    return newArray;
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) newList.Add(CloneValue(item, map, out _));
                    return newList;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum) return value;
            if (type.IsDefined(typeof(SerializableAttribute), false))
            {
                object copy = type.IsValueType ? value : Activator.CreateInstance(type, true);
                CopyFields(value, copy, type, map);
                return copy;
            }
            copied = false;
            return null;
        }

        // ─── Destroy ───
        internal static void QueueDestroy(Object target, float time) => destroys.Add((target, time));

        private static void RunDestroys()
        {
            var due = destroys.Where(d => d.time <= Time.time).ToList();
            destroys.RemoveAll(d => d.time <= Time.time);
            foreach (var d in due) DestroyNow(d.target);
        }

        internal static void DestroyNow(Object target)
        {
            if (target == null) return;
            // A Transform target matches neither branch and is passed over silently; Unity refuses
            // to destroy a Transform and logs an error instead.
            if (target is GameObject go)
            {
                foreach (var child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                foreach (var comp in go.components.ToList()) DestroyComponent(comp);
                go.transform.parent?.children.Remove(go.transform);
                go.destroyed = true;
                objects.Remove(go);
            }
            else if (target is Component comp && !(comp is Transform))
            {
                DestroyComponent(comp);
                comp.gameObject.components.Remove(comp);
            }
        }

        private static void DestroyComponent(Component comp)
        {
            if (comp is Behaviour b && b.enabledCalled)
            {
                b.enabledCalled = false;
                Send(b, "OnDisable");
            }
            if (comp.awoken) Send(comp, "OnDestroy");
            comp.destroyed = true;
            coroutines.RemoveAll(c => c.owner == comp && Stop(c));
            invokes.RemoveAll(i => i.owner == comp);
        }

        // ─── コルーチン ───
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co)
        {
            if (co != null) Stop(co);
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var co in coroutines.Where(c => c.owner == owner).ToList()) Stop(co);
        }

        private static bool Stop(Coroutine co)
        {
            co.done = true;
            return true;
        }

        private static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                if (co.stack.Count == 0)
                {
                    co.done = true;
                    break;
                }
                IEnumerator top = co.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.done = true;
                    break;
                }
                if (co.done) break;
                if (!moved)
                {
                    co.stack.Pop();
                    continue;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.Wait(yielded);
                break;
            }
            if (co.done) coroutines.Remove(co);
        }

        private static void ResumeCoroutines(bool fixedPhase)
        {
            foreach (var co in coroutines.ToList())
                if (!co.done && co.IsDue(fixedPhase)) Advance(co);
            coroutines.RemoveAll(c => c.done);
        }

        // ─── Invoke ───
        internal static void Invoke(MonoBehaviour owner, string method, float delay) => invokes.Add((owner, method, Time.time + delay));

        private static void RunInvokes()
        {
            var due = invokes.Where(i => i.time <= Time.time).ToList();
            invokes.RemoveAll(i => i.time <= Time.time);
            // A method name that matches no method makes Send return null, so the call is dropped
            // without a message; Unity logs an error when an invoked method cannot be found.
            foreach (var call in due)
                if (call.owner && call.owner.gameObject.activeInHierarchy) Send(call.owner, call.method);
        }

        // ─── シーン ───
        internal static void UnloadScene()
        {
            foreach (var go in SceneObjects().Where(o => o.transform.parent == null && !o.dontDestroyOnLoad)) DestroyNow(go);
            objects.RemoveAll(o => o.isPrefab && !o.dontDestroyOnLoad);
        }

        // テスト用: すべてを破棄して時間・入力を初期化する
        public static void Reset()
        {
            foreach (var go in SceneObjects().Where(o => o.transform.parent == null)) DestroyNow(go);
            objects.Clear();
            pendingStart.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroys.Clear();
            Physics2D.Clear();
            Time.time = 0f;
            Time.timeScale = 1f;
            frameCount = 0;
            Input.Clear();
            SceneManager.Clear();
        }

        // ─── エディタ: Application.isPlaying = false で 1 回再描画 ───
        public static void EditorRepaint()
        {
            Application.isPlaying = false;
            try
            {
                var all = SceneObjects().SelectMany(o => o.components.OfType<MonoBehaviour>().Select(c => (o, c))).ToList();
                foreach (var (_, c) in all) Send(c, "OnValidate");
                foreach (var (o, c) in all)
                    if (o.activeInHierarchy && c.enabled && c.GetType().IsDefined(typeof(ExecuteAlways), true)) Send(c, "Update");
                foreach (var (o, c) in all)
                    if (o.activeInHierarchy && c.enabled) Send(c, "OnDrawGizmos");
            }
            finally
            {
                Application.isPlaying = true;
            }
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        private object waitFor;
        private int yieldFrame;
        private float resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal void Wait(object instruction)
        {
            waitFor = instruction;
            yieldFrame = Engine.frameCount;
            if (instruction is WaitForSeconds s) resumeAt = Time.time + s.seconds;
        }

        internal bool IsDue(bool fixedPhase)
        {
            if (waitFor is WaitForFixedUpdate) return fixedPhase && Engine.frameCount > yieldFrame;
            if (fixedPhase || Engine.frameCount <= yieldFrame) return false;
            switch (waitFor)
            {
                case WaitForSeconds _: return Time.time >= resumeAt - 1e-5f;
                case Coroutine other: return other.done;
                default: return true;
            }
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset()
        {
        }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        public readonly float waitTime;
        private readonly float until;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
            until = Time.realtimeSinceStartup + time;
        }

        public override bool keepWaiting => Time.realtimeSinceStartup < until - 1e-5f;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting => !predicate();
    }
}
