using System.Linq;
using NodeCanvas.BehaviourTrees;
using Stubs;
using Syritro.Playables;
using UnityEngine;
using UnityEngine.Playables;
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
        go.SetActive(false);
        var controller = AnimationHost.Controller("Rachel");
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
        var app = Boot.ToMainMenu(TestFolder.New());
        PlayerPrefs.SetInt("UserSettings_ShowSubtitles", 1);
        var character = Character();
        var speaker = new GameObject("Speaker");
        var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
        var body = timeline.CreateTrack<AnimationTrack>("Body").CreateDefaultClip();
        body.duration = 4;
        body.blendOutDuration = 0.5;
        var face = timeline.CreateTrack<FaceFxTrack>("Face").CreateClip<FaceFxClip>();
        face.start = 1;
        face.duration = 1.5;
        ((FaceFxClip)face.asset).SpeakLine = "line1";
        ((FaceFxClip)face.asset).ActorName = "Rachel";
        var subtitle = timeline.CreateTrack<SubtitleTrack>("Subtitles").CreateClip<SubtitleClip>();
        subtitle.start = 2.5;
        subtitle.duration = 1;
        ((SubtitleClip)subtitle.asset).ActorName = "Rachel";
        ((SubtitleClip)subtitle.asset).Line = "line2";
        var sound = timeline.CreateTrack<WwiseTrack>("Sound").CreateClip<WwiseClip>();
        sound.start = 3;
        sound.duration = 0.5;
        ((WwiseClip)sound.asset).SndEvent = "Play_Thunder";
        var manager = new GameObject("TimeLineManager").AddComponent<TimeLineManager>();
        Host.Frame();

        var controller = manager.ActivateTimeLineAdvanced(timeline, true, character.gameObject, -1, new[]
        {
            new TimeLineController.ExtendedTLBinding { Obj = character.gameObject, postureIndex = -1, destPostureIndex = -1 },
            new TimeLineController.ExtendedTLBinding(),
            new TimeLineController.ExtendedTLBinding { Obj = speaker, postureIndex = -1, destPostureIndex = -1 }
        }, 0.1f, 0.1f);
        var director = controller.GetComponent<PlayableDirector>();
        var animator = character.GetComponent<Animator>();
        var faceFx = character.GetComponent<CharacterFaceFx>();
        var tree = character.GetComponent<BehaviourTreeOwner>();
        var text = app.Player.SubtitleManager.GetComponentInChildren<TMPro.TextMeshPro>(true);

        Host.RunUntil(() => director.time > 0.5);
        Assert.False(tree.enabled);
        Assert.Null(animator.runtimeAnimatorController);
        Assert.False(faceFx.CinematicMode);
        Assert.Equal("", text.text);
        Host.RunUntil(() => director.time > 2);
        Assert.True(faceFx.CinematicMode);
        Assert.InRange(faceFx.open, 0.4f, 0.6f);
        Assert.Equal("#Rachel: #line1\n", text.text);
        Host.RunUntil(() => director.time > 3.2);
        Assert.Equal("#Rachel: #line2\n", text.text);
        Assert.Equal(new[] { "Play_line1", "Play_Thunder" }, WwiseHost.Posted.Select(e => e.Name));
        Assert.Same(speaker, WwiseHost.Posted[1].GameObject);
        Assert.Null(animator.runtimeAnimatorController);
        Host.RunUntil(() => director.time > 3.6);
        Assert.Equal("", text.text);
        Assert.NotNull(animator.runtimeAnimatorController);

        Host.RunUntil(() => controller == null);
        Assert.True(tree.enabled);
        Assert.False(faceFx.CinematicMode);
        Assert.Equal(0f, faceFx.open);
        Assert.Equal(0.5, body.mixOutDuration);
        Assert.Equal(2, WwiseHost.Posted.Count);
        Assert.Empty(Host.Exceptions);
    }
}
