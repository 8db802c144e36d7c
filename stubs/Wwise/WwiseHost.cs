// The host's side of the Wwise stand-in: event lengths set by the host, the posted and playing events, callbacks delivered after LateUpdate, and the RTPCs, states, seeks, stops and banks kept for tests.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Stubs
{
    public sealed class WwiseEvent
    {
        public string Name { get; internal set; }
        public GameObject GameObject { get; internal set; }
        public uint PlayingId { get; internal set; }
        public uint Flags { get; internal set; }
        public float Length { get; internal set; }
        public float Position { get; internal set; }
        public bool Stopped { get; internal set; }
        public bool Ended { get; internal set; }
        internal bool Started;
        internal AkCallbackManager.EventCallback Callback;
        internal object Cookie;
        public override string ToString() { return Name + "#" + PlayingId + " on " + (GameObject ? GameObject.name : "null"); }
    }

    public struct WwiseSeek
    {
        public string Name;
        public GameObject GameObject;
        public float Percent;
        public uint PlayingId;
    }

    public static class WwiseHost
    {
        private static readonly Dictionary<string, float> Durations = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
        private static readonly List<WwiseEvent> Active = new List<WwiseEvent>();
        private static uint _lastId;
        private static bool _hooked;

        public static readonly List<WwiseEvent> Posted = new List<WwiseEvent>();
        public static readonly Dictionary<(GameObject, string), float> Rtpcs = new Dictionary<(GameObject, string), float>();
        public static readonly Dictionary<string, string> States = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public static readonly List<WwiseSeek> Seeks = new List<WwiseSeek>();
        public static readonly List<uint> Stops = new List<uint>();
        public static readonly List<string> Banks = new List<string>();

        static WwiseHost() { Host.ResetHooks += Reset; }

        public static void SetDuration(string eventName, float seconds) { Durations[eventName] = seconds; }


        public static bool IsPlaying(string eventName, GameObject gameObject = null)
        {
            return Active.Any(e => !e.Stopped && Same(e.Name, eventName) && (gameObject == null || e.GameObject == gameObject));
        }

        public static float? Rtpc(string name, GameObject gameObject = null)
        {
            return Rtpcs.TryGetValue(Key(name, gameObject), out var v) ? v : (float?)null;
        }

        internal static (GameObject, string) Key(string name, GameObject gameObject) { return (gameObject, name?.ToLowerInvariant()); }

        internal static uint Post(string name, GameObject gameObject, uint flags, AkCallbackManager.EventCallback callback, object cookie)
        {
            if (string.IsNullOrEmpty(name)) return 0;
            if (!_hooked)
            {
                _hooked = true;
                Host.AfterLateUpdate += Tick;
            }
            // Any non-empty name plays and gets a playing ID, and a name given no duration by
            // SetDuration lasts Host.FrameStep seconds. Real Wwise returns 0
            // (AK_INVALID_PLAYING_ID) for an event that is not in a loaded bank.
            var e = new WwiseEvent
            {
                Name = name, GameObject = gameObject, PlayingId = ++_lastId, Flags = flags, Callback = callback, Cookie = cookie,
                Length = Durations.TryGetValue(name, out var d) ? d : Host.FrameStep
            };
            Posted.Add(e);
            Active.Add(e);
            return e.PlayingId;
        }

        internal static WwiseEvent Find(uint playingId) { return Active.FirstOrDefault(e => e.PlayingId == playingId && !e.Stopped); }

        internal static void Stop(uint playingId)
        {
            Stops.Add(playingId);
            var e = Find(playingId);
            if (e != null) e.Stopped = true;
        }

        internal static bool Seek(string name, GameObject gameObject, float percent, uint playingId)
        {
            Seeks.Add(new WwiseSeek { Name = name, GameObject = gameObject, Percent = percent, PlayingId = playingId });
            var found = false;
            foreach (var e in Active.Where(e => !e.Stopped && Same(e.Name, name) && (playingId != 0 ? e.PlayingId == playingId : e.GameObject == gameObject)))
            {
                e.Position = percent * e.Length;
                found = true;
            }
            return found;
        }

        private static bool Same(string a, string b) { return string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }

        private static void Tick()
        {
            foreach (var e in Active.ToList())
            {
                if (!e.Started)
                {
                    e.Started = true;
                    Call(e, AkCallbackType.AK_Duration, new AkDurationCallbackInfo { playingID = e.PlayingId, fDuration = e.Length * 1000f });
                    if (!e.Stopped) continue;
                }
                else if (!e.Stopped)
                {
                    e.Position += Time.unscaledDeltaTime;
                    if (e.Position < e.Length) continue;
                }
                e.Ended = true;
                Active.Remove(e);
                Call(e, AkCallbackType.AK_EndOfEvent, new AkEventCallbackInfo { playingID = e.PlayingId });
            }
        }

        private static void Call(WwiseEvent e, AkCallbackType type, AkCallbackInfo info)
        {
            if (e.Callback == null || (e.Flags & (uint)type) == 0) return;
            try { e.Callback(e.Cookie, type, info); }
            catch (Exception x) { Debug.LogException(x); }
        }

        private static void Reset()
        {
            Durations.Clear();
            Active.Clear();
            Posted.Clear();
            Rtpcs.Clear();
            States.Clear();
            Seeks.Clear();
            Stops.Clear();
            Banks.Clear();
            _lastId = 0;
            _hooked = false;
        }
    }
}
