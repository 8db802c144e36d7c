/*
 * Checks the conversation rule engine and its actors end to end. Rules are read from JSON files in
 * the test output's Rules folder. They pick lines by specificity, run commands that write save
 * data and timed variables, and speak through the audio stub. Clicked or stared-at actors take
 * over the controller and offer choices on its buttons. A narrator locks the controller while it
 * speaks, a scene director's state machine and blackboard trade variables with the rules, and
 * rules toggle an actor's prop. Engine and Actor build the shared fixtures inactive and activate
 * them once complete; Lines returns the posted event names in order as the record of what was
 * said.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using NodeCanvas.Framework;
using NodeCanvas.StateMachines;
using NodeCanvas.Tasks.Actions;
using Stubs;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static ControllerDriver;

public class ConversationTests
{
    /// <summary>
    /// Loads each named file from the Rules folder next to the test binaries, in the given order,
    /// before the engine is activated, so its enable-time code sees every rule text.
    /// </summary>
    private static RuleEngine Engine(params string[] ruleFiles)
    {
        var go = new GameObject("RuleEngine");
        go.SetActive(false);
        var engine = go.AddComponent<RuleEngine>();
        engine.RulesText = ruleFiles.Select(f => new TextAsset(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Rules", f + ".json")))).ToArray();
        go.SetActive(true);
        return engine;
    }

    /// <summary>
    /// A character as a scene holds it: a clickable actor that speaks through a ConversationItem,
    /// with its conversation tool and dialog box.
    /// </summary>
    private static ConversationActor Actor(RuleEngine engine, string name = "Bob", bool dialogBox = true)
    {
        // The actor, the topic trigger and the narrator's target all use layer 10, and each has a
        // collider so the pointer can hit it.
        var go = new GameObject(name) { layer = 10 };
        go.SetActive(false);
        go.AddComponent<BoxCollider>();
        var actor = go.AddComponent<ConversationActor>();
        actor.RuleEngine = engine;
        actor._actorName = name;
        actor.ConversationTarget = go.AddComponent<ConversationItem>();
        // The dialog box's text controller and canvas are wired to components on the dialog object
        // itself, so the test can read the shown dialog text from that object's Text.
        var ui = Prefabs.Child<ConversationActorUI>("DialogBox", go.transform);
        ui.GetComponent<ConversationActorUITextController>().Set("_text", ui.gameObject.AddComponent<Text>());
        ui.Set("_dialogCanvas", ui.gameObject.AddComponent<Canvas>()).Set("_textController", ui.GetComponent<ConversationActorUITextController>());
        // With dialogBox false the tool gets no dialog UI; the test expects such an actor to speak
        // and run commands all the same.
        actor.ConversationTool = Prefabs.Child<ConversationTool>("ConversationTool", go.transform)
            .Set("_conversationUi", dialogBox ? ui : null)
            .Set("_controllerVisualPrefab", TestCharacters.ConversationVisual());
        go.SetActive(true);
        return actor;
    }

    private static string[] Lines() => WwiseHost.Posted.Select(e => e.Name).ToArray();

    [Fact]
    public void TheMostSpecificRuleSpeaksItsCommandsRunAndTimedValuesExpire()
    {
        // No app is booted here: a bare engine and actor must still speak the plain reply.
        Host.Reset();
        var alone = Actor(Engine("Lines"));
        Host.RunFrames(2);
        alone.PerformLine("hello");
        Host.RunSeconds(0.5f);
        Assert.Equal(new[] { "Play_hi" }, Lines());
        Assert.Empty(Host.Exceptions);

        var app = Boot.ToMainMenu(TestFolder.New());
        var culture = CultureInfo.CurrentCulture;
        // Rules are loaded under a culture that uses a comma as its decimal separator and restored
        // afterwards; values the rules write, such as 3.5 below, must still come out the same.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        RuleEngine engine;
        ConversationActor actor;
        try
        {
            // The broken file comes first; it logs a JsonReaderException but the "Lines" rules
            // still load after it.
            engine = Engine("Broken", "Lines");
            actor = Actor(engine);
            Host.RunFrames(2);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
        // Play_hi_again lasts 1 s, so commands that run after the line show up only once it has
        // finished.
        WwiseHost.SetDuration("Play_hi_again", 1f);

        // "met" is set to 1 and expires after 4 s. At 0.5 s "before" is already 1 while "after" is
        // still 0, and 1 s later "after" is 3.5.
        engine.SetVar("met", 1, 4f);
        actor.PerformLine("hello");
        Host.RunSeconds(0.5f);
        Assert.Equal(1f, app.SaveData.GetFloat("before"));
        Assert.Equal(0f, app.SaveData.GetFloat("after"));
        Host.RunSeconds(1f);
        Assert.Equal(3.5f, app.SaveData.GetFloat("after"));

        // Timeline from the first hello at 0 s: hello at 1.5 s gives Play_hi_once_more and hello
        // at 3 s gives Play_counted. Hello at 6.5 s, after "met" expired at 4 s, falls back to
        // Play_hi.
        actor.PerformLine("hello");
        Host.RunSeconds(1.5f);
        actor.PerformLine("hello");
        Host.RunSeconds(3.5f);
        actor.PerformLine("hello");
        Host.RunSeconds(1.5f);
        // This rule has no dialog key, so it posts no event and only logs that fact.
        actor.PerformLine("silent");
        Host.RunFrames(2);

        Assert.Equal(new[] { "Play_hi_again", "Play_hi_once_more", "Play_counted", "Play_hi" }, Lines());
        Assert.Contains(Host.Log, l => l.Message.StartsWith("JsonReaderException"));
        Assert.Contains(Host.Log, l => l.Message.Contains("Rule silent has no DialogKey"));

        // The second actor shares the engine, so the engine's state carries over. With "met" set
        // again, its reply is Play_hi_once_more rather than the first reply, and its command still
        // writes 3.5.
        var mute = Actor(engine, "Ann", dialogBox: false);
        engine.SetVar("met", 1, 4f);
        app.SaveData.SetFloat("after", 0);
        mute.PerformLine("hello");
        Host.RunSeconds(0.5f);
        Assert.Equal("Play_hi_once_more", Lines().Last());
        Assert.Equal(3.5f, app.SaveData.GetFloat("after"));
    }

    /// <summary>
    /// Finds the button child by name on the controller visual and reads the label text below it.
    /// </summary>
    private static string Tooltip(GvrControllerVisual visual, string button) =>
        visual.transform.Find(button).GetComponentInChildren<Text>().text;

    [Fact]
    public void AClickedActorOffersChoicesOnTheButtonsAndAnswersTheChosenOne()
    {
        var app = Boot.ToMainMenu(TestFolder.New());
        PlayerPrefs.SetInt("UserSettings_ShowSubtitles", 1);
        var engine = Engine("Talk");
        var recognizer = new GameObject("VoiceRecognizer").AddComponent<ConversationVoiceRecognizer>();
        engine.Set("_voiceRecognizer", recognizer);
        var actor = Actor(engine);
        var dialog = actor.ActorUI.GetComponent<Text>();
        WwiseHost.SetDuration("Play_greet", 1f);
        WwiseHost.SetDuration("Play_glad", 1f);

        // The pointer is aimed at the actor and clicked; within five frames the conversation tool
        // is current and the greeting is shown in the highlight colour.
        PointAt(actor.gameObject);
        Click();
        Host.RunFrames(5);
        Assert.True(actor.InConversation);
        var tool = app.ToolStack.GetCurrentTool();
        Assert.Same(actor.ConversationTool, tool);
        Assert.Equal("<color=#fde45a>#tag_Bob: #greet</color>", dialog.text);
        Host.RunSeconds(1f);
        // Once the 1 s greeting has finished, the choices appear as short labels on the left and
        // right buttons.
        Assert.Equal("#say_yes_short", Tooltip(tool.ControllerInstance, "Left"));
        Assert.Equal("#not_now", Tooltip(tool.ControllerInstance, "Right"));
        Click(Center);
        Host.RunFrames(2);
        Assert.True(tool.ControllerInstance.GetComponent<Animator>().GetBool("isActive"));

        // Touching the left side without clicking shows the full text of that choice in the dialog
        // box.
        GvrHost.IsTouching = true;
        GvrHost.TouchPos = new Vector2(0.1f, 0.5f);
        Host.Frame();
        Assert.Equal("#say_yes", dialog.text);
        // Clicking left says the choice; the reply appears as a subtitle, and once it has played
        // the actor says goodbye and control returns to the selection tool.
        Click(new Vector2(0.1f, 0.5f));
        Host.RunSeconds(0.5f);
        Assert.Equal("#tag_Bob: #glad", app.Player.SubtitleManager.GetComponentInChildren<TMPro.TextMeshPro>().text);
        Host.RunSeconds(1f);
        // Play_nudge falls between the greeting and the chosen answer.
        Assert.Equal(new[] { "Play_greet", "Play_nudge", "Play_say_yes", "Play_glad", "Play_bye" }, Lines());
        Assert.False(actor.InConversation);
        Assert.Same(app.ToolStack.SelectionTool, app.ToolStack.GetCurrentTool());
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void ATopicSetFromTheBlackboardAndStaredAtStartsTheConversationWithItsChoice()
    {
        var app = Boot.ToMainMenu(TestFolder.New());
        var actor = Actor(Engine("Topics"));
        var trigger = new GameObject("Topic") { layer = 10 };
        trigger.AddComponent<BoxCollider>();
        var topic = trigger.AddComponent<ConversationTopicTrigger>().Set("_actor", actor).Set("_startConversation", true);
        var owner = new GameObject("Graph").AddComponent<FSMOwner>();
        owner.gameObject.AddComponent<Blackboard>().AddVariable("concepts", new List<string> { "topic_weather", "topic_case" });
        owner.blackboard.AddVariable("choices", new List<string> { "ask_weather", "ask_case" });
        // questionNum 1 selects the second entry of each blackboard list, so the topic becomes
        // "topic_case" with the choice "ask_case".
        GraphHost.Run(owner, new UpdateTopicTrigger
        {
            topicTrigger = topic, questionNum = 1,
            newConcepts = new BBParameter<List<string>> { name = "concepts" },
            newUserChoiceIDs = new BBParameter<List<string>> { name = "choices" }
        });

        LookAt(trigger);
        // Staring at the trigger starts nothing within 2.5 s; by 3.5 s the conversation has begun
        // with the case topic's line and its choice on the top button.
        Host.RunSeconds(2.5f);
        Assert.False(actor.InConversation);
        Host.RunSeconds(1f);
        Assert.True(actor.InConversation);
        Assert.Equal(new[] { "Play_about_case" }, Lines());
        Assert.Equal("#ask_case_short", Tooltip(app.ToolStack.GetCurrentTool().ControllerInstance, "Top"));
    }

    [Fact]
    public void TheNarratorSpeaksOnEnableWithASubtitleAndLocksTheController()
    {
        var app = Boot.ToMainMenu(TestFolder.New());
        PlayerPrefs.SetInt("UserSettings_ShowSubtitles", 1);
        var engine = Engine("Narrator");
        // Runs the engine's first frame before the narrator exists.
        Host.Frame();
        WwiseHost.SetDuration("Play_intro", 1f);
        var go = new GameObject("Narrator");
        go.SetActive(false);
        var narrator = go.AddComponent<OmnipresentActor>();
        narrator.RuleEngine = engine;
        narrator.ActorName = "Narrator";
        var lockTool = new GameObject("LockedOut").AddComponent<HiddenTool>();
        narrator.Set("_lockedOutDummyTool", lockTool);
        var target = new GameObject("Target") { layer = 10 };
        target.AddComponent<BoxCollider>();
        var clicks = 0;
        target.AddComponent<PointerClickTrigger>().Trigger.AddListener(data => clicks++);
        // The target is put under the pointer before the narrator is enabled, so the click below
        // would hit it if the controller were not locked.
        PointAt(target);
        go.SetActive(true);
        Host.RunFrames(5);

        var subtitle = app.Player.SubtitleManager.GetComponentInChildren<TMPro.TextMeshPro>();
        Assert.Equal("#tag_Narrator: #intro\n", subtitle.text);
        Assert.True(WwiseHost.IsPlaying("Play_intro", Camera.main.gameObject));
        // While narrating, the hidden lock tool is current, so a click does not reach the target.
        Assert.Same(lockTool, app.ToolStack.GetCurrentTool());
        Assert.True(lockTool.enabled);
        Click();
        Assert.Equal(0, clicks);
        // Play_intro lasts 1 s; afterwards the subtitle is hidden, the selection tool is back and
        // clicks reach the target again.
        Host.RunSeconds(1f);
        Assert.False(narrator.Speaking);
        Assert.False(app.Player.SubtitleManager.gameObject.activeSelf);
        Assert.Same(app.ToolStack.SelectionTool, app.ToolStack.GetCurrentTool());
        PointAt(target);
        Click();
        Assert.Equal(1, clicks);
    }

    /// <summary>
    /// A state-machine condition that is true while the named blackboard bool is true.
    /// </summary>
    private class IsSet : ConditionTask
    {
        public BBParameter<bool> Flag;
        protected override bool OnCheck() => Flag.value;
    }

    private static IsSet Flag(string name) => new IsSet { Flag = new BBParameter<bool> { name = name } };

    [Fact]
    public void SceneVariablesGoFromTheDirectorToTheRulesAndBack()
    {
        Boot.ToMainMenu(TestFolder.New());
        var engine = Engine("Scene");
        var actor = Actor(engine);
        var go = new GameObject("Director");
        go.SetActive(false);
        var fsm = ScriptableObject.CreateInstance<FSM>();
        var owner = go.AddComponent<FSMOwner>();
        owner.behaviour = fsm;
        var closed = GraphHost.AddState(fsm, "Closed");
        var open = GraphHost.AddState(fsm, "Open");
        // Closed moves to Open when "door_open" is set, and Open moves to Alarm when "alarm" is
        // set.
        GraphHost.AddTransition(closed, open, Flag("door_open"));
        GraphHost.AddTransition(open, GraphHost.AddState(fsm, "Alarm"), Flag("alarm"));
        var director = go.AddComponent<SceneDirector>().Set("_fsmOwner", owner).Set("_bb", go.AddComponent<Blackboard>());
        director.ruleEngine = engine;
        go.SetActive(true);
        Host.RunFrames(2);

        // SetTrue changes the state machine at once, with no frame in between.
        director.SetTrue("door_open");
        Assert.Equal("Open", fsm.currentState.name);
        // The "door" rule's line sets "alarm", which moves the machine to Alarm and stores 1 as a
        // float on the owner's blackboard.
        actor.PerformLine("door");
        Host.RunFrames(3);
        Assert.Equal("Alarm", fsm.currentState.name);
        Assert.Equal(1f, owner.blackboard.GetVariable("alarm").value);

        director.SetFalse("door_open");
        actor.PerformLine("door");
        Host.RunFrames(3);
        // Only one event is posted: with "door_open" false, the second "door" line says nothing.
        Assert.Equal(new[] { "Play_door_is_open" }, Lines());
    }

    [Fact]
    public void RulesShowAndHideTheActorsPropAndAButtonTintsItsLabel()
    {
        Boot.ToMainMenu(TestFolder.New());
        var actor = Actor(Engine("Props"));
        // Deactivated so the prop controller's fields are set before its enable-time code runs;
        // the prop is then instantiated hidden under the actor.
        actor.gameObject.SetActive(false);
        actor.gameObject.AddComponent<ConversationObjectController>()
            .Set("_prefab", Host.Prefab<ConversationObject>("Photo"))
            .Set("_instantiationTransform", actor.transform);
        actor.gameObject.SetActive(true);
        Host.RunFrames(2);
        var photo = actor.GetComponentInChildren<ConversationObject>(true).gameObject;
        Assert.False(photo.activeSelf);
        // The show and hide commands take effect within the PerformLine call, with no frame in
        // between.
        actor.PerformLine("show");
        Assert.True(photo.activeSelf);
        actor.PerformLine("hide");
        Assert.False(photo.activeSelf);

        var button = new GameObject("Button").AddComponent<ConversationUIButton>();
        button.Button = button.GetComponent<Button>();
        button.Text = button.gameObject.AddComponent<Text>();
        // A disabled button gives its label the button's disabled colour; enabling it again
        // restores the normal colour.
        button.EnableButton(false);
        Assert.False(button.Button.interactable);
        Assert.Equal(button.Button.colors.disabledColor, button.Text.color);
        button.EnableButton(true);
        Assert.Equal(button.Button.colors.normalColor, button.Text.color);
    }
}
