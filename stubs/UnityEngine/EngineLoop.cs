// Stand-in for the Unity engine (UnityEngine): frame loop, time, coroutines and yield instructions. Not Unity's code.
// EngineLoop and NativeDevice are the stand-in's own host API, not Unity API: the host (or a test) drives frames with them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private const double Epsilon = 1e-4;

        /// <summary>
        /// The frame length is a fixed value the host sets, unlike Unity, where Time.deltaTime is
        /// measured from each real frame.
        /// </summary>
        public static float deltaTime = 1f / 30f;

        internal static double _time;
        internal static int _frameCount;
        internal static int _requestsInFlight;
        internal static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        internal static readonly List<MonoBehaviour> _pendingStart = new List<MonoBehaviour>();
        internal static readonly List<Object> _pendingDestroy = new List<Object>();
        private static readonly List<PendingInvoke> _invokes = new List<PendingInvoke>();

        private sealed class PendingInvoke
        {
            public MonoBehaviour target;
            public string methodName;
            public double due;
            public int frame;
        }

        /// <summary>
        /// No Update, LateUpdate or FixedUpdate message is sent during this stub's frame, unlike
        /// Unity, which calls them on every enabled behaviour each frame. Only Start, Invoke,
        /// coroutines, Animator evaluation and deferred destruction run here.
        /// </summary>
        public static void Frame()
        {
            _frameCount++;
            RunStarts();
            RunInvokes();
            RunCoroutines(false);
            foreach (GameObject gameObject in GameObject._scene)
            {
                foreach (Component component in gameObject._components)
                {
                    if (component is Animator animator && animator.enabled && gameObject.activeInHierarchy)
                    {
                        animator.Evaluate();
                    }
                }
            }
            RunCoroutines(true);
            for (int i = 0; i < _pendingDestroy.Count; i++)
            {
                Object.DestroyNow(_pendingDestroy[i]);
            }
            _pendingDestroy.Clear();
            _time += deltaTime;
            // While downloads run, a frame lasts until they end or deltaTime has passed in real time, so
            // simulated time does not run ahead of them on a slow machine.
            DateTime frameEnd = DateTime.UtcNow.AddSeconds(deltaTime);
            while (Volatile.Read(ref _requestsInFlight) > 0 && DateTime.UtcNow < frameEnd)
            {
                Thread.Sleep(1);
            }
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Frame();
            }
        }

        public static void RunFor(float seconds)
        {
            double end = _time + seconds;
            while (_time < end - Epsilon)
            {
                Frame();
            }
        }

        public static bool RunUntil(Func<bool> condition, float maxSeconds)
        {
            double end = _time + maxSeconds;
            while (!condition())
            {
                if (_time >= end - Epsilon)
                {
                    return false;
                }
                Frame();
            }
            return true;
        }

        public static void Reset()
        {
            while (GameObject._scene.Count > 0)
            {
                GameObject root = GameObject._scene[0].transform.Root.gameObject;
                Object.DestroyNow(root._dead ? GameObject._scene[0] : root);
            }
            while (ScriptableObject._live.Count > 0)
            {
                Object.DestroyNow(ScriptableObject._live[0]);
            }
            _coroutines.Clear();
            _invokes.Clear();
            _pendingStart.Clear();
            _pendingDestroy.Clear();
            Resources.ClearCache();
        }

        private static void RunStarts()
        {
            foreach (MonoBehaviour behaviour in _pendingStart.ToArray())
            {
                if (behaviour._dead)
                {
                    _pendingStart.Remove(behaviour);
                }
                else if (behaviour._onEnabled)
                {
                    _pendingStart.Remove(behaviour);
                    behaviour._started = true;
                    if (Messages.Send(behaviour, "Start") is IEnumerator routine)
                    {
                        behaviour.StartCoroutine(routine);
                    }
                }
            }
        }

        internal static void AddInvoke(MonoBehaviour target, string methodName, float time)
        {
            _invokes.Add(new PendingInvoke { target = target, methodName = methodName, due = _time + time, frame = _frameCount });
        }

        private static void RunInvokes()
        {
            foreach (PendingInvoke invoke in _invokes.ToArray())
            {
                if (invoke.target._dead)
                {
                    _invokes.Remove(invoke);
                }
                else if (_frameCount > invoke.frame && _time >= invoke.due - Epsilon)
                {
                    _invokes.Remove(invoke);
                    Messages.Send(invoke.target, invoke.methodName);
                }
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (owner.gameObject._isAsset || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(owner, routine);
            _coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine coroutine in _coroutines.ToArray())
            {
                if (coroutine._done || (coroutine._wait is WaitForEndOfFrame) != endOfFrame)
                {
                    continue;
                }
                if (coroutine._owner._dead)
                {
                    coroutine._done = true;
                }
                else if (endOfFrame || (coroutine._lastFrame != _frameCount && coroutine.IsReady()))
                {
                    coroutine.Step();
                }
            }
            _coroutines.RemoveAll(c => c._done);
        }

        internal static bool IsTimeReached(double time) => _time >= time - Epsilon;
    }

    public static class Time
    {
        public static float time => (float)EngineLoop._time;

        /// <summary>
        /// This gives simulated time, the same value as Time.time, unlike Unity, where
        /// realtimeSinceStartup is wall-clock time since the application started and keeps
        /// advancing independently of frames.
        /// </summary>
        public static float realtimeSinceStartup => (float)EngineLoop._time;

        public static float deltaTime => EngineLoop.deltaTime;
    }

    // Host API, not Unity: stands in for the device's native "is this app installed" query.
    public static class NativeDevice
    {
        public static readonly HashSet<string> installedApps = new HashSet<string>();

        public static bool IsAppInstalled(string appId) => installedApps.Contains(appId);
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour _owner;
        internal bool _done;
        internal object _wait;
        internal int _lastFrame;
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private double _resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            _stack.Push(routine);
        }

        internal bool IsReady()
        {
            if (_wait is WaitForSeconds)
            {
                return EngineLoop.IsTimeReached(_resumeAt);
            }
            if (_wait is AsyncOperation operation)
            {
                return operation.isDone;
            }
            return true;
        }

        // Runs the coroutine up to its next yield; a yielded IEnumerator runs nested, to its end.
        internal void Step()
        {
            _wait = null;
            while (!_done)
            {
                IEnumerator top = _stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Messages.LogException(e);
                    _done = true;
                    return;
                }
                if (!more)
                {
                    _stack.Pop();
                    _done = _stack.Count == 0;
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    _stack.Push(nested);
                    continue;
                }
                _wait = current;
                _lastFrame = EngineLoop._frameCount;
                if (current is WaitForSeconds wait)
                {
                    _resumeAt = EngineLoop._time + wait._seconds;
                }
                return;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;

        public WaitForSeconds(float seconds)
        {
            _seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone => IsDone();

        /// <summary>
        /// The base class reports done at once, unlike Unity, where isDone stays false until the
        /// underlying load or request completes.
        /// </summary>
        internal virtual bool IsDone() => true;
    }

    // As in Unity, an IEnumerator whose MoveNext is keepWaiting: the coroutine polls it once a frame.
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public virtual void Reset()
        {
        }
    }
}
