/*
 * Sends Error-level and higher Syritro log messages to Firebase Analytics, and reports each
 * active-scene change as the current screen. Awake logs an init event, routes Unity's uncaught
 * logs and exceptions into Syritro.Log, then registers OnLogEvent. OnLogEvent sends the tag plus
 * the message cut into five slices of at most 100 characters each.
 */
using Firebase.Analytics;
using JetBrains.Annotations;
using Syritro;
using System;
using System.Security.Principal;
using UnityEngine;
using UnityEngine.SceneManagement;

public class FirebaseErrorLogger : MonoBehaviour
{
	// Since each FirebaseAnalytics parameter can be at most 100 characters,
	// long messages are split across several parameters.
	private const int MaxParamLength = 100;
	
	private void Awake()
	{
		FirebaseAnalytics.LogEvent("syritro_analytics_init");
		
		Syritro.Log.GrabUnityUncaughtLogsAndExceptions();
		Syritro.Log.RegisterCallback(OnLogEvent);
		
		SceneManager.activeSceneChanged += (oldScene, newScene) =>
		                                   {
			                                   FirebaseAnalytics.SetCurrentScreen(newScene.name, null);
		                                   };
	}

	private void OnLogEvent(Log.Level level, string logTag, string msg)
	{
		// Depends on the ordering of Level values: anything below Error is dropped.
		if (level < Syritro.Log.Level.Error)
			return;
		
		int start0 = 0;
		// For a 250-character message the slices start at 0, 100, 200, 250 and 250, with lengths
		// 100, 100, 50, 0 and 0. Math.Max keeps the empty tail lengths from going negative.
		// Characters beyond 500 are not sent.
		int length0 = Math.Min(msg.Length, MaxParamLength);
		
		int start1 = start0 + length0;
		int length1 = Math.Max(0, Math.Min(msg.Length-start1, MaxParamLength));
		
		int start2 = start1 + length1;
		int length2 = Math.Max(0, Math.Min(msg.Length-start2, MaxParamLength));
		
		int start3 = start2 + length2;
		int length3 = Math.Max(0, Math.Min(msg.Length-start3, MaxParamLength));
		
		int start4 = start3 + length3;
		int length4 = Math.Max(0, Math.Min(msg.Length-start4, MaxParamLength));
		
		using (var p0 = new Parameter("syritro_tag", logTag))
		using (var p1 = new Parameter("syritro_message", msg.Substring(start0, length0)))
		using (var p2 = new Parameter("syritro_message2", msg.Substring(start1, length1)))
		using (var p3 = new Parameter("syritro_message3", msg.Substring(start2, length2)))
		using (var p4 = new Parameter("syritro_message4", msg.Substring(start3, length3)))
		using (var p5 = new Parameter("syritro_message5", msg.Substring(start4, length4)))
			FirebaseAnalytics.LogEvent(BuildEventName(level.ToString()), p0, p1, p2, p3, p4, p5);
	}
	
	/// <summary>
	/// Analytics event names cannot contain spaces. For example, "Error" becomes "syritro_Error".
	/// </summary>
	public static string BuildEventName(string unformattedName)
	{
		// Only spaces are replaced; other characters pass through unchanged.
		unformattedName = unformattedName.Replace(" ", "_");
		return string.Format("syritro_{0}", unformattedName);
	}
}
