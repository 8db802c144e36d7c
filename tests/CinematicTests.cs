/*
 * Drives three cinematic flows through the stubbed engine host and checks what they leave behind.
 * First, a timeline controller takes over a character's animator, behaviour tree and face
 * animation for its tracks and hands them back. Second, a spinner sequence started from a graph
 * task follows its video and moves to the next scene on clicks. Third, a sub-scene loader loads
 * its additive scenes in order. Each fixture is built inactive, filled in, then activated so its
 * enable-time code sees a complete setup. Time only advances through Host calls, and each test
 * ends by asserting that Host.Exceptions is empty.
 */
using System.Linq;
using NodeCanvas.StateMachines;
using NodeCanvas.BehaviourTrees;
using Stubs;
using Syritro.Playables;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.Timeline;
using Xunit;

public class CinematicTests
{
    /// <summary>
    /// A character as the cinematic needs it: animator with its controller, behaviour tree, the
    /// facial clip "Default_line1" on CharacterFaceFx and an empty FaceFx skin.
    /// </summary>
    private static CharController Character()
    {
        var go = new GameObject("Rachel");
        // Kept inactive until every component below is filled in; activation at the end of this
        // method lets their enable-time code run against a finished character.
        go.SetActive(false);
        var controller = AnimationHost.Controller("Rachel");
        // The controller holds a single looping idle state; the test later checks that this
        // controller is removed while the body track plays and restored afterwards.
        AnimationHost.AddState(controller, 0, "Idle", 1f, true);
        go.AddComponent<Animator>().runtimeAnimatorController = controller;
        go.AddComponent<BehaviourTreeOwner>();
        go.AddComponent<CharacterBehaviour>();
        var skin = go.AddComponent<FaceFxSkin>();
        skin.FaceFxSkelData = ScriptableObject.CreateInstance<FaceFxSkeletonData>();
        skin.FaceFxSkelData.BoneRemaps = new[] { 0 };
        skin.FaceFxSkelData.ParentList = new[] { -1 };
        skin.FaceFxSkelData.BindPoses = new[] { Matrix4x4.identity };
        skin.BoneRefValues = new[] { new FaceFxSkin.BoneRefValue() };
        skin.TargetRenderer = go.AddComponent<SkinnedMeshRenderer>();
        skin.HeadBone = go.transform;
        skin.BoneAnims = Enumerable.Range(0, 12).Select(i => new FaceFxSkin.BoneAnim { BoneTransforms = new FaceFxSkin.BoneAnimTransform[0] }).ToArray();
        var clip = new AnimationClip { name = "Default_line1" };
        // The "open" curve rises linearly from 0 at 0 s to 1 at 2 s, so about 1 s into the face
        // clip the character's open value reads about 0.5, which the test checks with a 0.4–0.6
        // range.
        clip.SetCurve("", typeof(CharacterFaceFx), "open", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(2f, 1f)));
        go.AddComponent<CharacterFaceFx>().Conversations = new[] { clip };
        var character = go.AddComponent<CharController>();
        character.LookAtIdle = ScriptableObject.CreateInstance<CharacterLookAtDef>();
        character.LookAtIdle.HeadMovement = character.LookAtIdle.EyeMovement = Prefabs.EaseCurve();
        go.SetActive(true);
        return character;
    }

    [Fact]
    public void ACinematicHandsTheCharacterToItsTracksAndBack()
    {
        // Every test boots to the main menu in a fresh folder so that save data and the player rig
        // start from scratch.
        var app = Boot.ToMainMenu(TestFolder.New());
        // Turns subtitles on so the subtitle and face clips write their text to the
        // SubtitleManager text checked below.
        PlayerPrefs.SetInt("UserSettings_ShowSubtitles", 1);
        var character = Character();
        var speaker = new GameObject("Speaker");
        var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
        // The body clip runs from 0 s to 4 s with a 0.5 s blend-out, so its blend-out starts at
        // 3.5 s; the animator controller is still gone at 3.2 s and back by 3.6 s.
        var body = timeline.CreateTrack<AnimationTrack>("Body").CreateDefaultClip();
        body.duration = 4;
        body.blendOutDuration = 0.5;
        // The face clip runs from 1 s to 2.5 s and speaks "line1"; the test expects it to post
        // Play_line1 and to show that line as a subtitle.
        var face = timeline.CreateTrack<FaceFxTrack>("Face").CreateClip<FaceFxClip>();
        face.start = 1;
        face.duration = 1.5;
        ((FaceFxClip)face.asset).SpeakLine = "line1";
        ((FaceFxClip)face.asset).ActorName = "Rachel";
        // The subtitle clip covers 2.5 s to 3.5 s, so its text is shown at 3.2 s and cleared by
        // 3.6 s.
        var subtitle = timeline.CreateTrack<SubtitleTrack>("Subtitles").CreateClip<SubtitleClip>();
        subtitle.start = 2.5;
        subtitle.duration = 1;
        ((SubtitleClip)subtitle.asset).ActorName = "Rachel";
        ((SubtitleClip)subtitle.asset).Line = "line2";
        // At 3 s this clip posts Play_Thunder, which the test expects on the speaker object from
        // the binding list.
        var sound = timeline.CreateTrack<WwiseTrack>("Sound").CreateClip<WwiseClip>();
        sound.start = 3;
        sound.duration = 0.5;
        ((WwiseClip)sound.asset).SndEvent = "Play_Thunder";
        // A face track with no clips and no binding; the run must still finish without exceptions.
        timeline.CreateTrack<FaceFxTrack>("Absent face");
        var manager = new GameObject("TimeLineManager").AddComponent<TimeLineManager>();
        Host.Frame();

        // Two entries carry objects, with posture indices of -1, and two are left at their
        // defaults. The test expects the character to be taken over and the speaker to receive the
        // sound event.
        var bindings = new[]
        {
            new TimeLineController.ExtendedTLBinding { Obj = character.gameObject, postureIndex = -1, destPostureIndex = -1 },
            new TimeLineController.ExtendedTLBinding(),
            new TimeLineController.ExtendedTLBinding { Obj = speaker, postureIndex = -1, destPostureIndex = -1 },
            new TimeLineController.ExtendedTLBinding()
        };
        // Returns the controller whose PlayableDirector plays the timeline; its time drives every
        // RunUntil below.
        var controller = manager.ActivateTimeLineAdvanced(timeline, true, character.gameObject, -1, bindings, 0.1f, 0.1f);
        var director = controller.GetComponent<PlayableDirector>();
        var animator = character.GetComponent<Animator>();
        var faceFx = character.GetComponent<CharacterFaceFx>();
        var tree = character.GetComponent<BehaviourTreeOwner>();
        var text = app.Player.SubtitleManager.GetComponentInChildren<TMPro.TextMeshPro>(true);

        // At 0.5 s only the body clip has started: the tree is disabled and the animator
        // controller is removed, but face mode is off and no subtitle is shown yet.
        Host.RunUntil(() => director.time > 0.5);
        Assert.False(tree.enabled);
        Assert.Null(animator.runtimeAnimatorController);
        Assert.False(faceFx.CinematicMode);
        Assert.Equal("", text.text);
        Host.RunUntil(() => director.time > 2);
        Assert.True(faceFx.CinematicMode);
        Assert.InRange(faceFx.open, 0.4f, 0.6f);
        // The subtitle text pairs the actor tag with the line key, each prefixed with "#", and
        // ends with a newline.
        Assert.Equal("#Rachel: #line1\n", text.text);
        Host.RunUntil(() => director.time > 3.2);
        Assert.Equal("#Rachel: #line2\n", text.text);
        // Only two events are posted in this run, in clip order: the face line first, then the
        // sound clip.
        Assert.Equal(new[] { "Play_line1", "Play_Thunder" }, WwiseHost.Posted.Select(e => e.Name));
        Assert.Same(speaker, WwiseHost.Posted[1].GameObject);
        Assert.Null(animator.runtimeAnimatorController);
        Host.RunUntil(() => director.time > 3.6);
        Assert.Equal("", text.text);
        Assert.NotNull(animator.runtimeAnimatorController);

        // Unity's overloaded null test turns true once the controller object is destroyed at the
        // end of the timeline.
        Host.RunUntil(() => controller == null);
        Assert.True(tree.enabled);
        Assert.False(faceFx.CinematicMode);
        Assert.Equal(0f, faceFx.open);
        // The body clip's mix-out duration still equals its blend-out after the run, and no
        // further sound events were posted.
        Assert.Equal(0.5, body.mixOutDuration);
        Assert.Equal(2, WwiseHost.Posted.Count);

        // An end clip with no blend-out restores its actor when the held timeline reaches its end.
        body.blendOutDuration = body.easeOutDuration = 0;
        // The same bindings and the changed timeline run a second time; the character must come
        // back even without a blend-out.
        controller = manager.ActivateTimeLineAdvanced(timeline, true, character.gameObject, -1, bindings, 0.1f, 0.1f);
        // RunUntil returns whether the condition was met within the given number of seconds.
        Assert.True(Host.RunUntil(() => controller == null, 10f));
        Assert.NotNull(animator.runtimeAnimatorController);
        Assert.True(tree.enabled);
        Assert.Empty(Host.Exceptions);
    }

    /// <summary>
    /// The spinner scene as its asset holds it: the initializer at the root with its video, bank,
    /// director (its sound track bound to the seat), seat, hidden tool and prompt text.
    /// </summary>
    private static void BuildSpinnerScene(TrackAsset sound)
    {
        var root = new GameObject("Spinner");
        // The root stays inactive until the initializer's fields are set, so the initializer
        // starts with all of its references in place.
        root.SetActive(false);
        // Parents each part under the root without moving it, so the positions set afterwards are
        // world positions.
        GameObject Part(string name)
        {
            var part = new GameObject(name);
            part.transform.SetParent(root.transform, false);
            return part;
        }
        var seat = Part("Seat");
        // The test expects the player to be moved to exactly this position once the scene is
        // initialized.
        seat.transform.position = new Vector3(2f, 1f, 3f);
        var director = Part("Director").AddComponent<PlayableDirector>();
        // Binding the sound track to the seat makes Play_Spinner post on the object named "Seat".
        director.SetGenericBinding(sound, seat);
        root.AddComponent<SpinnerSceneInitializer>()
            .Set("_video", Part("Video").AddComponent<GvrVideoPlayerTexture>())
            .Set("_akBank", Part("Bank").AddComponent<AkBank>())
            .Set("_playableDirector", director)
            .Set("_playerSeatTransform", seat.transform)
            .Set("_spinnerTool", Part("Tool").AddComponent<SpinnerTool>())
            .Set("_text", Part("Text"));
        root.SetActive(true);
    }

    [Fact]
    public void ASpinnerSequencePlaysOnAClickFollowsTheVideoAndSkipsToItsNextScene()
    {
        // The next line starts the sequence's settings: the video file name, the sound bank name,
        // the unskippable duration, the scene to load next and a timeline holding one sound clip
        // at 1 s.
        var app = Boot.ToMainMenu(TestFolder.New());
        var data = ScriptableObject.CreateInstance<SpinnerSequenceData>();
        data.Video = "intro.mp4";
        data.AkBankName = "Spinner";
        data.UnskippableDuration = 1000;
        data.NextScene = "Next";
        data.TimelineAsset = ScriptableObject.CreateInstance<TimelineAsset>();
        var track = data.TimelineAsset.CreateTrack<WwiseTrack>("Sound");
        var sound = track.CreateClip<WwiseClip>();
        sound.start = 1;
        ((WwiseClip)sound.asset).SndEvent = "Play_Spinner";
        // The scene builder only runs when the task loads "SpinnerSequence"; "Next" is registered
        // empty as the target of the skip.
        Host.RegisterScene("SpinnerSequence", () => BuildSpinnerScene(track));
        Host.RegisterScene("Next");
        // The video stub reports a duration of 4000 for this file. Positions are in milliseconds,
        // since the director's time is later compared with CurrentPosition / 1000.
        GvrHost.VideoDurations["intro.mp4"] = 4000;

        var task = new NodeCanvas.Tasks.Actions.LoadSpinnerSequence { _spinnerSequenceData = data };
        // The task reports success at once; the scene itself loads over the following frames.
        Assert.Equal(TaskStatus.Success, GraphHost.Run(new GameObject("Graph").AddComponent<FSMOwner>(), task));
        // The null-conditional and == true keep the wait going while no initializer exists yet.
        Host.RunUntil(() => Object.FindObjectOfType<SpinnerSceneInitializer>()?.SceneInitialized == true);
        var spinner = Object.FindObjectOfType<SpinnerSceneInitializer>();
        var video = spinner.GetComponentInChildren<GvrVideoPlayerTexture>();
        var director = spinner.GetComponentInChildren<PlayableDirector>();
        var text = spinner.transform.Find("Text").gameObject;
        Host.RunFrames(30);
        Assert.Equal(new Vector3(2f, 1f, 3f), app.Player.transform.position);
        Assert.Equal(new[] { "Spinner" }, WwiseHost.Banks);
        Assert.EndsWith("/Video/intro.mp4", video.videoURL);
        Assert.InRange(video.CurrentPosition, 1, 20);
        // Before the first click the video plays, but the director stays paused and the prompt
        // text is still visible.
        Assert.Equal(PlayState.Paused, director.state);
        Assert.False(app.Player.PlayerFader.FadeAnimator.GetBool("Visible"));
        Assert.IsType<SpinnerTool>(app.ToolStack.GetCurrentTool());
        Assert.True(text.activeSelf);

        // The first click hides the prompt and makes the director follow the video; for example, a
        // position of 1500 ms gives a director time of 1.5 s, compared to two decimals.
        ControllerDriver.Click();
        Host.RunFrames(30);
        Assert.False(text.activeSelf);
        Assert.Equal(video.CurrentPosition / 1000.0, director.time, 2);
        // A second click, a second later, leaves the scene unchanged; the sound clip at 1 s has
        // posted once on the seat.
        ControllerDriver.Click();
        Host.RunSeconds(1f);
        Assert.Equal("SpinnerSequence", SceneManager.GetActiveScene().name);
        Assert.Equal(new[] { "Play_Spinner" }, WwiseHost.Posted.Select(e => e.Name));
        Assert.Equal("Seat", WwiseHost.Posted[0].GameObject.name);

        // The third click makes the fader visible within two frames; then "Next" loads, every
        // sound is stopped and the selection tool is back.
        ControllerDriver.Click();
        Host.RunFrames(2);
        Assert.True(app.Player.PlayerFader.FadeAnimator.GetBool("Visible"));
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "Next"));
        Assert.Equal("stop_all_sound", WwiseHost.Posted.Last().Name);
        Assert.IsType<SelectionTool>(app.ToolStack.GetCurrentTool());

        // A video that the player cannot start moves on to the next scene all the same.
        data.Video = "missing.mp4";
        // The same task object runs again with the changed data; "missing.mp4" has no duration in
        // the video stub.
        Assert.Equal(TaskStatus.Success, GraphHost.Run(new GameObject("Graph").AddComponent<FSMOwner>(), task));
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "SpinnerSequence"));
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "Next"));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void ASubSceneLoaderLoadsItsScenesInOrderThenFadesThePlayerIn()
    {
        var app = Boot.ToMainMenu(TestFolder.New());
        // Assigned by the scene builder when "Street" loads, so the wait below can read it.
        SubSceneLoader loader = null;
        Host.RegisterScene("Street", () =>
        {
            var root = new GameObject("SubScenes");
            root.SetActive(false);
            // The empty name between the two real names is skipped: no load is recorded for it.
            loader = root.AddComponent<SubSceneLoader>().Set("_sceneNames", new[] { "StreetLights", "", "StreetPeople" });
            root.SetActive(true);
        });
        Host.RegisterScene("StreetLights");
        Host.RegisterScene("StreetPeople");
        var loads = new System.Collections.Generic.List<string>();
        // Records each load as "name mode" so both the order and the load mode can be compared.
        SceneManager.sceneLoaded += (scene, mode) => loads.Add(scene.name + " " + mode);

        app.StartScene("Street");
        Host.RunUntil(() => loader != null && loader.SceneInitialized);
        // The loading screen and "Street" load singly, then the two sub-scenes load additively in
        // their listed order.
        Assert.Equal(new[] { "LoadScreen Single", "Street Single", "StreetLights Additive", "StreetPeople Additive" }, loads);
        // Additive loads leave "Street" as the active scene.
        Assert.Equal("Street", SceneManager.GetActiveScene().name);
        Host.RunFrames(2);
        Assert.False(app.Player.PlayerFader.FadeAnimator.GetBool("Visible"));
        Assert.Empty(Host.Exceptions);
    }
}
