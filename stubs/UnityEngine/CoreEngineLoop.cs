// Stand-in for Unity's engine (UnityEngine): the player's frame loop, message dispatch and Time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        internal static double Now;
        internal static int FrameCount;

        public static float time => (float)Now;

        /// <summary>
        /// Always FrameTime in this stub, even when read inside FixedUpdate, where Unity returns
        /// fixedDeltaTime instead.
        /// </summary>
        public static float deltaTime => EngineLoop.FrameTime;

        public static float fixedDeltaTime { get; set; } = 0.02f;
    }

    // Runs frames as the Unity player would. The start program and the tests call RunFrame/RunFrames.
    public static class EngineLoop
    {
        private const BindingFlags AllInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private sealed class InvokeTimer
        {
            public MonoBehaviour Owner;
            public string Method;
            public double Due;
            public float Rate;
            public bool Cancelled;
        }

        private static readonly List<GameObject> _objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<InvokeTimer> _invokes = new List<InvokeTimer>();
        private static readonly List<KeyValuePair<Object, double>> _pendingDestroys = new List<KeyValuePair<Object, double>>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> _methods = new Dictionary<(Type, string, int), MethodInfo>();
        private static bool _inEndOfFrame;
        private static int _mainThread = System.Threading.Thread.CurrentThread.ManagedThreadId;

        // The thread that runs frames (at first: the one that touched the engine first).
        internal static bool OnMainThread => System.Threading.Thread.CurrentThread.ManagedThreadId == _mainThread;

        // Seconds of game time one frame lasts; Time advances by this much after each frame.
        public static float FrameTime = 0.02f;

        // The network layer pumps its messages here, once a frame, between Update and LateUpdate.
        public static event Action NetworkPump;

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                RunFrame();
            }
        }

        public static void RunFrame()
        {
            _mainThread = System.Threading.Thread.CurrentThread.ManagedThreadId;
            Application.RaisePendingLogs();
            foreach (MonoBehaviour mb in _behaviours.ToArray())
            {
                if (!mb.Started && mb.Awoken && !mb.IsDestroyed && mb.isActiveAndEnabled)
                {
                    mb.Started = true;
                    if (Send(mb, "Start") is IEnumerator routine)
                    {
                        StartCoroutine(mb, routine, null);
                    }
                }
            }
            // FixedUpdate and the physics step run exactly once per frame here, whatever the ratio
            // of FrameTime to fixedDeltaTime, whereas Unity runs as many fixed steps per frame as
            // the elapsed time calls for, which can be none or several.
            RunPhase("FixedUpdate");
            Physics.Simulate(Time.fixedDeltaTime);
            RunPhase("Update");
            RunCoroutines(false);
            RunInvokes();
            try
            {
                NetworkPump?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            RunPhase("LateUpdate");
            RunCoroutines(true);
            foreach (var pending in _pendingDestroys.Where(p => p.Value <= Time.Now + 1e-6).ToArray())
            {
                _pendingDestroys.Remove(pending);
                if (pending.Key)
                {
                    pending.Key.DestroyNow();
                }
            }
            _objects.RemoveAll(go => go.IsDestroyed);
            _behaviours.RemoveAll(mb => mb.IsDestroyed);
            Time.Now += FrameTime;
            Time.FrameCount++;
        }

        // Destroys every object at once and forgets all state, so that a test starts clean.
        public static void Reset()
        {
            _mainThread = System.Threading.Thread.CurrentThread.ManagedThreadId;
            foreach (GameObject go in _objects.ToArray())
            {
                if (!go.IsDestroyed && go.transform.parent is null)
                {
                    go.DestroyNow();
                }
            }
            _objects.Clear();
            _behaviours.Clear();
            _coroutines.Clear();
            _invokes.Clear();
            _pendingDestroys.Clear();
            Resources.Clear();
            Time.Now = 0;
            Time.FrameCount = 0;
            Application.IsQuitRequested = false;
        }

        private static void RunPhase(string message)
        {
            foreach (MonoBehaviour mb in _behaviours.ToArray())
            {
                if (mb.Started && !mb.IsDestroyed && mb.isActiveAndEnabled && FindMethod(mb.GetType(), message, 0) != null)
                {
                    Send(mb, message);
                }
            }
        }

        internal static void Register(GameObject go) => _objects.Add(go);

        // Live scene objects (not prefabs registered as assets).
        internal static GameObject[] SceneObjects() =>
            _objects.Where(go => !go.IsDestroyed && !go.transform.root.gameObject.IsAsset).ToArray();

        internal static void ScheduleDestroy(Object obj, double due) => _pendingDestroys.Add(new KeyValuePair<Object, double>(obj, due));

        internal static void Added(Component component)
        {
            if (!(component is MonoBehaviour mb))
            {
                return;
            }
            _behaviours.Add(mb);
            if (mb.gameObject.activeInHierarchy)
            {
                mb.Awoken = true;
                Send(mb, "Awake");
                if (mb.enabled && mb.gameObject.activeInHierarchy && !mb.IsDestroyed)
                {
                    Send(mb, "OnEnable");
                }
            }
        }

        internal static void Removing(Component component)
        {
            if (!(component is MonoBehaviour mb))
            {
                return;
            }
            if (mb.Awoken && mb.enabled && mb.gameObject.activeInHierarchy)
            {
                Send(mb, "OnDisable");
            }
            if (mb.Awoken)
            {
                Send(mb, "OnDestroy");
            }
            StopCoroutines(c => c.Owner == mb);
            CancelInvokes(mb, null);
        }

        internal static void ActivationChanged(GameObject go, bool active)
        {
            foreach (Component component in go.ComponentList.ToArray())
            {
                if (!(component is MonoBehaviour mb) || mb.IsDestroyed)
                {
                    continue;
                }
                if (active)
                {
                    if (!mb.Awoken)
                    {
                        mb.Awoken = true;
                        Send(mb, "Awake");
                    }
                    if (mb.enabled && go.activeInHierarchy)
                    {
                        Send(mb, "OnEnable");
                    }
                }
                else
                {
                    if (mb.Awoken && mb.enabled)
                    {
                        Send(mb, "OnDisable");
                    }
                    StopCoroutines(c => c.Owner == mb);
                }
            }
            foreach (Transform child in go.transform.Children.ToArray())
            {
                if (child.gameObject.activeSelf)
                {
                    ActivationChanged(child.gameObject, active);
                }
            }
        }

        internal static void EnabledChanged(Behaviour behaviour)
        {
            if (behaviour is MonoBehaviour mb && mb.Awoken && !mb.IsDestroyed && mb.gameObject.activeInHierarchy)
            {
                Send(mb, mb.enabled ? "OnEnable" : "OnDisable");
            }
        }

        // The most derived method of that name taking no argument (or, for argCount 1, at most one).
        private static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            if (_methods.TryGetValue((type, name, argCount), out MethodInfo found))
            {
                return found;
            }
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(AllInstance).Where(m => m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= argCount)
                    .OrderByDescending(m => m.GetParameters().Length).FirstOrDefault();
            }
            _methods[(type, name, argCount)] = found;
            return found;
        }

        private static object Invoke(MonoBehaviour target, MethodInfo method, object value)
        {
            try
            {
                return method.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { value });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (ArgumentException e)
            {
                Debug.LogException(e);
            }
            return null;
        }

        private static object Send(MonoBehaviour target, string message)
        {
            MethodInfo method = FindMethod(target.GetType(), message, 0);
            return method == null ? null : Invoke(target, method, null);
        }

        internal static object CallMethod(MonoBehaviour target, string name, object value, out bool found)
        {
            MethodInfo method = (value == null ? FindMethod(target.GetType(), name, 0) : null) ?? FindMethod(target.GetType(), name, 1);
            found = method != null;
            return found ? Invoke(target, method, value) : null;
        }

        internal static bool SendMessage(GameObject go, string name, object value)
        {
            bool received = false;
            foreach (MonoBehaviour mb in go.ComponentList.OfType<MonoBehaviour>().ToArray())
            {
                CallMethod(mb, name, value, out bool found);
                received |= found;
            }
            return received;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null)
            {
                return null;
            }
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine { Owner = owner, Root = routine, MethodName = methodName };
            coroutine.Stack.Push(routine);
            _coroutines.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        internal static void StopCoroutines(Func<Coroutine, bool> match)
        {
            foreach (Coroutine c in _coroutines.Where(match).ToArray())
            {
                c.Done = true;
            }
        }

        private static void Advance(Coroutine c)
        {
            while (!c.Done)
            {
                IEnumerator top = c.Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.Done = true;
                    return;
                }
                if (c.Done)
                {
                    return;
                }
                if (!moved)
                {
                    c.Stack.Pop();
                    c.Done = c.Stack.Count == 0;
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    c.Stack.Push(nested);
                    continue;
                }
                c.Waiting = current;
                c.ResumeFrame = current is WaitForEndOfFrame && !_inEndOfFrame ? Time.FrameCount : Time.FrameCount + 1;
                if (current is WaitForSeconds wait)
                {
                    c.ResumeTime = Time.Now + wait.Seconds;
                }
                return;
            }
        }

        private static bool Ready(Coroutine c, bool endOfFrame)
        {
            if (c.Done || Time.FrameCount < c.ResumeFrame || (c.Waiting is WaitForEndOfFrame) != endOfFrame)
            {
                return false;
            }
            if (c.Waiting is WaitForSeconds)
            {
                return Time.Now + 1e-6 >= c.ResumeTime;
            }
            return !(c.Waiting is Coroutine other) || other.Done;
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            _inEndOfFrame = endOfFrame;
            foreach (Coroutine c in _coroutines.ToArray())
            {
                if (!c.Done && !c.Owner)
                {
                    c.Done = true;
                }
                if (Ready(c, endOfFrame))
                {
                    Advance(c);
                }
            }
            _coroutines.RemoveAll(c => c.Done);
            _inEndOfFrame = false;
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float rate) =>
            _invokes.Add(new InvokeTimer { Owner = owner, Method = method, Due = Time.Now + time, Rate = rate });

        internal static void CancelInvokes(MonoBehaviour owner, string method)
        {
            foreach (InvokeTimer timer in _invokes)
            {
                if (timer.Owner == owner && (method == null || timer.Method == method))
                {
                    timer.Cancelled = true;
                }
            }
        }

        private static void RunInvokes()
        {
            foreach (InvokeTimer timer in _invokes.ToArray())
            {
                if (timer.Cancelled || timer.Due > Time.Now + 1e-6)
                {
                    continue;
                }
                if (!timer.Owner)
                {
                    timer.Cancelled = true;
                    continue;
                }
                if (timer.Rate > 0f)
                {
                    timer.Due += timer.Rate;
                }
                else
                {
                    timer.Cancelled = true;
                }
                CallMethod(timer.Owner, timer.Method, null, out bool found);
                if (!found)
                {
                    Debug.LogError("Trying to Invoke method: " + timer.Owner.GetType().Name + "." + timer.Method + " couldn't be called.");
                }
            }
            _invokes.RemoveAll(t => t.Cancelled);
        }
    }
}
