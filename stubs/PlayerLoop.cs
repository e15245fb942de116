// Stand-in for Unity (UnityEngine, UnityEngine.SceneManagement): the frame loop on simulated time, coroutines and scene loading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    // What the Unity player does; the host starts a scene and runs frames.
    public static class PlayerLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static int tick;

        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        public static void Start(int buildIndex)
        {
            Application.isPlaying = true;
            SceneManager.LoadScene(buildIndex);
        }

        public static void Frame()
        {
            SceneManager.LoadPending();
            Time.time += Time.deltaTime;
            tick++;

            foreach (var behaviour in Behaviours().Where(b => !b.started))
            {
                behaviour.started = true;
                Call(behaviour, "Start");
            }

            Array.ForEach(Behaviours(), b => Call(b, "Update"));
            Resume(false);
            Array.ForEach(Behaviours(), b => Call(b, "LateUpdate"));
            tick++;
            Resume(true);
        }

        // Runs frames until done() holds, the game quits, or the simulated seconds pass; tells whether done() holds.
        public static bool RunUntil(Func<bool> done, float seconds)
        {
            var end = Time.time + seconds;
            while (!done() && Application.isPlaying && Time.time < end)
                Frame();
            return done();
        }

        internal static void Call(Component component, string methodName)
        {
            var key = (component.GetType(), methodName);
            if (!methods.TryGetValue(key, out var method))
                methods[key] = method = key.Item1.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            method?.Invoke(component, null);
        }

        private static MonoBehaviour[] Behaviours() => Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.enabled).ToArray();

        private static void Resume(bool endOfFrame)
        {
            foreach (var coroutine in coroutines.ToArray())
                if (!coroutine.done && coroutine.Ready(endOfFrame))
                    coroutine.MoveNext();
            coroutines.RemoveAll(c => c.done);
        }

        internal static void Clear()
        {
            objects.Clear();
            coroutines.Clear();
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        /// <summary>
        /// Fixed at 1/60 s, so 60 frames make one simulated second; in Unity it is the real time
        /// the last frame took.
        /// </summary>
        public static float deltaTime => 1f / 60f;
    }

    public static class Application
    {
        public static bool isPlaying { get; internal set; }

        /// <summary>
        /// Only clears isPlaying, which the host loop checks; Unity closes the player instead, and
        /// ignores the call in the editor.
        /// </summary>
        public static void Quit() => isPlaying = false;
    }

    public class YieldInstruction { }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    // Runs its routine at once up to the first yield; a yielded IEnumerator runs nested, a yielded Coroutine is waited for.
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly IEnumerator routine;
        internal bool done;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private object waitingOn;
        private float resumeAt;
        private int yieldTick;

        internal Coroutine(IEnumerator routine)
        {
            this.routine = routine;
            stack.Push(routine);
            MoveNext();
        }

        internal bool Ready(bool endOfFrame)
        {
            switch (waitingOn)
            {
                case Coroutine nested: return nested.done;
                case WaitForEndOfFrame _: return endOfFrame && yieldTick < PlayerLoop.tick;
                case WaitForSeconds _: return !endOfFrame && Time.time >= resumeAt;
                default: return !endOfFrame && yieldTick < PlayerLoop.tick;
            }
        }

        internal void MoveNext()
        {
            while (stack.Count > 0)
            {
                if (!stack.Peek().MoveNext())
                {
                    stack.Pop();
                    continue;
                }

                waitingOn = stack.Peek().Current;
                if (waitingOn is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }

                yieldTick = PlayerLoop.tick;
                if (waitingOn is WaitForSeconds wait)
                    resumeAt = Time.time + wait.seconds;
                return;
            }

            done = true;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        private static readonly Dictionary<int, Action> builders = new Dictionary<int, Action>();
        private static Scene active;
        private static int? pending;

        // Stand-in for the build settings: the host registers what builds each scene.
        public static void AddScene(int buildIndex, Action build) => builders[buildIndex] = build;

        // As in Unity, the scene is loaded at the start of the next frame.
        public static void LoadScene(int sceneBuildIndex) => pending = sceneBuildIndex;

        public static Scene GetActiveScene() => active;

        internal static void LoadPending()
        {
            if (pending is not int buildIndex)
                return;

            pending = null;
            // Drops every object and coroutine without calling OnDisable or OnDestroy, which Unity
            // calls on a scene's objects as it unloads them.
            PlayerLoop.Clear();
            active = new Scene { buildIndex = buildIndex };
            builders[buildIndex]();
        }
    }
}
