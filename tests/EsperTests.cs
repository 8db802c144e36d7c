/*
 * Exercises the Esper playback tool. A manager swaps a totem for a collection of two timeline
 * builds played back to back. A scrubber first rewinds them from their 5 s end, then plays them
 * forward, pauses or rewinds on touchpad clicks and exits at the end. Listeners on the scrubber's
 * events keep voice, ambience, music and foley events, audio parameters, shader globals and the
 * rewind sound in step. BuildEsper wires the objects as a scene would and returns the three the
 * test drives. ActiveBuild, Posted and the audio stub's seek records show which build is live and
 * which events reached which object, in order.
 */
using System.Collections.Generic;
using System.Linq;
using Stubs;
using Syritro.Playables;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Xunit;
using static ControllerDriver;

public class EsperTests
{
    /// <summary>
    /// Touchpad positions at the left and top edges, passed to Click.
    /// </summary>
    private static readonly Vector2 Left = new Vector2(0.1f, 0.5f), Top = new Vector2(0.5f, 0.1f);

    [Fact]
    public void EsperRewindsOnLoadPlaysScrubsBackAndExitsAtTheEnd()
    {
        var app = Boot.ToMainMenu(TestFolder.New());
        PlayerPrefs.SetInt("UserSettings_ShowSubtitles", 1);
        // Each looping sound lasts 10 s, so none ends on its own during the test.
        WwiseHost.SetDuration("play_voice", 10f);
        WwiseHost.SetDuration("play_ambience", 10f);
        WwiseHost.SetDuration("play_music", 10f);
        WwiseHost.SetDuration("play_foley", 10f);
        var (manager, scrubber, totem) = BuildEsper();
        Host.RunFrames(2);
        totem.SetTotemShowState(true);
        Assert.True(totem.gameObject.activeSelf);

        // Enabling swaps the totem for the container. Playback starts at the end of the 5 s of
        // builds, so the second build is active first while the scrubber rewinds.
        manager.EnableEsper();
        Host.RunUntil(() => scrubber.CurrentEsperContainer != null);
        var container = (EsperBuildCollection)scrubber.CurrentEsperContainer;
        Assert.True(container.gameObject.activeSelf);
        Assert.False(totem.gameObject.activeSelf);
        Host.Frame();
        Assert.Equal("Second", ActiveBuild());
        Host.RunFrames(4);
        // The rewind speed curve is 2 throughout, so rewinding runs at -2 and, a few frames in,
        // the time is just under 5 s.
        Assert.Equal(-2f, scrubber.ScrubSpeed);
        Assert.InRange(scrubber.TimeInTimeline, 4.5f, 4.99f);
        Assert.Equal(new[] { "play_sx_ui_esper_playback", "Play_Rewind" }, Posted());

        // At time 0 the scrubber switches to forward play: the rewind sound stops, the voice
        // starts and saturation is 0 while playing.
        Host.RunUntil(() => scrubber.ScrubSpeed == 1f);
        Assert.Equal(0f, scrubber.TimeInTimeline);
        Assert.Equal(new[] { "play_sx_ui_esper_playback", "Play_Rewind", "play_sx_ui_esper_playback", "Stop_Rewind", "play_voice" }, Posted());
        Assert.Equal(0f, Shader.GetGlobalFloat("Saturation"));

        // Pitching the controller by -90° about x turns its forward axis straight up.
        GvrHost.Orientation = Quaternion.Euler(-90f, 0f, 0f);
        Host.Frame();
        // The first top click pauses, with speed 0 and saturation 0.33; the second resumes play.
        Click(Top);
        Assert.Equal(0f, scrubber.ScrubSpeed);
        Assert.Equal(0.33f, Shader.GetGlobalFloat("Saturation"));
        Click(Top);
        var subtitle = app.Player.SubtitleManager.GetComponentInChildren<TMPro.TextMeshPro>(true);
        Host.RunSeconds(1f);
        // The first build's subtitle runs from 0.5 s to 1.5 s, so it is shown 1 s after resuming.
        Assert.Equal("#Rachel: #esper1\n", subtitle.text);
        Host.RunSeconds(1.5f);
        Assert.Equal(new[] { "Play_Voice", "play_sx_ui_esper_playback", "pause_voice", "play_sx_ui_esper_playback", "resume_voice", "Play_Voice" }, Posted().Skip(5));
        Assert.Equal("Play_Voice", WwiseHost.Seeks.Last().Name);
        Assert.InRange(WwiseHost.Seeks.Last().Percent, 0.005f, 0.02f);
        Assert.Equal(0f, WwiseHost.Rtpc("EsperPitch"));
        // About 2.5 s after resuming, play has passed the first build's 2 s length, so the second
        // build and its 0.5 glow are live.
        Assert.Equal("Second", ActiveBuild());
        Assert.Equal(0.5f, Shader.GetGlobalFloat("EsperGlow"));

        // Four left clicks end at speed -1, and the hand sits at 32.4°, the first of the clamp
        // angles.
        for (var i = 0; i < 4; i++) Click(Left);
        Assert.Equal(-1f, scrubber.ScrubSpeed);
        Assert.Equal(32.4f, scrubber.ControllerInstance.transform.Find("_hand").localEulerAngles.z, 2);
        Assert.Equal(new[] { "pause_voice", "play_sx_ui_esper_playback", "Play_Rewind", "resume_voice", "play_sx_ui_esper_playback" }, Posted().Skip(13));
        Assert.Equal("play_voice", WwiseHost.Seeks.Last(x => x.GameObject.name == "Voice").Name);
        Assert.Equal(-1f, WwiseHost.Rtpc("Esper_Seq_Playback"));
        Assert.Equal(0f, Shader.GetGlobalFloat("Saturation"));

        Host.RunUntil(() => scrubber.ScrubSpeed == 1f);
        // Rewinding back to 0 turns forward play on again. Ambience, music and foley were each
        // posted once and paused and resumed twice, and ambience was seeked four times.
        Assert.Equal(new[] { "play_sx_ui_esper_playback", "Stop_Rewind" }, Posted().Skip(18));
        Assert.Equal(new[] { "play_ambience", "pause_ambience", "resume_ambience", "pause_ambience", "resume_ambience" }, Posted("Ambience").Where(e => e != "play_sx_ui_esper_playback"));
        Assert.Equal(4, WwiseHost.Seeks.Count(x => x.Name == "play_ambience"));
        Assert.Equal(new[] { "play_music", "pause_music", "resume_music", "pause_music", "resume_music" }, Posted("Music"));
        Assert.Equal(new[] { "play_foley", "pause_foley", "resume_foley", "pause_foley", "resume_foley" }, WwiseHost.Posted.Select(e => e.Name).Where(e => e.EndsWith("foley")));
        Host.Frame();
        Assert.Equal("First", ActiveBuild());
        Assert.Equal(1f, Shader.GetGlobalFloat("EsperGlow"));

        // At the end of the builds the tool exits: the container is hidden, the totem returns and
        // saturation goes back to 1.
        Host.RunUntil(() => scrubber.CurrentEsperContainer == null);
        Assert.Same(app.ToolStack.SelectionTool, app.ToolStack.GetCurrentTool());
        Assert.False(container.gameObject.activeSelf);
        Assert.True(totem.gameObject.activeSelf);
        Assert.Equal(1f, Shader.GetGlobalFloat("Saturation"));

        // Enabling again reuses the same container paused, with no rewind; disabling clears it and
        // restores saturation and the selection tool.
        manager.EnableEsper();
        Host.RunFrames(5);
        Assert.Equal(0f, scrubber.ScrubSpeed);
        Assert.Same(container, scrubber.CurrentEsperContainer);
        Assert.Equal(0.33f, Shader.GetGlobalFloat("Saturation"));
        manager.DisableEsper();
        Host.RunFrames(5);
        Assert.Null(scrubber.CurrentEsperContainer);
        Assert.Equal(1f, Shader.GetGlobalFloat("Saturation"));
        Assert.Same(app.ToolStack.SelectionTool, app.ToolStack.GetCurrentTool());
        Assert.Empty(Host.Exceptions);
    }

