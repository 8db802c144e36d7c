/*
 * Builds a VK interrogation room from stub animators, audio durations and prefabs, then drives it
 * with controller clicks and simulated time. Room wires the question and response actors, tool,
 * notepad, blackboard and the scanner from Machine into a VKEngine, which stays inactive until the
 * test turns it on. The tests check that each question gets a matching answer and a tally, and
 * that the last question writes the result to the blackboard and hands back the selection tool.
 * They also check how clicks inside and outside an answer's trigger range score, and how the
 * scanner activates, blurs and shows static.
 */
using System.Linq;
using NodeCanvas.Framework;
using Stubs;
using UnityEngine;
using Xunit;
using static ControllerDriver;
using static TestCharacters;

public class VKTests
{
    /// <summary>
    /// The point handed to Click to ask the next question; after it the current tool is the VKTool.
    /// </summary>
    private static readonly Vector2 Top = new Vector2(0.5f, 0.1f);

    /// <summary>
    /// The interrogation room, inactive: three topics (question qN, answers hN and rN), the examiner
    /// and the subject with CharacterModule's VK modules (each answer a body state whose clip opens
    /// the trigger range 0.5 s in and closes it 2.5 s in), and the engine with its data, topic
    /// manager, machine, notepad, VKTool with its trigger handler, and blackboard.
    /// </summary>
    private static VKEngine Room(VKCharacterType type, int isResponses, int isNotResponses)
    {
        var data = ScriptableObject.CreateInstance<VKData>();
        data.CharacterType = type;
        data.IsResponses = isResponses;
        data.IsNotResponses = isNotResponses;
        var range = new AnimationClip { name = "Range" };
        range.AddEvent(new AnimationEvent { time = 0.5f, functionName = "AE_EnterVKTriggerRange" });
        range.AddEvent(new AnimationEvent { time = 2.5f, functionName = "AE_ExitVKTriggerRange" });
        var body = AnimationHost.Controller("Subject");
        AnimationHost.AddState(body, 0, "Stand_00", loop: true);
        // Answers come in the order h1, r1, h2, r2, h3, r3; each becomes a 3 s body state whose
        // audio line is also 3 s long.
        var answers = Enumerable.Range(1, 3).SelectMany(i => new[] { "h" + i, "r" + i }).ToArray();
        foreach (var answer in answers)
        {
            AnimationHost.AddState(body, 0, answer, 3f, false, range);
            WwiseHost.SetDuration("Play_" + answer, 3f);
        }
        // Each question line lasts 1 s, so a question and its answer take 4 s together.
        data.Topics = Enumerable.Range(1, 3).Select(i =>
        {
            WwiseHost.SetDuration("Play_q" + i, 1f);
            var topic = ScriptableObject.CreateInstance<VKTopicData>();
            topic.QuestionKey = "q" + i;
            topic.HumanResponse = new VKResponse { DialogKey = "h" + i };
            topic.ReplicantResponse = new VKResponse { DialogKey = "r" + i };
            return topic;
        }).ToArray();

        var module = new GameObject("Modules").AddComponent<CharacterModule>().Set("_conversationPrefabVK", Host.Prefab("Conversation",
            p => Prefabs.Child<ConversationTool>("Tool", p.transform).Set("_controllerVisualPrefab", ConversationVisual())));
        var examiner = Character();
        var subject = Character(body);
        // One FBC name per answer: Default_ followed by the answer key.
        subject.GetComponent<CharacterFaceFx>().FBCNames = answers.Select(a => "Default_" + a).ToArray();
        // The subject stands 2 units in front of the examiner, who stays at the origin.
        subject.transform.position = new Vector3(0f, 0f, 2f);
        examiner.gameObject.SetActive(true);
        subject.gameObject.SetActive(true);

        var go = new GameObject("VK");
        // The engine object stays inactive while its fields are set, so its components start only
        // when a test activates it with everything wired.
        go.SetActive(false);
        var engine = go.AddComponent<VKEngine>();
        // The actors these calls set up are then read back from each character's own object.
        module.AddVKQuestionModule(examiner.gameObject, engine);
        module.AddVKResponseModule(subject.gameObject, engine);
        engine.CurrentVKQuestionActor = examiner.GetComponent<VKQuestionActor>();
        engine.CurrentVKResponseActor = subject.GetComponent<VKResponseActor>();
        var tool = Prefabs.Child<VKTool>("VKTool", go.transform).Set("_laserPointerPrefab", Boot.Prefabs.Laser);
        // The trigger handler is taken from the tool's own object and given to both the tool and
        // the engine.
        var handler = tool.GetComponent<VKTriggerHandler>();
        tool.Set("_triggerHandler", handler);
        var notepad = Prefabs.Child<VKNotepad>("Notepad", go.transform).Set("_vkData", data);
        // Each tally and the note is a TextMesh child named after its field, which is how Tally
        // and the note check find them by path.
        foreach (var field in new[] { "_humanTally", "_neutralTally", "_replicantTally", "_note" })
        {
            notepad.Set(field, Prefabs.Child<TextMesh>(field, notepad.transform));
        }
        var blackboard = go.AddComponent<Blackboard>();
        // EndVK starts false and CharacterType starts at -1; the last question overwrites both
        // with the result.
        blackboard.AddVariable("EndVK", false);
        blackboard.AddVariable("CharacterType", -1);
        engine.Set("_topicManager", go.GetComponent<VKTopicManager>()).Set("_machineController", Machine()).Set("_notepad", notepad)
            .Set("_blackboard", blackboard).Set("_vkData", data).Set("_triggerHandler", handler).Set("_vkTool", tool);
        return engine;
    }

