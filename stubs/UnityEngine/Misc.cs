// Stand-in for UnityEngine's TextAsset, ParticleSystem and AndroidJNI: data only; particles are not simulated and no JVM exists.
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text ?? ""; }
        public string text { get; }
        public byte[] bytes { get { return Encoding.UTF8.GetBytes(text); } }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public float startSize { get; set; } = 1f;

        public void Play(bool withChildren = true) { foreach (var p in Systems(withChildren)) p.isPlaying = true; }
        public void Stop(bool withChildren = true) { foreach (var p in Systems(withChildren)) p.isPlaying = false; }
        public void Emit(int count) { }

        private IEnumerable<ParticleSystem> Systems(bool withChildren) { return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this }; }
    }

    public static class AndroidJNI
    {
        public static int AttachCurrentThread() { lock (Stubs.AndroidHost.Attached) Stubs.AndroidHost.Attached.Add(Thread.CurrentThread.ManagedThreadId); return 0; }
        public static int DetachCurrentThread() { lock (Stubs.AndroidHost.Attached) Stubs.AndroidHost.Attached.Remove(Thread.CurrentThread.ManagedThreadId); return 0; }
    }
}

namespace Stubs
{
    /// <summary>What the AndroidJNI stand-in recorded.</summary>
    public static class AndroidHost
    {
        /// <summary>Managed ids of the threads attached to the (absent) JVM and not yet detached.</summary>
        public static readonly HashSet<int> Attached = new HashSet<int>();
        static AndroidHost() { Host.ResetHooks += () => { lock (Attached) Attached.Clear(); }; }
    }
}
