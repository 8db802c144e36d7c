// Stand-in for UnityEngine's immediate-mode GUI: draws nothing; the host loop calls OnGUI once a frame and a button is pressed only when the host says so.
using System.Collections.Generic;
using System.Linq;
using Stubs;
using UnityEngine;

namespace UnityEngine
{
    public class GUIStyle
    {
        public int fontSize { get; set; }
        public float fixedHeight { get; set; }
    }

    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle label { get; set; } = new GUIStyle();
        public GUIStyle button { get; set; } = new GUIStyle();
    }

    public static class GUI
    {
        private static GUISkin _skin;
        public static GUISkin skin { get { return _skin ? _skin : _skin = ScriptableObject.CreateInstance<GUISkin>(); } set { _skin = value; } }

        public static void Label(Rect position, string text) { GuiHost.Drawn.Add(text); }
        public static bool Button(Rect position, string text)
        {
            GuiHost.Drawn.Add(text);
            return GuiHost.Pending.Remove(text);
        }

        internal static void Forget() { _skin = null; }
    }

    public partial class MonoBehaviour
    {
        static MonoBehaviour() { GuiHost.Hook(); }
    }
}

namespace Stubs
{
    /// <summary>The host's side of IMGUI: presses for the next OnGUI pass, and what the last pass drew.</summary>
    public static class GuiHost
    {
        internal static readonly List<string> Pending = new List<string>();
        internal static readonly List<string> Drawn = new List<string>();
        private static bool _hooked;

        /// <summary>The texts of the labels and buttons of the last OnGUI pass, in order.</summary>
        public static IReadOnlyList<string> LastDrawn { get; private set; } = new List<string>();

        /// <summary>The first GUI.Button with this text in the next frame's OnGUI pass returns true, once.</summary>
        public static void Press(string text) { Pending.Add(text); }

        internal static void Hook()
        {
            if (_hooked) return;
            _hooked = true;
            Host.ResetHooks += () =>
            {
                Pending.Clear();
                Drawn.Clear();
                LastDrawn = new List<string>();
                GUI.Forget();
                Host.AfterLateUpdate += Pass;
            };
            Host.AfterLateUpdate += Pass;
        }

        private static void Pass()
        {
            Drawn.Clear();
            foreach (var b in Engine.Live.OfType<MonoBehaviour>().ToList())
                if (!b.Destroyed && b.isActiveAndEnabled && Messages.Find(b.GetType(), "OnGUI", 0) != null) Messages.Call(b, "OnGUI");
            Pending.Clear();
            LastDrawn = Drawn.ToList();
        }
    }
}