    /// <summary>
    /// The scanner: its animator (whose Activated state's clip plays a sound through
    /// VKMachineEventReceiver), the eye's animator and the eye display.
    /// </summary>
    private static VKMachineController Machine()
    {
        // At 0.1 s into the Activated state, the clip calls PlaySound with the machine-on sound
        // for the event receiver to post.
        var clip = new AnimationClip { name = "Activate" };
        clip.AddEvent(new AnimationEvent { time = 0.1f, functionName = "PlaySound", stringParameter = "Play_VK_MachineOn" });
        var controller = AnimationHost.Controller("Machine");
        AnimationHost.AddState(controller, 0, "VK_Machine_Deactivated", loop: true);
        AnimationHost.AddState(controller, 0, "VK_Machine_Activated", 1f, false, clip);
        var go = new GameObject("Machine");
        // Kept inactive while its animator and fields are set, then activated once it is wired.
        go.SetActive(false);
        var animator = go.AddComponent<Animator>();
        animator.runtimeAnimatorController = controller;
        go.AddComponent<VKMachineEventReceiver>();
        var machine = go.AddComponent<VKMachineController>().Set("Machine", animator).Set("Eye", Prefabs.Child<Animator>("Eye", go.transform))
            .Set("EyeDisplay", Prefabs.Child<MeshRenderer>("Display", go.transform))
            .Set("EyeDisplayMaterial", Prefabs.NewMaterial("Eye")).Set("DefaultDisplayMaterial", Prefabs.NewMaterial("Off"));
        go.SetActive(true);
        return machine;
    }

    /// <summary>The notepad's human, inconclusive and replicant tallies.</summary>
    private static string Tally(VKEngine engine) =>
        string.Join(" ", new[] { "_humanTally", "_neutralTally", "_replicantTally" }.Select(n => engine.transform.Find("Notepad/" + n).GetComponent<TextMesh>().text));