    /// <summary>
    /// Single throws unless exactly one build exists, so this also checks that builds replace one
    /// another.
    /// </summary>
    private static string ActiveBuild() { return Object.FindObjectsOfType<EsperBuild>().Single().name; }

    private static IEnumerable<string> Posted(string on = null)
    {
        // With a name, keeps events posted on that object. Without one, drops events on the
        // ambience and music objects and any foley event, leaving the voice, rewind and interface
        // events.
        return WwiseHost.Posted.Where(e => on != null ? e.GameObject.name == on : e.GameObject.name != "Ambience" && e.GameObject.name != "Music" && !e.Name.EndsWith("foley")).Select(e => e.Name);
    }

    /// <summary>
    /// An Esper build whose timeline pushes one material value for its whole length and, given a
    /// line, shows it as a subtitle from 0.5 s for 1 s.
    /// </summary>
    private static EsperBuild Build(string name, float length, float glow, string line = null)
    {
        // The one material clip pushes the glow value to the controller bound to its track for the
        // build's whole length.
        return Host.Prefab<EsperBuild>(name, build =>
        {
            var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
            var track = timeline.CreateTrack<EsperMtrlTrack>("Glow");
            var clip = track.CreateClip<EsperMtrlClip>();
            clip.duration = length;
            ((EsperMtrlClip)clip.asset).Parameter = "EsperGlow";
            ((EsperMtrlClip)clip.asset).Value = glow;
            if (line != null)
            {
                var subtitle = timeline.CreateTrack<SubtitleTrack>("Subtitles").CreateClip<SubtitleClip>();
                subtitle.start = 0.5;
                subtitle.duration = 1;
                ((SubtitleClip)subtitle.asset).ActorName = "Rachel";
                ((SubtitleClip)subtitle.asset).Line = line;
            }
            build.Director = build.gameObject.AddComponent<PlayableDirector>();
            build.Director.playableAsset = timeline;
            build.Director.SetGenericBinding(track, build.gameObject.AddComponent<EsperMaterialController>());
        });
    }

