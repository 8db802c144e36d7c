// The host's part of the engine stand-in: the scene build list and builders, prefabs, and the frame loop that the start and the tests run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Stubs
{
    public struct LogEntry
    {
        public LogType Type;
        public string Message;
    }

    /// <summary>What Unity itself would do around the scripts: load the scenes, hold the assets, run the frames.</summary>
    public static class Host
    {
        /// <summary>Seconds of game time that each frame advances.</summary>
        public static float FrameStep = 1f / 60f;
        /// <summary>Every line written through Debug, in order.</summary>
        public static readonly List<LogEntry> Log = new List<LogEntry>();
        /// <summary>Exceptions that scripts threw inside the loop (Unity logs them and goes on).</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();
        /// <summary>When set, each log line is also written to the console.</summary>
        public static bool Echo;
        public static bool QuitRequested { get; internal set; }
        /// <summary>Runs at the start of each frame, before any Update (device input).</summary>
        public static event Action BeforeUpdate;
        /// <summary>Runs after LateUpdate (audio callbacks and the like).</summary>
        public static event Action AfterLateUpdate;

        /// <summary>Adds a scene to the build list, with the code that creates its root objects when it loads.</summary>
        public static void RegisterScene(string name, Action builder = null)
        {
            if (!SceneData.Build.Contains(name)) SceneData.Build.Add(name);
            SceneData.Builders[name] = builder;
        }

        /// <summary>Builds a prefab asset: objects made inside <paramref name="build"/> belong to no scene and never run.</summary>
        public static GameObject Prefab(string name, Action<GameObject> build = null)
        {
            var previous = Engine.TargetScene;
            Engine.TargetScene = SceneData.Asset;
            try
            {
                var root = new GameObject(name);
                build?.Invoke(root);
                return root;
            }
            finally { Engine.TargetScene = previous; }
        }

        /// <summary>A prefab with one component, returned for its fields to be set.</summary>
        public static T Prefab<T>(string name, Action<T> build = null) where T : Component
        {
            T component = null;
            Prefab(name, go => { component = go.AddComponent<T>(); build?.Invoke(component); });
            return component;
        }

        public static void Frame()
        {
            HostLoop.Frame();
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count && !QuitRequested; i++) HostLoop.Frame();
        }

        public static void RunSeconds(float seconds)
        {
            var end = Time.time + seconds - FrameStep / 2;
            while (Time.time < end && !QuitRequested) HostLoop.Frame();
        }

        /// <summary>Runs frames until the condition holds; false when it did not within the game-time limit.</summary>
        public static bool RunUntil(Func<bool> condition, float timeoutSeconds = 30f)
        {
            var end = Time.time + timeoutSeconds;
            while (!condition())
            {
                if (Time.time >= end || QuitRequested) return false;
                HostLoop.Frame();
            }
            return true;
        }

        /// <summary>Destroys every object and forgets the scenes, the build list, the time and the log: a new process, for the next test.</summary>
        public static void Reset(string persistentDataPath = null)
        {
            Engine.Reset();
            HostLoop.Reset();
            SceneData.Reset();
            SceneData.Build.Clear();
            SceneData.Builders.Clear();
            SceneManager.ClearEvents();
            Application.ResetState();
            BeforeUpdate = null;
            AfterLateUpdate = null;
            QuitRequested = false;
            Log.Clear();
            Exceptions.Clear();
            Time.Reset();
            PlayerPrefs.Forget();
            if (persistentDataPath != null) Application.persistentDataPath = persistentDataPath;
            ResetHooks?.Invoke();
        }

        /// <summary>The other stand-ins forget their state here on Reset.</summary>
        internal static event Action ResetHooks;

        internal static void RaiseBeforeUpdate() { BeforeUpdate?.Invoke(); }
        internal static void RaiseAfterLateUpdate() { AfterLateUpdate?.Invoke(); }
    }

    internal static class HostLoop
    {
        private static readonly List<Action> Pending = new List<Action>();

        internal static void Queue(Action operation) { Pending.Add(operation); }
        internal static void Reset() { Pending.Clear(); }

        internal static void Frame()
        {
            Time.Advance(Host.FrameStep);
            var ops = Pending.ToList();
            Pending.Clear();
            foreach (var op in ops) op();
            Host.RaiseBeforeUpdate();
            Engine.RunStarts();
            Engine.RunUpdate("Update");
            Coroutines.RunFramePass(Time.frameCount);
            Animator.RunPass();
            Engine.RunUpdate("LateUpdate");
            Host.RaiseAfterLateUpdate();
            Coroutines.RunEndOfFramePass();
            Engine.RunDestroys();
        }
    }
}
