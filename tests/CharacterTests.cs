/*
 * Exercises characters end to end against the stub hosts. It covers voice lines with their face
 * animation and listener gaze, facial animations set from animator states, look targets, talking
 * state, add-on modules, movers and splines, crowd walkers, props handled by animation events, and
 * the test benches. Each test boots to the main menu in a new folder, builds characters with
 * TestCharacters.Character, and advances simulated time with Host.Frame, RunFrames, RunSeconds or
 * RunUntil. Voice lengths come from WwiseHost.SetDuration, so waits are sized around them. Most
 * tests end by asserting that Host.Exceptions is empty, so an error logged anywhere in the run
 * fails the test.
 */
using System.Collections.Generic;
using System.Linq;
using NodeCanvas.BehaviourTrees;
using NodeCanvas.Framework;
using NodeCanvas.StateMachines;
using Stubs;
using UnityEngine;
using Xunit;
using static TestCharacters;

public class CharacterTests
{
    /// <summary>
    /// Gaze and target angles below are measured from this point.
    /// </summary>
    private static Vector3 Eyes(CharController character)
    {
        return character.GetAvarageEyePosition();
    }

    [Fact]
    public void ALinePlaysWithTheVoiceMovesTheFaceAndTheListenerAndEndsWithTheVoice()
    {
        Boot.ToMainMenu(TestFolder.New());
        var clip = new AnimationClip { name = "Default_hello" };
        // The face curve rises from 0 to 0.75 over 1.5 seconds and the voice lasts 2 seconds. The
        // checks at 1, 1.7 and 2.1 seconds therefore fall mid-line, just before its end and just
        // after it.
        clip.SetCurve("", typeof(CharacterFaceFx), "open", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1.5f, 0.75f)));
        WwiseHost.SetDuration("Play_hello", 2f);
        var body = AnimationHost.Controller("Body");
        AnimationHost.AddState(body, 0, "Stand_00", loop: true);
        AnimationHost.AddState(body, 0, "hello");
        AnimationHost.AddParameter(body, "PostureIndex", AnimatorControllerParameterType.Int);
        var speaker = Character(body, null, clip);
        speaker.GetComponent<CharacterFaceFx>().FBCNames = new[] { "Default_hello" };
        speaker.transform.position = new Vector3(1f, 0f, 2f);
        var listener = Character();
        speaker.AddInteractionCharacter(listener, true);
        speaker.gameObject.SetActive(true);
        listener.gameObject.SetActive(true);
        // The listener is told to look at its speaker before the line starts. After a second its
        // head is expected within 3° of the line from its eyes to the speaker's.
        listener.SetLookDirection(CharController.LookDirection.Speaker);
        Host.Frame();

        bool? aborted = null;
        speaker.PlayConversationLine("hello", a => aborted = a);
        Host.RunSeconds(1f);
        var animator = speaker.GetComponent<Animator>();
        Assert.True(WwiseHost.IsPlaying("Play_hello", speaker.HeadBone.gameObject));
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("hello"));
        // One second into a curve that reaches 0.75 at 1.5 s, open is expected between 0.45 and
        // 0.55, about two thirds of 0.75.
        Assert.InRange(speaker.GetComponent<CharacterFaceFx>().open, 0.45f, 0.55f);
        var material = speaker.Renderers[0].material;
        // Entry 1 of the material's _SkinAnim array moves off identity while the face is animated.
        // It is expected back at identity once the line has ended.
        Assert.NotEqual(Matrix4x4.identity, material.GetMatrixArray("_SkinAnim")[1]);
        Assert.InRange(Vector3.Angle(listener.HeadBone.forward, Eyes(speaker) - Eyes(listener)), 0f, 3f);

        Host.RunSeconds(0.7f);
        // At 1.7 s the 2-second line is still running, so no end callback has come yet. At 2.1 s
        // it reports false, meaning it finished without being cut.
        Assert.Null(aborted);
        Host.RunSeconds(0.4f);
        Assert.Equal(false, aborted);
        Assert.Equal(Matrix4x4.identity, material.GetMatrixArray("_SkinAnim")[1]);
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Stand_00"));

        speaker.PlayConversationLine("hello");
        Host.RunSeconds(1f);
        // A line stopped partway, followed by a blink, must still leave the mouth shut, with open
        // at exactly 0.
        speaker.StopConversationLine();
        Host.RunSeconds(0.2f);
        speaker.Blink(10, 1);
        Host.RunFrames(3);
        Assert.Equal(0f, speaker.GetComponent<CharacterFaceFx>().open);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void ALineCutByALineWithoutAClipAbortsAndTheNewLineIsHeardToItsEnd()
    {
        Boot.ToMainMenu(TestFolder.New());
        // Only the first line has a face clip, and FBCNames is empty. The second line cuts in at
        // 0.5 s, a quarter of the way through the 2-second first line.
        var clip = new AnimationClip { name = "Default_first" };
        clip.SetCurve("", typeof(CharacterFaceFx), "open", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(2f, 1f)));
        WwiseHost.SetDuration("Play_first", 2f);
        WwiseHost.SetDuration("Play_second", 1f);
        var character = Character(null, null, clip);
        character.GetComponent<CharacterFaceFx>().FBCNames = new string[0];
        character.gameObject.SetActive(true);
        Host.Frame();

        bool? first = null, second = null;
        character.PlayConversationLine("first", a => first = a);
        Host.RunSeconds(0.5f);
        character.PlayConversationLine("second", a => second = a);
        Host.RunSeconds(0.5f);
        // The cut first line has reported true by now, while the 1-second second line is still
        // heard. At 1.5 s after it started, it has ended with false and the character no longer
        // talks.
        Assert.Equal(true, first);
        Assert.True(WwiseHost.IsPlaying("Play_second", character.HeadBone.gameObject));
        Host.RunSeconds(1f);
        Assert.Equal(false, second);
        Assert.False(character.IsTalking);
    }

    [Fact]
    public void AStateWithAFacialAnimationByClipOrByNameShowsItOnTheFaceUntilItExits()
    {
        Boot.ToMainMenu(TestFolder.New());
        var squint = new AnimationClip { name = "Squint" };
        // Squint reaches 0.8 within 0.1 s, so half a second into either state it holds at 0.8.
        squint.SetCurve("", typeof(CharacterFaceFx), "Squint", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.1f, 0.8f)));
        var body = AnimationHost.Controller("Body");
        AnimationHost.AddState(body, 0, "Idle", loop: true);
        AnimationHost.AddState(body, 0, "ByClip", loop: true);
        AnimationHost.AddState(body, 0, "ByName", loop: true);
        var character = Character(body);
        var face = character.GetComponent<CharacterFaceFx>();
        // With no generic face animations, the by-name lookup can only match the Squint clip in
        // EventAnimations.
        face.GenericFaceAnimations = new AnimationClip[0];
        face.EventAnimations = new[] { squint };
        var skin = character.GetComponent<FaceFxSkin>();
        // Squint rotates bone 1 and blink rotates bone 2, and ParentList makes bone 2 the parent
        // of bone 1. Half a second after the blink, matrix 1 is expected to equal the squint-only
        // matrix exactly, so the blink leaves nothing behind on its child.
        skin.BoneAnims[(int)FaceFxSkin.BoneAnimType.Squint].BoneTransforms = new[] { new FaceFxSkin.BoneAnimTransform { boneId = 1, maxRot = Quaternion.Euler(0, 0, 20) } };
        skin.FaceFxSkelData.BoneRemaps = new[] { 0, 1, 2 };
        skin.FaceFxSkelData.ParentList = new[] { -1, 2, 0 };
        skin.FaceFxSkelData.BindPoses = new[] { Matrix4x4.identity, Matrix4x4.identity, Matrix4x4.identity };
        skin.BoneRefValues = skin.BoneRefValues.Concat(new[] { new FaceFxSkin.BoneRefValue { Rotation = Quaternion.identity } }).ToArray();
        skin.BoneAnims[(int)FaceFxSkin.BoneAnimType.Blink].BoneTransforms = new[] { new FaceFxSkin.BoneAnimTransform { boneId = 2, maxRot = Quaternion.Euler(30, 0, 0) } };
        var animator = character.GetComponent<Animator>();
        var byClip = ScriptableObject.CreateInstance<SetFacialAnimation>();
        byClip.NameBased = false;
        byClip.FacialAnimationClip = squint;
        // Each SetFacialAnimation sits on its own state: ByClip names the clip directly with
        // NameBased off, and ByName gives only the name Squint.
        AnimationHost.AddBehaviour(animator, byClip, "ByClip");
        var byName = ScriptableObject.CreateInstance<SetFacialAnimation>();
        byName.FacialAnimationName = "Squint";
        AnimationHost.AddBehaviour(animator, byName, "ByName");
        character.gameObject.SetActive(true);
        Host.Frame();
        var material = character.Renderers[0].material;

        foreach (var state in new[] { "ByClip", "ByName" })
        {
            animator.Play(state);
            Host.RunSeconds(0.5f);
            Assert.Equal(0.8f, face.Squint, 3);
            var squinting = material.GetMatrixArray("_SkinAnim")[1];
            Assert.NotEqual(Matrix4x4.identity, squinting);
            character.Blink(10, 1);
            Host.RunSeconds(0.5f);
            Assert.NotEqual(Matrix4x4.identity, material.GetMatrixArray("_SkinAnim")[1]);
            Assert.Equal(squinting, material.GetMatrixArray("_SkinAnim")[1]);
            // Leaving to Idle must clear the squint within one frame, both the Squint value and
            // the skin matrix.
            animator.Play("Idle");
            Host.Frame();
            Assert.Equal(0f, face.Squint);
            Assert.Equal(Matrix4x4.identity, material.GetMatrixArray("_SkinAnim")[1]);
        }
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void ALookTargetTurnsTheHeadTowardItWithinItsClamp()
    {
        Boot.ToMainMenu(TestFolder.New());
        var idle = new AnimationClip { name = "Idle" };
        // CharAnimEvReciever is added so the Idle clip's AE_LookAtDirection event, asking for
        // WorldObject, has a receiver.
        idle.AddEvent(new AnimationEvent { functionName = "AE_LookAtDirection", intParameter = (int)CharController.LookDirection.WorldObject });
        var controller = AnimationHost.Controller("Idle");
        AnimationHost.AddState(controller, 0, "Idle", 1f, true, idle);
        var character = Character(controller);
        character.gameObject.AddComponent<CharAnimEvReciever>();
        character.gameObject.SetActive(true);
        var target = new GameObject("Target").transform;
        var eyes = Eyes(character);
        // The target sits 2 m from the eyes, turned 30° to the side. After a second the head is
        // expected within 2° of it.
        target.position = eyes + Quaternion.Euler(0, 30, 0) * Vector3.forward * 2f;
        var owner = new GameObject("Graph").AddComponent<BehaviourTreeOwner>();
        var lookAt = new NodeCanvas.Tasks.Actions.CharacterLookAt { Target = new BBParameter<Transform>(target) };
        Assert.Equal(TaskStatus.Success, GraphHost.Run(owner, lookAt, character.gameObject));
        Host.RunSeconds(1f);
        Assert.InRange(Vector3.Angle(character.HeadBone.forward, target.position - eyes), 0f, 2f);

        // At 70° the target lies past the clamp, and the head is expected to stop at 50° yaw,
        // compared in whole degrees.
        target.position = eyes + Quaternion.Euler(0, 70, 0) * Vector3.forward * 2f;
        Host.RunSeconds(1.5f);
        Assert.Equal(50f, character.HeadBone.eulerAngles.y, 0);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void TalkingSendsUpdateStateAndLeavingItWaitsItsDelay()
    {
        Boot.ToMainMenu(TestFolder.New());
        WwiseHost.SetDuration("Play_hi", 1f);
        var character = Character();
        var tree = character.gameObject.AddComponent<BehaviourTreeOwner>();
        tree.behaviour = ScriptableObject.CreateInstance<BehaviourTree>();
        var behaviour = character.gameObject.AddComponent<CharacterBehaviour>();
        character.gameObject.SetActive(true);
        // Two frames after enabling, the behaviour has sent one UpdateState to the tree, and
        // starting to talk sends a second event.
        Host.RunFrames(2);
        Assert.Equal(new[] { "UpdateState" }, GraphHost.Events(tree));

        character.PlayConversationLine("hi");
        Host.RunSeconds(0.2f);
        Assert.Equal(CharacterBehaviour.BehaviorState.Talking, behaviour.CurrentState);
        Assert.Equal(2, GraphHost.Events(tree).Count);
        // The 1-second line ends at about 1 s, yet the state is still Talking at 3.7 s and is Idle
        // at 4.7 s. The delay after the voice therefore lies between about 2.7 and 3.7 seconds,
        // and leaving Talking sends the third event.
        Host.RunSeconds(3.5f);
        Assert.Equal(CharacterBehaviour.BehaviorState.Talking, behaviour.CurrentState);
        Host.RunSeconds(1f);
        Assert.Equal(CharacterBehaviour.BehaviorState.Idle, behaviour.CurrentState);
        Assert.Equal(3, GraphHost.Events(tree).Count);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void ModulesAreAddedToACharacterAndRemoved()
    {
        Boot.ToMainMenu(TestFolder.New());
        var character = Character();
        var go = character.gameObject;
        // Layer 10 and the CharacterCollider child are set before activation. The bare character
        // at the end has neither and must still add and remove the gun-play module cleanly.
        go.layer = 10;
        new GameObject("CharacterCollider").transform.SetParent(go.transform, false);
        go.SetActive(true);
        var module = new GameObject("Modules").AddComponent<CharacterModule>()
            .Set("_conversationPrefabVK", Host.Prefab("Conversation", p =>
            {
                Prefabs.Child<ConversationTool>("Tool", p.transform);
                new GameObject("Ui").transform.SetParent(p.transform, false);
            }))
            .Set("_gunPlayBehaviour", ScriptableObject.CreateInstance<BehaviourTree>())
            .Set("_gunPlayBlackboard", Host.Prefab<Blackboard>("GunPlay", b => b.AddVariable("Health", 3)))
            .Set("_gunPrefab", Host.Prefab<EnemyGun>("EnemyGun").gameObject);
        // The VK object is inactive before its components are added, so Unity runs no Awake or
        // OnEnable on VKEngine or RuleEngine while the modules wire them up.
        var engine = new GameObject("VK");
        engine.SetActive(false);
        var vk = engine.AddComponent<VKEngine>();

        module.AddConversationModule(go, engine.AddComponent<RuleEngine>());
        module.AddVKResponseModule(go, vk);
        module.AddVKQuestionModule(go, vk);
        // The prefab's tool and Ui are expected under the character, with the actors pointing at
        // that tool, the character and the VK engine, and exactly one VKAnimEvReceiver added. The
        // true argument finds the tool even if it is inactive.
        var tool = go.GetComponentInChildren<ConversationTool>(true);
        Assert.NotNull(go.transform.Find("Ui"));
        Assert.Same(tool, go.GetComponent<ConversationActor>().ConversationTool);
        Assert.Same(character, go.GetComponent<ConversationActor>().ConversationTarget);
        Assert.Same(tool, go.GetComponent<VKQuestionActor>().ConversationTool);
        Assert.Same(vk, go.GetComponent<VKResponseActor>().VKEngine);
        Assert.Same(vk, go.GetComponents<VKAnimEvReceiver>().Single().Engine);

        var head = Camera.main.transform;
        var fsm = new GameObject("Attack").AddComponent<FSMOwner>();
        module.AddAttackerGazeModule(go, fsm, "Attacker");
        // The character is placed 8 m ahead of the camera and 2 m below it. Within two frames the
        // gaze module sends Attacker once, and removing the module sends nothing more.
        go.transform.position = head.position + head.forward * 8f - Vector3.up * 2f;
        Host.RunFrames(2);
        module.RemoveAttackerGazeModule(go);
        Host.RunFrames(2);
        Assert.Equal(new[] { "Attacker" }, GraphHost.Events(fsm));

        module.AddGunPlayModule(go);
        var tree = go.GetComponent<BehaviourTreeOwner>();
        Assert.True(tree.isRunning);
        // The blackboard on the character carries the prefab's Health of 3.
        Assert.Equal(3, tree.blackboard.GetVariable("Health").value);
        var gun = new GameObject("Gun").AddComponent<GunTool>()
            .Set("_gunToolControllerPrefab", Host.Prefab<GunToolController>("GunVisual", c => c.Set("_muzzleFlash", Prefabs.Child<ParticleSystem>("Flash", c.transform))))
            .Set("_gunLaserPointerPrefab", Boot.Prefabs.Laser);
        gun.SetAsCurrentTool();
        // Switching tools is not immediate, so the test waits until the input module's pointer is
        // the gun's laser and then five more frames.
        Host.RunUntil(() => DollyGvrPointerInputModule.Pointer == gun.LaserPointerInstance);
        Host.RunFrames(5);
        var laser = DollyGvrPointerInputModule.Pointer.transform;
        // Shifts the whole character so that its GP_HeadCollider under Root/Neck lands 3 m
        // straight down the laser. One click then sends ShotHead to the tree.
        go.transform.position += laser.position + laser.forward * 3f - go.transform.Find("Root/Neck/GP_HeadCollider").position;
        Host.Frame();
        ControllerDriver.Click();
        Assert.Equal(new[] { "ShotHead" }, GraphHost.Events(tree));

        module.RemoveGunPlayModule(go);
        // Unity's Destroy takes effect at the end of the frame, so one frame passes before the
        // removal is checked.
        Host.Frame();
        Assert.Null(go.GetComponent<BehaviourTreeOwner>());
        Assert.Null(go.GetComponent<Blackboard>());
        Assert.Null(go.transform.Find("Root/Neck/GP_HeadCollider"));
        Assert.Null(go.transform.Find("Root/GP_BodyCollider"));

        var hand = new GameObject("Hand").transform;
        hand.SetParent(go.transform.Find("Root"), false);
        character.PropBoneRight = hand;
        // With PropBoneRight set, AddGunPlayModule2 puts one object in the hand, and removing the
        // module takes it out again.
        module.AddGunPlayModule2(go, null, true, true);
        Assert.Equal(1, hand.childCount);
        module.RemoveGunPlayModule(go);
        Host.Frame();
        Assert.Equal(0, hand.childCount);

        var bare = Character().gameObject;
        bare.SetActive(true);
        module.AddGunPlayModule(bare);
        module.RemoveGunPlayModule(bare);
        Host.Frame();
        Assert.Null(bare.GetComponent<BehaviourTreeOwner>());
        Assert.Null(bare.GetComponent<Blackboard>());
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void AMoverWalksItsCharacterByItsMovementClipAndStopsAtItsEnd()
    {
        Boot.ToMainMenu(TestFolder.New());
        var move = new AnimationClip { name = "Move" };
        // Tangents of 1 on both keys match the slope from 0 to 2 over 2 s, so the curve is a
        // straight line: z is 1 at 1 s and 2 at 2 s.
        move.SetCurve("", typeof(Transform), "localPosition.z", new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(2f, 2f, 1f, 1f)));
        var controller = AnimationHost.Controller("Mover");
        AnimationHost.AddState(controller, 0, "Move", clip: move);
        var walk = new AnimationClip { name = "Walk" };
        walk.SetCurve("Skel/Leg", typeof(Transform), "localPosition.y", new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f)));
        var stand = new AnimationClip { name = "Stand" };
        stand.SetCurve("Skel/Leg", typeof(Transform), "localPosition.y", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 0f)));
        var walker = new GameObject("Walker");
        var skel = new GameObject("Skel").transform;
        skel.SetParent(walker.transform, false);
        var leg = new GameObject("Leg").transform;
        leg.SetParent(skel, false);
        var go = new GameObject("Mover");
        go.SetActive(false);
        go.AddComponent<Animator>().runtimeAnimatorController = controller;
        var mover = go.AddComponent<CharacterMover>();
        mover.Character = walker;
        mover.CharacterSkel = skel;
        mover.WalkAnim = walk;
        mover.StandAnim = stand;
        go.SetActive(true);

        Host.RunSeconds(1f);
        Assert.Equal(1f, skel.position.z, 1);
        // Leg y is 1 in Walk and 0 in Stand, so 0.5 at one second means the two are mixed half and
        // half at that point.
        Assert.Equal(0.5f, leg.localPosition.y, 2);
        Host.RunSeconds(1.5f);
        // At 2.5 s the 2-second clip is over, the mover is paused and the skeleton has stopped at
        // z = 2.
        Assert.True(mover.Paused);
        Assert.Equal(2f, skel.position.z, 3);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void ASplineKeepsItsLengthAndModesAndCharactersWalkItToTheEnd()
    {
        Boot.ToMainMenu(TestFolder.New());
        var spline = new GameObject("Path").AddComponent<BezierSpline>();
        spline.Reset();
        // A reset spline is expected to be 3 long, and AddCurve(-1) adds 1.5, giving 4.5.
        Assert.Equal(3f, spline.Length, 3);
        spline.AddCurve(-1);
        Assert.Equal(4.5f, spline.Length, 3);
        // With point 3 Mirrored, moving point 2 to (1,0,2) sets point 4 to twice point 3 minus
        // point 2. The expected (-1,0,4) puts point 3 at (0,0,3), and the bent curve becomes
        // longer than 4.5.
        spline.SetControlPointMode(3, BezierControlPointMode.Mirrored);
        spline.SetControlPoint(2, new Vector3(1f, 0f, 2f));
        Assert.Equal(new Vector3(-1f, 0f, 4f), spline.GetControlPoint(4));
        Assert.True(spline.Length > 4.5f);
        // The end-of-walk checks compare the character against GetPoint(1f) after this move.
        spline.transform.position = new Vector3(1f, 0f, 1f);

        var walk = new AnimationClip { name = "Walk" };
        walk.SetCurve("", typeof(Transform), "localPosition.z", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)));
        // The walk loops once a second with a FemaleFootstep event at its middle. Between 4 and 7
        // play_sx_npc_footstep_female posts are expected over the whole walk.
        walk.AddEvent(new AnimationEvent { time = 0.5f, functionName = "FemaleFootstep" });
        var controller = AnimationHost.Controller("Walker");
        AnimationHost.AddState(controller, 0, "Walk", loop: true, clip: walk);
        var character = Character(controller);
        character.gameObject.AddComponent<WwiseAnimEvent>();
        character.gameObject.SetActive(true);
        var owner = new GameObject("Graph").AddComponent<BehaviourTreeOwner>();
        var follow = new NodeCanvas.Tasks.Actions.FollowBezier { spline = new BBParameter<BezierSpline>(spline) };
        int ended = 0;
        character.OnActionEnded += () => ended++;
        GraphHost.Run(owner, follow, character.gameObject);
        Host.RunSeconds(4f);
        // The walk takes more than 4 s and ends within another 3. It fires OnActionEnded once and
        // leaves the character within 1 cm of the spline's end.
        Assert.Equal(TaskStatus.Running, GraphHost.Status(follow));
        Assert.True(Host.RunUntil(() => GraphHost.Status(follow) == TaskStatus.Success, 3f));
        Assert.Equal(1, ended);
        Assert.True(Vector3.Distance(spline.GetPoint(1f), character.transform.position) < 0.01f);
        Assert.InRange(WwiseHost.Posted.Count(e => e.Name == "play_sx_npc_footstep_female"), 4, 7);

        // Removing curve 3 brings the spline back to 4.5 long with point 1 at (0,0,1).
        // CharFollowSpline then walks it, raising the ended count to 2.
        spline.RemoveCurve(3);
        spline.SetControlPointMode(3, BezierControlPointMode.Aligned);
        Assert.Equal(new Vector3(0f, 0f, 1f), spline.GetControlPoint(1));
        Assert.Equal(4.5f, spline.Length, 3);
        var back = new NodeCanvas.Tasks.Actions.CharFollowSpline { spline = new BBParameter<BezierSpline>(spline) };
        GraphHost.Run(owner, back, character.gameObject);
        Assert.True(Host.RunUntil(() => GraphHost.Status(back) == TaskStatus.Success, 5f));
        Assert.True(Vector3.Distance(spline.GetPoint(1f), character.transform.position) < 0.01f);
        Assert.Equal(2, ended);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void CrowdCharactersWalkOnceLoopAndPingPong()
    {
        Boot.ToMainMenu(TestFolder.New());
        var spline = new GameObject("Path").AddComponent<BezierSpline>();
        spline.Reset();
        Vector3[] samples = null, directions = null;
        // The low-resolution sample of the reset spline supplies the end point a single walk is
        // expected to reach.
        Assert.True(spline.GetLoResCurveSample(ref samples, ref directions));
        var prefab = Host.Prefab("Woman", go =>
        {
            go.AddComponent<Animation>().AddClip(new AnimationClip(), "CustomFemale_Walk_Fwd");
            go.AddComponent<CustomCharacter>();
        });
        var crowd = new GameObject("Crowd").AddComponent<CrowdManager>();
        crowd.ActivateCrowd();
        // The one-shot walker is expected at the last sample's z by 3.2 s and then deactivated.
        // The next Spawn hands the same instance back, so the crowd reuses it.
        var once = crowd.Spawn(prefab);
        once.StartWalkTrajectory(spline);
        Host.RunSeconds(3.2f);
        Assert.Equal(samples.Last().z, once.transform.position.z, 3);
        Assert.False(once.gameObject.activeSelf);
        Assert.Same(once, crowd.Spawn(prefab));

        // These walkers are instantiated straight from the prefab and started with SetActivity,
        // without going through the crowd.
        CustomCharacter Walker(CustomCharacter.WrapType wrap)
        {
            var walker = Object.Instantiate(prefab).GetComponent<CustomCharacter>();
            walker.SetActivity(CustomCharacter.Activity.Walking, new List<BezierSpline> { spline }, wrap);
            return walker;
        }
        var loop = Walker(CustomCharacter.WrapType.Loop);
        var pingPong = Walker(CustomCharacter.WrapType.PingPong);
        Host.RunSeconds(4f);
        // After 4 s the looping walker has started over and is early on the path. The ping-pong
        // walker is on its way back, facing -z.
        Assert.InRange(loop.transform.position.z, 0.5f, 1f);
        Assert.InRange(pingPong.transform.position.z, 1.4f, 2f);
        Assert.True(pingPong.transform.forward.z < -0.99f);
        Assert.True(loop.GetComponent<Animation>()["CustomFemale_Walk_Fwd"].enabled);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void ARandomGestureIsPickedOnlyFromTheCharactersCurrentGraph()
    {
        Boot.ToMainMenu(TestFolder.New());
        var gestures = AnimationHost.Controller("Gestures");
        AnimationHost.AddState(gestures, 0, "Stand_00", loop: true);
        AnimationHost.AddState(gestures, 0, "Stand_00_IdleGesture_00");
        var plain = AnimationHost.Controller("Plain");
        AnimationHost.AddState(plain, 0, "Stand_00", loop: true);
        var character = Character(gestures);
        character.gameObject.SetActive(true);
        Host.Frame();

        // After the swap to a controller that has only Stand_00, support is evaluated again, and
        // no Idle gesture should be found.
        character.SetAnimatorController(plain);
        character.EvaluateAnimatorSupport();
        Assert.False(character.SetRandomValidGesture(CharacterBehaviour.BehaviorState.Idle));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void AnObjectLetGoFromTheHandStaysWhenTheHandTakesAnother()
    {
        Boot.ToMainMenu(TestFolder.New());
        var cup = Host.Prefab("Cup");
        var serve = new AnimationClip { name = "Serve" };
        // The serve clip spawns a cup at 0.1 s, lets it go at 0.3 s and spawns another at 0.5 s.
        // The checks at 0.2, 0.4 and 0.6 s fall between those events.
        serve.AddEvent(new AnimationEvent { time = 0.1f, functionName = "AE_SpawnInRightHand", objectReferenceParameter = cup });
        serve.AddEvent(new AnimationEvent { time = 0.3f, functionName = "AE_DetachRightHand" });
        serve.AddEvent(new AnimationEvent { time = 0.5f, functionName = "AE_SpawnInRightHand", objectReferenceParameter = cup });
        var controller = AnimationHost.Controller("Serve");
        AnimationHost.AddState(controller, 0, "Serve", 1f, false, serve);
        var character = Character(controller);
        var hand = new GameObject("RightHand").transform;
        hand.SetParent(character.transform, false);
        character.PropBoneRight = hand;
        character.gameObject.AddComponent<CharAnimEvReciever>();
        character.gameObject.SetActive(true);
        Host.RunSeconds(0.2f);
        var first = hand.GetChild(0).gameObject;
        Host.RunSeconds(0.2f);
        // The released cup sits at the scene root, and Unity's bool test on it shows it was not
        // destroyed when the second cup arrived.
        Assert.Null(first.transform.parent);
        Host.RunSeconds(0.2f);
        Assert.True(first);
        Assert.Equal(1, hand.childCount);
        Assert.NotSame(first, hand.GetChild(0).gameObject);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void TheBenchesSpawnCharactersAndTheirButtonsAndListsReachThem()
    {
        Boot.ToMainMenu(TestFolder.New());
        var body = AnimationHost.Controller("Body");
        AnimationHost.AddState(body, 0, "Stand_00", loop: true);
        AnimationHost.AddState(body, 0, "Stand_01", loop: true);
        AnimationHost.AddParameter(body, "PostureIndex", AnimatorControllerParameterType.Int);
        var prefab = Host.Prefab("Hero", root =>
        {
            Character(body, root, new AnimationClip { name = "Default_hello" });
            root.AddComponent<SayRandomStuff>().enabled = false;
            root.SetActive(true);
        });
        var bench = new GameObject("Bench");
        bench.SetActive(false);
        bench.AddComponent<CustomCharTest>();
        // CharacterTest on the bench spawns the prefab's character, and with it present
        // CustomCharTest is expected to be switched off after a frame.
        bench.AddComponent<CharacterTest>().Characters = new[] { prefab };
        bench.SetActive(true);
        Host.Frame();
        var character = Object.FindObjectOfType<CharController>();
        Assert.False(bench.GetComponent<CustomCharTest>().enabled);

        GuiHost.Press("Blink");
        Host.RunFrames(3);
        var face = character.GetComponent<CharacterFaceFx>();
        Assert.True(face.Blink > 0f);
        // Blink must still work after the character is disabled and enabled again. The blink fades
        // to 0 within half a second without leaving ManualActivation on.
        character.gameObject.SetActive(false);
        character.gameObject.SetActive(true);
        GuiHost.Press("Blink");
        Host.RunFrames(3);
        Assert.True(face.Blink > 0f);
        Host.RunSeconds(0.5f);
        Assert.Equal(0f, face.Blink);
        Assert.False(face.ManualActivation);
        // Pressing Posture:0 and then Posture:1 leaves PostureIndex at 1.
        GuiHost.Press("Posture:0");
        Host.Frame();
        GuiHost.Press("Posture:1");
        Host.Frame();
        Assert.Equal(1, character.GetComponent<Animator>().GetInteger("PostureIndex"));

        bench.SetActive(false);
        // The bench is already off here. Play_hello is set to 5 s so the spawned talker's voice is
        // still playing at 0.5 s, and the mult button is expected to bring the count to five
        // talkers.
        WwiseHost.SetDuration("Play_hello", 5f);
        var profile = new GameObject("Profile").AddComponent<AnimationProfileTest>();
        profile.Prefabs = new[] { prefab };
        Host.RunSeconds(0.5f);
        var talker = Object.FindObjectOfType<SayRandomStuff>();
        Assert.True(WwiseHost.IsPlaying("Play_hello", talker.GetComponent<CharController>().HeadBone.gameObject));
        GuiHost.Press("mult");
        Host.Frame();
        Assert.Equal(5, Object.FindObjectsOfType<SayRandomStuff>().Length);
        Assert.Empty(Host.Exceptions);
    }
}