    /// <summary>
    /// The scene's Esper objects: the two builds played back to back with their sounds, the Dvr
    /// tool with its audio scrubber, saturation and rewind sound wired as the scene wires them, a
    /// second audio scrubber and a second single-object one that play and pause with the
    /// scrubbing, the manager and a totem.
    /// </summary>
    private static (EsperManager, EsperScrubberDvr, EsperTotem) BuildEsper()
    {
        var collection = Host.Prefab<EsperBuildCollection>("Esper", c =>
        {
            // Build lengths of 2 s and 3 s add up to 5 s, the scrubber's start time, so rewinding
            // on load starts at the end of the second build.
            c.EsperBuilds = new[] { Build("First", 2f, 1f, "esper1"), Build("Second", 3f, 0.5f) };
            var voice = Prefabs.Child<EsperSoundContainer>("Voice", c.transform);
            var source = voice.gameObject.AddComponent<EsperSoundSource>();
            source.SoundEvents = new[] { "Play_Breath", "Play_Voice" };
            source.EndTime = 5f;
            // An animation on its way from the first sound to the second.
            source.CurrentAnim = 0.6f;
            voice.SoundSources = new[] { source };
            var sources = c.gameObject.AddComponent<EsperSoundSources>();
            sources.SoundSources = new[] { voice.transform };
        });
        var controller = Host.Prefab<EsperToolController>("EsperToolController", c =>
        {
            // Each named part becomes an empty child assigned to the field of the same name.
            foreach (var part in new[] { "_meter", "_hand", "_scrubDisk", "_selectDisk" })
            {
                var child = new GameObject(part);
                child.transform.SetParent(c.transform, false);
                c.Set(part, child);
            }
            foreach (var button in new[] { "_appButton", "_topButton", "_bottomButton", "_leftButton", "_rightButton" })
                c.Set(button, Prefabs.Button(button, c.transform));
            // The hand's angle snaps to one of these clamp angles; the first, 32.4°, is what four
            // left clicks produce.
            c.Set("_orientWithController", true).Set("_clampAngles", new List<float> { 32.4f, 15.95f, 0f, -16.3f, -33.25f });
        });

        var go = new GameObject("EsperTool");
        go.SetActive(false);
        // The scrubber rewinds from 5 s on load at the constant speed from its curve.
        var scrubber = go.AddComponent<EsperScrubberDvr>()
            .Set("_controllerPointingUpTrigger", go.GetComponent<ControllerPointingUpTrigger>())
            .Set("_animController", go.AddComponent<PlaybackAnimation>())
            .Set("_esperToolControllerPrefab", controller)
            .Set("_laserPointerPrefab", Boot.Prefabs.Laser)
            .Set("_startAnimationTime", 5f)
            .Set("_rewindToBeginningOnLoad", true)
            .Set("_rewindSpeedCurve", new AnimationCurve(new Keyframe(0f, 2f), new Keyframe(5f, 2f)));
        // The voice scrubber follows speed changes as well as start and stop; it covers 10000 ms.
        var audio = go.AddComponent<EsperAudioScrubber>();
        audio.wwiseEvent = new[] { "voice" };
        audio.maxTimeInMS = 10000;
        go.AddComponent<EsperSaturationSetter>().Set("_esperScrubber", scrubber);
        var rewind = go.AddComponent<EsperRewindSound>().Set("_playRewindSoundEventName", "Play_Rewind").Set("_stopRewindSoundEventName", "Stop_Rewind");
        scrubber.SpeedChanged.AddListener(audio.PlaybackChanged);
        scrubber.SpeedChanged.AddListener(rewind.OnSpeedChanged);
        scrubber.StartScrubbing.AddListener(audio.StartPlayback);
        scrubber.StopScrubbing.AddListener(audio.StopPlayback);
        // The foley scrubber is wired to start and stop only, with no speed listener.
        var foley = go.AddComponent<EsperAudioScrubber>();
        foley.wwiseEvent = new[] { "foley" };
        foley.maxTimeInMS = 10000;
        scrubber.StartScrubbing.AddListener(foley.StartPlayback);
        scrubber.StopScrubbing.AddListener(foley.StopPlayback);
        // The ambience scrubber posts to its own object, so its events can be picked out by that
        // object's name.
        var single = new GameObject("Ambience").AddComponent<EsperAudioScrubberSingleObj>();
        single.wwiseEvent = "ambience";
        single.ObjectToPostTo = single.gameObject;
        single.maxTimeInMS = 10000;
        scrubber.SpeedChanged.AddListener(single.PlaybackChangedSingleObj);
        scrubber.StartScrubbing.AddListener(single.StartPlayback);
        scrubber.StopScrubbing.AddListener(single.StopPlayback);
        // The music scrubber posts to its own object and gets start and stop but no speed
        // listener.
        var music = new GameObject("Music").AddComponent<EsperAudioScrubberSingleObj>();
        music.wwiseEvent = "music";
        music.ObjectToPostTo = music.gameObject;
        music.maxTimeInMS = 10000;
        scrubber.StartScrubbing.AddListener(music.StartPlayback);
        scrubber.StopScrubbing.AddListener(music.StopPlayback);
        go.SetActive(true);

        var totem = new GameObject("Totem").AddComponent<EsperTotem>();
        // These events mark the totem's Esper state as on or off when the manager starts or stops
        // Esper.
        UnityEvent started = new UnityEvent(), stopped = new UnityEvent();
        started.AddListener(() => totem.SetEsperActiveState(true));
        stopped.AddListener(() => totem.SetEsperActiveState(false));
        var manager = new GameObject("EsperManager").AddComponent<EsperManager>()
            .Set("_esperScrubber", scrubber).Set("_esperPrefab", collection).Set("_startEsperEvent", started).Set("_stopEsperEvent", stopped);
        return (manager, scrubber, totem);
    }
}