    [Fact]
    public void EachNextAsksAQuestionTheSubjectAnswersAndTheLastHandsTheResultToTheBlackboard()
    {
        var app = Boot.ToMainMenu(TestFolder.New());
        // A Human with IsResponses 2 and IsNotResponses 1: across the three questions the test
        // expects two h answers and exactly one r answer.
        var engine = Room(VKCharacterType.Human, 2, 1);
        engine.gameObject.SetActive(true);
        // Three frames let the engine start, make the subject's conversation tool current and
        // write the note with the topic count of 3.
        Host.RunFrames(3);
        var subject = engine.CurrentVKResponseActor;
        Assert.Same(subject.ConversationTool, app.ToolStack.GetCurrentTool());
        Assert.Equal("You only have\n3 questions\nmake them count", engine.transform.Find("Notepad/_note").GetComponent<TextMesh>().text);
        // A blink from the subject is expected to blur the scanner display within two frames.
        subject.CharController.Blink();
        Host.RunFrames(2);
        Assert.True(Object.FindObjectOfType<VKMachineController>().DisplayBlur);

        for (var i = 1; i <= 3; i++)
        {
            // A round takes 4 s (1 s question, 3 s answer), so 4.5 s leaves margin; with no click
            // each answer lands in the inconclusive tally, giving 0 i 0 after round i.
            Click(Top);
            Assert.IsType<VKTool>(app.ToolStack.GetCurrentTool());
            Host.RunSeconds(4.5f);
            Assert.Equal("0 " + i + " 0", Tally(engine));
        }
        // Lines are posted on the speakers' Head bones, so they alternate examiner then subject.
        var lines = WwiseHost.Posted.Where(e => e.GameObject.name == "Head").ToList();
        Assert.Equal(6, lines.Count);
        for (var i = 0; i < 6; i += 2)
        {
            Assert.Same(engine.CurrentVKQuestionActor.CharController.HeadBone.gameObject, lines[i].GameObject);
            Assert.Same(subject.CharController.HeadBone.gameObject, lines[i + 1].GameObject);
            // Each answer follows its own question: Play_q2 gives 2, and Play_h2 or Play_r2 from
            // index 6 also gives 2.
            Assert.Equal(lines[i].Name.Replace("Play_q", ""), lines[i + 1].Name.Substring(6));
        }
        Assert.Equal(3, lines.Select(e => e.Name).Distinct().Count(n => n.StartsWith("Play_q")));
        Assert.Single(lines, e => e.Name.StartsWith("Play_r"));

        var blackboard = engine.GetComponent<Blackboard>();
        // Human is expected to come out as CharacterType 0.
        Assert.Equal(true, blackboard.GetVariable("EndVK").value);
        Assert.Equal(0, blackboard.GetVariable("CharacterType").value);
        Assert.False(engine.enabled);
        Assert.False(subject.InConversation);
        Assert.Same(app.ToolStack.SelectionTool, app.ToolStack.GetCurrentTool());
        // Asking again after the last topic only logs a message about running out of questions.
        engine.NextQuestion();
        Assert.Contains(Host.Log, l => l.Message.Contains("more VK questions"));
        Assert.Empty(Host.Exceptions);
    }

    /// <summary>
    /// Counts the VK tool's pointer enter and exit calls on the object it points at.
    /// </summary>
    private class Watched : MonoBehaviour, IVKToolPointerEnterHandler, IVKToolPointerExitHandler
    {
        public int Enters, Exits;
        public void OnVKToolPointerEnter(DollyPointerEventData eventData) { Enters++; }
        public void OnVKToolPointerExit(DollyPointerEventData eventData) { Exits++; }
    }

