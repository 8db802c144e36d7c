using System;
using System.Collections.Generic;
using UnityEngine;

namespace Syritro {
	/// <summary>
	/// Tagged logging for the App and its scripts. A line is written when its level is at or above
	/// the set level, or when its tag is enabled; it goes out through Unity's Debug log and to each
	/// registered callback.
	/// </summary>
	public static class Log {
		/// <summary>
		/// Ordered by severity.
		/// </summary>
		public enum Level { Debug, Info, Warn, Error }

		private static readonly HashSet<string> _enabledTags = new HashSet<string>();
		private static Level _level = Level.Debug;
		private static event Action<Level, string, string> _callbacks = delegate {};
		private static bool _writing;

		public static void EnableTags(List<string> tags) {
			_enabledTags.Clear();
			if (tags != null) {
				_enabledTags.UnionWith(tags);
			}
		}

		public static void SetLogLevel(Level level) {
			_level = level;
		}

		public static void RegisterCallback(Action<Level, string, string> callback) {
			_callbacks += callback;
		}

		/// <summary>
		/// Lines that Unity itself logs as errors or exceptions reach the callbacks too.
		/// </summary>
		public static void GrabUnityUncaughtLogsAndExceptions() {
			Application.logMessageReceived += (condition, stackTrace, type) => {
				if (!_writing && (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)) {
					_callbacks(Level.Error, "Unity", condition + "\n" + stackTrace);
				}
			};
		}

		public static void Info(string tag, string format, params object[] args) {
			Write(Level.Info, tag, format, args);
		}

		public static void Warn(string tag, string format, params object[] args) {
			Write(Level.Warn, tag, format, args);
		}

		public static void Error(string tag, string format, params object[] args) {
			Write(Level.Error, tag, format, args);
		}

		public static void Exception(string tag, Exception e) {
			Write(Level.Error, tag, "{0}", new object[] { e });
		}

		/// <summary>
		/// A failed assertion is logged as an error and stops the caller with an exception.
		/// </summary>
		public static void Assert(bool condition, string format, params object[] args) {
			if (!condition) {
				Write(Level.Error, "Assert", format, args);
				throw new InvalidOperationException(args == null || args.Length == 0 ? format : string.Format(format, args));
			}
		}

		public static void AssertNotNull(object obj, string message) {
			var unityObject = obj as UnityEngine.Object;
			Assert(obj != null && (unityObject is null || unityObject != null), message);
		}

		private static void Write(Level level, string tag, string format, object[] args) {
			if (level < _level && !_enabledTags.Contains(tag)) {
				return;
			}
			var message = args == null || args.Length == 0 ? format : string.Format(format, args);
			var line = string.Format("[{0}] {1}", tag, message);
			_writing = true;
			try {
				switch (level) {
					case Level.Error: Debug.LogError(line); break;
					case Level.Warn: Debug.LogWarning(line); break;
					default: Debug.Log(line); break;
				}
			}
			finally {
				_writing = false;
			}
			_callbacks(level, tag, message);
		}
	}
}
