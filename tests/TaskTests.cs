/*
 * Runs NodeCanvas tasks on a bare FSM owner through the stub graph host. A DollyAppTask reaches a
 * method through a chain of the app's fields, binds its arguments and result to blackboard
 * variables, and waits on a returned coroutine. Other tests cover animator state waits and checks
 * and a save data comparison. Owner supplies the blackboard that bound parameters read and write.
 */
using System.Collections.Generic;
using NodeCanvas.Framework;
using NodeCanvas.Framework.Internal;
using NodeCanvas.StateMachines;
using NodeCanvas.Tasks.Actions;
using NodeCanvas.Tasks.Conditions;
using ParadoxNotion.Serialization;
using Stubs;
using UnityEngine;
using Xunit;

public class TaskTests
{
    /// <summary>
    /// Adds the Blackboard before the FSMOwner on the same object; the tests reach it through
    /// owner.blackboard.
    /// </summary>
    private static FSMOwner Owner()
    {
        var go = new GameObject("Graph");
        go.AddComponent<Blackboard>();
        return go.AddComponent<FSMOwner>();
    }

    /// <summary>
    /// A parameter bound by name to a blackboard variable of type T, rather than one holding a
    /// literal value.
    /// </summary>
    private static BBObjectParameter Bound<T>(string name) { return new BBObjectParameter(typeof(T)) { name = name }; }

    private static DollyAppTask AppTask(string[] field, System.Type type, string method, params BBObjectParameter[] parameters)
    {
        // The method is looked up by its name and the parameters' variable types, so SetFloat
        // resolves to its (string, float) overload; if no overload matches, GetMethod returns
        // null.
        var info = type.GetMethod(method, System.Array.ConvertAll(parameters, p => p.varType));
        // field is the path of member names followed from the app to the call target, for example
        // SaveData, or ToolStack then SelectionTool.
        return new DollyAppTask().Set("field", field).Set("method", new SerializedMethodInfo(info))
            .Set("parameters", new List<BBObjectParameter>(parameters));
    }

    [Fact]
    public void ADollyAppTaskCallsThroughTheAppsFieldsAndWaitsForACoroutine()
    {
        var app = Boot.ToMainMenu(TestFolder.New());
        var owner = Owner();
        owner.blackboard.AddVariable("key", "Score");
        owner.blackboard.AddVariable("value", 3f);

        // key reads Score and value reads 3 from the blackboard, so the call stores 3 under Score.
        var set = AppTask(new[] { "SaveData" }, typeof(SaveData), "SetFloat", Bound<string>("key"), Bound<float>("value"));
        Assert.Equal(TaskStatus.Success, GraphHost.Run(owner, set));
        Assert.Equal(3f, app.SaveData.GetFloat("Score"));

        // returnValue writes GetFloat's result into a result variable on the same blackboard.
        var get = AppTask(new[] { "SaveData" }, typeof(SaveData), "GetFloat", Bound<string>("key")).Set("returnValue", Bound<float>("result"));
        Assert.Equal(TaskStatus.Success, GraphHost.Run(owner, get));
        Assert.Equal(3f, owner.blackboard.GetVariable("result").value);

        // WaitUntilDisabled runs as a coroutine, so the task stays Running while the tool is
        // enabled and succeeds within two frames of it being disabled.
        var wait = AppTask(new[] { "ToolStack", "SelectionTool" }, typeof(PlayerTool), "WaitUntilDisabled");
        Assert.Equal(TaskStatus.Running, GraphHost.Run(owner, wait));
        Host.RunFrames(5);
        Assert.Equal(TaskStatus.Running, GraphHost.Status(wait));
        app.ToolStack.SelectionTool.enabled = false;
        Host.RunFrames(2);
        Assert.Equal(TaskStatus.Success, GraphHost.Status(wait));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void AnimatorStateTasksFollowTheStatePlayed()
    {
        Boot.ToMainMenu(TestFolder.New());
        var owner = Owner();
        var controller = AnimationHost.Controller("Door");
        AnimationHost.AddState(controller, 0, "Idle", 1f, true);
        AnimationHost.AddState(controller, 0, "Open", 0.5f);
        var animator = new GameObject("Door").AddComponent<Animator>();
        animator.runtimeAnimatorController = controller;
        // Finished waits for Open to play to its end; EnterAndExit waits for Open to be entered
        // and then left.
        var finished = new WaitForAnimatorState { StateName = "Open", Finished = true };
        var enterAndExit = new WaitForAnimatorState { StateName = "Open", EnterAndExit = true };
        var open = new CheckAnimatorState { StateName = "Open" };
        var openFinished = new CheckAnimatorState { StateName = "Open", Finished = true };

        GraphHost.Run(owner, finished, animator.gameObject);
        GraphHost.Run(owner, enterAndExit, animator.gameObject);
        Host.RunFrames(3);
        Assert.False(GraphHost.Check(owner, open, animator.gameObject));
        animator.Play("Open");
        Host.RunFrames(3);
        Assert.True(GraphHost.Check(owner, open, animator.gameObject));
        Assert.False(GraphHost.Check(owner, openFinished, animator.gameObject));
        Assert.Equal(TaskStatus.Running, GraphHost.Status(finished));
        // Open lasts 0.5 s, so another 0.5 s of running completes it.
        Host.RunSeconds(0.5f);
        Assert.True(GraphHost.Check(owner, openFinished, animator.gameObject));
        Assert.Equal(TaskStatus.Success, GraphHost.Status(finished));
        Assert.Equal(TaskStatus.Running, GraphHost.Status(enterAndExit));
        // Leaving Open for Idle completes the enter-and-exit wait.
        animator.Play("Idle");
        Host.RunFrames(3);
        Assert.Equal(TaskStatus.Success, GraphHost.Status(enterAndExit));
    }

    [Fact]
    public void SaveDataConditionHoldsOnlyAboveItsValue()
    {
        var app = Boot.ToMainMenu(TestFolder.New());
        var owner = Owner();
        var key = ScriptableObject.CreateInstance<SaveDataKey>().Set("_id", "Clues");
        app.SaveData.SetFloat("Clues", 2f);

        // The condition holds only when the stored value is strictly greater: 2 > 1 holds, while 2
        // > 2 and 2 > 3 do not.
        Assert.True(GraphHost.Check(owner, new SaveDataCondition { SaveDataKey = key, ComparisonValue = 1f }));
        Assert.False(GraphHost.Check(owner, new SaveDataCondition { SaveDataKey = key, ComparisonValue = 2f }));
        Assert.False(GraphHost.Check(owner, new SaveDataCondition { SaveDataKey = key, ComparisonValue = 3f }));
    }
}
