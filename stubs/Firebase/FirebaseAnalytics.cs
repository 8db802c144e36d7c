// Stand-in for Firebase Analytics (FirebaseAnalytics, Parameter): sends nothing; each event is recorded in Stubs.AnalyticsHost.
using System;
using System.Collections.Generic;
using System.Linq;
using Stubs;

namespace Firebase.Analytics
{
    public static class FirebaseAnalytics
    {
        public static void LogEvent(string name) { AnalyticsHost.Record(name); }

        /// <summary>
        /// Any event name and any parameter are recorded as given in this stub, while the real
        /// Firebase SDK drops events whose names break its naming rules.
        /// </summary>
        public static void LogEvent(string name, params Parameter[] parameters)
        {
            AnalyticsHost.Record(name, parameters.Select(p => new KeyValuePair<string, string>(p.Name, p.Value)).ToArray());
        }

        public static void SetCurrentScreen(string screenName, string screenClass)
        {
            AnalyticsHost.CurrentScreen = screenName;
            AnalyticsHost.Record("screen_view", new KeyValuePair<string, string>("firebase_screen", screenName), new KeyValuePair<string, string>("firebase_screen_class", screenClass));
        }
    }

    public class Parameter : IDisposable
    {
        internal readonly string Name;
        internal readonly string Value;

        public Parameter(string parameterName, string parameterValue)
        {
            Name = parameterName;
            Value = parameterValue;
        }

        public void Dispose() { }
    }
}

namespace Stubs
{
    public sealed class AnalyticsEvent
    {
        public string Name { get; internal set; }
        public IList<KeyValuePair<string, string>> Parameters { get; internal set; }
        public string this[string parameter] { get { return Parameters.FirstOrDefault(p => p.Key == parameter).Value; } }
    }

    public static class AnalyticsHost
    {
        public static readonly List<AnalyticsEvent> Events = new List<AnalyticsEvent>();
        public static string CurrentScreen { get; internal set; }

        static AnalyticsHost() { Host.ResetHooks += () => { lock (Events) Events.Clear(); CurrentScreen = null; }; }

        internal static void Record(string name, params KeyValuePair<string, string>[] parameters)
        {
            lock (Events) Events.Add(new AnalyticsEvent { Name = name, Parameters = Array.AsReadOnly(parameters) });
        }
    }
}
