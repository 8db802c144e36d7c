/*
 * Unit checks for framework pieces that run without a booted app: intent extras, log filtering,
 * runtime preference copies, expiring chat values, string-to-id mapping, one-or-many JSON arrays,
 * and the coroutine and work queues. The log, coroutine and work-queue checks share the static
 * Host and Log state, so each begins with Host.Reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json;
using Stubs;
using Syritro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class FrameworkTests
{
    [Fact]
    public void IntentExtrasKeepTheirRules()
    {
        // The collection initializer goes through Add, which throws on a key that is already
        // present, while PutExtra overwrites it. GetExtra falls back to its default both for a
        // missing key and for a value of another type ("name" holds a string, so asking for an int
        // gives 7).
        var intent = new Intent("Scene") { { "count", 1 } };
        Assert.Throws<ArgumentException>(() => intent.Add("count", 2));
        intent.PutExtra("count", 3);
        intent.PutExtra("name", "text");
        Assert.Equal(3, intent.GetExtra("count", 0));
        Assert.Equal(7, intent.GetExtra("missing", 7));
        Assert.Equal(7, intent.GetExtra("name", 7));
        Assert.True(intent.TryGetExtra("name", out string name));
        Assert.Equal("text", name);
        // A key that exists with a value of the wrong type still returns true but yields null, so
        // a true result alone does not prove the value is usable.
        Assert.True(intent.TryGetExtra("count", out string mistyped));
        Assert.Null(mistyped);
        Assert.False(intent.TryGetExtra("missing", out string missing));
        Assert.Null(missing);
    }

    [Fact]
    public void LogFiltersByTagAndLevel()
    {
        Host.Reset();
        var seen = new List<string>();
        Log.RegisterCallback((level, tag, message) => seen.Add(level + " " + tag + " " + message));
        // An entry is kept if its tag is enabled or its level reaches the set level. With Warn and
        // only "Shown" enabled, Info "Shown" passes on its tag, Info "Hidden" is dropped, and Warn
        // "Hidden" and Error "Other" pass on level.
        Log.SetLogLevel(Log.Level.Warn);
        Log.EnableTags(new List<string> { "Shown" });
        Log.Info("Shown", "a {0}", 1);
        Log.Info("Hidden", "b");
        Log.Warn("Hidden", "c");
        Log.Error("Other", "d");
        // The defaults are restored before the asserts, so the static settings are back in place
        // even if an assert fails.
        Log.SetLogLevel(Log.Level.Debug);
        Log.EnableTags(null);

        Assert.Equal(new[] { "[Shown] a 1", "[Hidden] c", "[Other] d" }, Host.Log.Select(l => l.Message));
        Assert.Equal(new[] { LogType.Log, LogType.Warning, LogType.Error }, Host.Log.Select(l => l.Type).ToArray());
        Assert.Equal(new[] { "Info Shown a 1", "Warn Hidden c", "Error Other d" }, seen);
    }

    [Fact]
    public void PreferencesHandOutRuntimeCopies()
    {
        var asset = ScriptableObject.CreateInstance<AppPreferences>();
        asset.MainScene = "Menu";
        var preferences = ScriptableObject.CreateInstance<Preferences>();
        // The private list is filled by reflection, because the asset list has no public setter.
        typeof(Preferences).GetField("_preferences", BindingFlags.NonPublic | BindingFlags.Instance)
            .SetValue(preferences, new List<PrefScriptableObject> { asset });

        preferences.InstantiateRuntimePrefs();
        // GetPreference returns the copy made by InstantiateRuntimePrefs, so edits at runtime
        // leave the source asset untouched.
        var runtime = preferences.GetPreference<AppPreferences>();
        runtime.MainScene = "Changed";

        Assert.NotSame(asset, runtime);
        Assert.Equal("Menu", asset.MainScene);
        Assert.Same(runtime, preferences.GetPreference(typeof(AppPreferences)));
        Assert.Null(preferences.GetPreference(typeof(ControllerPreferences)));
    }

    [Fact]
    public void ChatValuesExpireAddUpAndFamiliesClearTheirPreviousKey()
    {
        var store = new Dictionary<ChatVariableId, float>();
        var binder = new BaseDataBinder(store);
        ChatVariableId a = new ChatVariableId(1), b = new ChatVariableId(2), c = new ChatVariableId(3);
        // Pruning at 15 zeroes a, which was set with 10, and keeps b, which was set with 20. After
        // b gets 2 added, its value of 3 survives pruning at 30.
        binder.SetValue(b, 1, 20f);
        binder.SetValue(a, 5, 10f);
        binder.SetValue(c, 1e-46f);

        binder.PruneValues(15f);
        Assert.Equal(0, store[a]);
        Assert.Equal(1, store[b]);
        Assert.Equal(0, store[c]);

        binder.AddValue(b, 2);
        binder.PruneValues(30f);
        Assert.Equal(3, store[b]);

        var family = new DataKeyFamily(binder);
        // Setting c through the family resets the family's previous key a to 0, and Clear zeroes
        // only the key set last.
        family.Set(a, 4);
        family.Set(c, 6);
        Assert.Equal(0, store[a]);
        Assert.Equal(6, store[c]);
        family.Clear();
        Assert.Equal(0, store[c]);
    }

    [Fact]
    public void StringMapperGivesIdsBothWays()
    {
        // Ids are given in first-seen order from 0, and a repeated string gets its existing id
        // back. An unknown id maps to the text "StringNotFound".
        var mapper = new ConversationStringMapper<ChatVariableId>(i => new ChatVariableId(i));
        Assert.Equal(0, mapper["first"].Value);
        Assert.Equal(1, mapper["second"].Value);
        Assert.Equal(0, mapper["first"].Value);
        Assert.Equal("second", mapper.GetString(1));
        Assert.Equal("StringNotFound", mapper.GetString(2));
    }

    private class Keys
    {
        [JsonConverter(typeof(OptionalArrayJsonConverter<string>))]
        public string[] Values = null;
    }

    [Fact]
    public void OptionalArrayReadsOneValueOrAnArray()
    {
        // The converter wraps a lone JSON string into a one-element array and reads a JSON array
        // as it is.
        Assert.Equal(new[] { "a" }, JsonConvert.DeserializeObject<Keys>("{\"Values\":\"a\"}").Values);
        Assert.Equal(new[] { "a", "b" }, JsonConvert.DeserializeObject<Keys>("{\"Values\":[\"a\",\"b\"]}").Values);
    }

    private class Owner : MonoBehaviour { }

    private static IEnumerator Routine(List<string> log, string name, int frames)
    {
        log.Add(name + " start");
        for (int i = 0; i < frames; i++) yield return null;
        log.Add(name + " end");
    }

    [Fact]
    public void CoroutineQueueRunsRoutinesOneAfterAnother()
    {
        Host.Reset();
        var owner = new GameObject("owner").AddComponent<Owner>();
        var log = new List<string>();
        var queue = new CoroutineQueue(owner);
        queue.EnqueueRoutine(Routine(log, "a", 3));
        queue.EnqueueRoutine(Routine(log, "b", 1));
        // The first routine runs to its first yield at once, and b waits in the queue until a
        // finishes.
        Assert.Equal(new[] { "a start" }, log);

        Host.RunFrames(6);
        // Six frames are enough for a (3 frames) and then b (1 frame), so the queue is idle by
        // now. A zero-frame routine added to an idle queue then completes within the
        // EnqueueRoutine call.
        queue.EnqueueRoutine(Routine(log, "c", 0));
        Assert.Equal(new[] { "a start", "a end", "b start", "b end", "c start", "c end" }, log);
    }

    [Fact]
    public void WorkQueueRunsOtherThreadsWorkOnTheMainThread()
    {
        Host.Reset();
        var owner = new GameObject("owner").AddComponent<Owner>();
        var queue = new WorkQueue();
        queue.OnEnable(owner);
        var ranOn = new List<int>();
        var worker = new Thread(() => queue.Enqueue(() => ranOn.Add(Thread.CurrentThread.ManagedThreadId)));
        worker.Start();
        worker.Join();
        // Work queued from another thread does not run on that thread. It waits for the next frame
        // and then runs on the thread calling Host.Frame.
        Assert.Empty(ranOn);

        Host.Frame();
        Assert.Equal(new[] { Thread.CurrentThread.ManagedThreadId }, ranOn);

        // After OnDisable, newly queued work stays unrun through later frames.
        queue.OnDisable(owner);
        queue.Enqueue(() => ranOn.Add(0));
        Host.RunFrames(2);
        Assert.Single(ranOn);
    }
}