    [Fact]
    public void AClickInRangeScoresTheAnswerOnceAndAClickOutOfRangeFailsOrWaitsTheCooldown()
    {
        var app = Boot.ToMainMenu(TestFolder.New());
        // A Replicant with IsResponses 3 and IsNotResponses 0, so every answer is an r line and
        // scored clicks go to the replicant tally.
        var engine = Room(VKCharacterType.Replicant, 3, 0);
        var target = new GameObject("Target") { layer = 10 }.AddComponent<Watched>();
        // The BoxCollider gives the pointer something to hit.
        target.gameObject.AddComponent<BoxCollider>();
        engine.gameObject.SetActive(true);
        Host.RunFrames(3);
        var machine = Object.FindObjectOfType<VKMachineController>().GetComponent<Animator>();

        Click(Top);
        // Detect turns on once the answer's clip reaches 0.5 s and opens the trigger range.
        Assert.True(Host.RunUntil(() => machine.GetBool("Detect")));
        PointAt(target.gameObject);
        Click();
        // The second click in the same range adds nothing, so the replicant tally stays at 1.
        Click();
        Assert.Equal(1, engine.Tally.Replicant);
        Assert.True(machine.GetBool("Left") && machine.GetBool("ReceivedInput"));
        Assert.False(machine.GetBool("Wrong"));
        // Moving the target 5 units up takes it out from under the pointer, giving one exit to
        // match the one enter.
        target.transform.position += Vector3.up * 5f;
        Host.Frame();
        Assert.Equal((1, 1), (target.Enters, target.Exits));
        // Detect clears when the clip reaches 2.5 s and closes the range.
        Assert.True(Host.RunUntil(() => !machine.GetBool("Detect")));
        Host.RunSeconds(1f);
        Assert.Equal("0 0 1", Tally(engine));

        // One attempt per answer: a click before the range fails it at once, a click in range then
        // counts no more.
        Click(Top);
        // Three frames into the answer is before the 0.5 s range opens, so this click fails the
        // answer at once and sets Wrong, Static and DisplayBlur.
        Host.RunFrames(3);
        Click();
        Assert.True(machine.GetBool("Wrong") && machine.GetBool("Static") && machine.GetBool("DisplayBlur"));
        Assert.True(Host.RunUntil(() => machine.GetBool("Detect")));
        // With the one attempt used up, this in-range click does not score and the answer ends in
        // the inconclusive tally.
        Click();
        Host.RunSeconds(3f);
        Assert.Equal("0 1 1", Tally(engine));

        // More attempts: a click out of range starts the cooldown, in which a click in range does
        // not count; one after it does.
        app.Preferences.GetPreference<VKPreferences>().OneAttemptPerResponse = false;
        Click(Top);
        // 1.2 s is 0.2 s into the answer and before the range, so this click misses and starts the
        // cooldown.
        Host.RunSeconds(1.2f);
        Click();
        Assert.True(Host.RunUntil(() => machine.GetBool("Detect")));
        // This click is inside the range but within the cooldown, so the replicant tally stays at
        // 1; the click 0.8 s later raises it to 2.
        Click();
        Assert.Equal(1, engine.Tally.Replicant);
        Host.RunSeconds(0.8f);
        Click();
        Assert.Equal(2, engine.Tally.Replicant);
        Host.RunSeconds(2.5f);
        Assert.Equal("0 1 2", Tally(engine));
        // Over all three answers, exactly one failed-click sound is expected.
        Assert.Single(WwiseHost.Posted, e => e.Name == "Play_VK_FailedClick");
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void TheMachineStartsOnItsStatesBlursOnABlinkAndShowsStaticWhenTheEyeLeavesItsBounds()
    {
        Boot.ToMainMenu(TestFolder.New());
        // Built on its own, without Room, so the test drives the machine's methods directly.
        var machine = Machine();
        var animator = machine.GetComponent<Animator>();
        var subject = Character();
        subject.gameObject.SetActive(true);
        machine.SetCharacter(subject);
        // The eye focus is the subject's left eye with a bound of 0.3; moving the subject 1 unit
        // right later takes the eye outside it, which shows static.
        machine.SetEyeFocusTransform(subject.EyeBones[0].position, 0.3f);

        // Activate only sets the animator's Activate flag; Activated turns true once the animator
        // is in VK_Machine_Activated.
        machine.Activate(true);
        Host.Frame();
        Assert.True(animator.GetBool("Activate"));
        Assert.False(machine.Activated);
        animator.Play("VK_Machine_Activated");
        // 0.2 s passes the clip's 0.1 s event, so the machine-on sound is posted once, on the
        // machine.
        Host.RunSeconds(0.2f);
        Assert.True(machine.Activated);
        Assert.Single(WwiseHost.Posted, e => e.Name == "Play_VK_MachineOn" && e.GameObject == machine.gameObject);
        machine.StartMachine(true);
        animator.Play("VK_Machine_Running");
        Host.Frame();
        Assert.True(machine.Started);
        // Once started, the eye display uses the Eye material instead of the Off one.
        Assert.Equal("Eye", machine.GetComponentInChildren<MeshRenderer>().sharedMaterial.name);
        Host.Frame();
        Assert.True(machine.SubjectEyeVisible);
        Assert.False(animator.GetBool("Static"));

        subject.transform.position += Vector3.right;
        Host.Frame();
        Assert.False(machine.SubjectEyeVisible);
        Assert.True(animator.GetBool("Static"));

        // A blink sets both the display blur and the eye animator's Blink flag; 1.5 s later the
        // blur has cleared.
        subject.Blink();
        Host.RunFrames(3);
        Assert.True(machine.DisplayBlur);
        Assert.True(machine.transform.Find("Eye").GetComponent<Animator>().GetBool("Blink"));
        Host.RunSeconds(1.5f);
        Assert.False(machine.DisplayBlur);
        Assert.Empty(Host.Exceptions);
    }
}
