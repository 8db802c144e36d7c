// Stand-in for ParadoxNotion's helpers: the reflection and string extensions the project calls (real reflection), and the MessageRouter component (data only).
using System;
using System.Reflection;
using UnityEngine;

namespace ParadoxNotion
{
    public static class ReflectionTools
    {
        private const BindingFlags Everything = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        public static FieldInfo RTGetField(this Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var field = t.GetField(name, Everything | BindingFlags.DeclaredOnly);
                if (field != null) return field;
            }
            return null;
        }
    }
}

namespace ParadoxNotion.Design
{
    public static class StringUtils
    {
        public static string FormatWith(this string format, params object[] args) { return string.Format(format, args); }
    }
}

namespace ParadoxNotion.Services
{
    public class MessageRouter : MonoBehaviour { }
}
