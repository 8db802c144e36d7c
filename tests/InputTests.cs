using System.Collections.Generic;
using System.Linq;
using Stubs;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static ControllerDriver;

public class InputTests
{
    private const int InteractableLayer = 10;

    private class RecordingTool : PlayerTool
    {
        public readonly List<ButtonType> Clicks = new List<ButtonType>();

        protected override void HandleClick(ButtonType button, DollyPointerEventData eventData)
        {
            Clicks.Add(button);
        }
    }

    private static T Target<T>(string name = "Target") where T : Component
    {
        var go = new GameObject(name) { layer = InteractableLayer };
        go.AddComponent<BoxCollider>();
        return go.AddComponent<T>();
    }

    private static RecordingTool SetRecordingTool(DollyApp app)
    {
        var tool = new GameObject("RecordingTool").AddComponent<RecordingTool>();
        tool.SetAsCurrentTool();
        Host.RunUntil(() => tool.LaserPointerInstance != null && DollyGvrPointerInputModule.Pointer == tool.LaserPointerInstance);
        return tool;
    }

    [Fact]
    public void AClickReachesTheTriggerAndTheToolWithItsQuadrant()
    {
        var app = Boot.ToMainMenu(TestFolder.New());
        var tool = SetRecordingTool(app);
        var trigger = Target<PointerClickTrigger>();
        var clicks = 0;
        trigger.Trigger.AddListener(data => clicks++);

        PointAt(trigger.gameObject);
        Assert.Equal(tool.LaserPointerInstance.LaserVisual.HighlightLaserColor, app.Player.GvrController.laserVisual.laserColor);
        Click(new Vector2(0.9f, 0.5f));
        Click(new Vector2(0.5f, 0.1f));

        Assert.Equal(2, clicks);
        Assert.Equal(new[] { PlayerTool.ButtonType.Right, PlayerTool.ButtonType.Top }, tool.Clicks.ToArray());
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void LeavingATargetOrSwitchingRaycastsOffSendsNothingMore()
    {
        var app = Boot.ToMainMenu(TestFolder.New());
        SetRecordingTool(app);
        var exit = Target<PointerExitTrigger>();
        var exits = 0;
        exit.Trigger.AddListener(data => exits++);
        var click = exit.gameObject.AddComponent<PointerClickTrigger>();
        var clicks = 0;
        click.Trigger.AddListener(data => clicks++);

        PointAt(exit.gameObject);
        exit.transform.position += Vector3.up * 10;
        Host.Frame();
        Assert.Equal(1, exits);

        app.InputModule.Impl.RayCastEventsEnabled = false;
        PointAt(exit.gameObject);
        Click();
        Assert.Equal(0, clicks);
        Assert.Equal(1, exits);
    }

    [Fact]
    public void ALongPressFillsTheReticle()
    {
        var app = Boot.ToMainMenu(TestFolder.New());
        SetRecordingTool(app);
        var hover = Prefabs.NewMaterial("Hover");
        hover.mainTexture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
        var reticleUpdater = Target<ReticleUpdater>();
        reticleUpdater.HoverMaterial = hover;
        var reticle = app.Player.GvrController.laserVisual.reticle.GetComponent<Renderer>();

        PointAt(reticleUpdater.gameObject);
        Assert.Same(hover, reticle.sharedMaterial);
        HoldClick(0.5f);
        Assert.InRange(reticle.material.GetFloat("_FillAmount"), 0.4f, 0.6f);
        Release();
        Assert.Equal(0f, reticle.material.GetFloat("_FillAmount"));
    }

    [Fact]
    public void TheAppButtonOpensTheMenuOnALongPressAndClosesItOnAClick()
    {
        var app = Boot.ToMainMenu(TestFolder.New());
        var menu = app.Player.DollyMenu;
        var clicks = 0;
        var appClick = Target<AppButtonClickTrigger>();
        appClick.Trigger.AddListener(data => clicks++);
        PointAt(appClick.gameObject);
        AppClick();
        Assert.Equal(1, clicks);
        Assert.Equal(DollyMenu.MenuState.Closed, menu.CurrentState);

        HoldApp(1.2f);
        Release();
        Assert.Equal(DollyMenu.MenuState.Opening, menu.CurrentState);
        Assert.Equal(1, clicks);
        Host.RunFrames(5);
        Assert.Same(menu.MenuTool, app.ToolStack.GetCurrentTool());

        menu.SendMessage("OnOpenAnimationFinished");
        AppClick();
        Assert.Equal(DollyMenu.MenuState.Closing, menu.CurrentState);
        Assert.Equal(1, clicks);
    }

    [Fact]
    public void ALeftSwipeTurnsThePlayer()
    {
        var app = Boot.ToMainMenu(TestFolder.New());
        var swipes = new List<Vector2>();
        var listener = new GameObject("Swipes").AddComponent<SwipeListener>();
        listener.SwipeLeft.AddListener(() => swipes.Add(Vector2.left));
        Host.Frame();

        Swipe(new Vector2(0.9f, 0.5f), new Vector2(0.1f, 0.5f));
        Host.RunSeconds(0.5f);

        Assert.Equal(new[] { Vector2.left }, swipes);
        Assert.Equal(330f, app.Player.transform.eulerAngles.y, 1);
    }

    [Fact]
    public void GazeHeldOnAnObjectFiresGazingAndStare()
    {
        Boot.ToMainMenu(TestFolder.New());
        var gazing = Target<GazingTrigger>();
        gazing._gazeTime = 0.5f;
        var gazed = new List<float>();
        gazing.Trigger.AddListener(data => gazed.Add(((DollyGazeEventData)data).HoverTime));
        var stare = gazing.gameObject.AddComponent<OnStareTrigger>();
        var stared = 0;
        stare.OnStare.AddListener(() => stared++);

        LookAt(gazing.gameObject);
        Host.RunSeconds(1f);
        Assert.NotEmpty(gazed);
        Assert.True(gazed.First() >= 0.5f);
        Assert.Equal(0, stared);
        Host.RunSeconds(2.5f);
        Assert.Equal(1, stared);
    }

    [Fact]
    public void TheToolStackKeepsOneToolEnabledInOrder()
    {
        var app = Boot.ToMainMenu(TestFolder.New());
        var stack = app.ToolStack;
        var selection = stack.SelectionTool;
        var first = new GameObject("First").AddComponent<RecordingTool>();
        var second = new GameObject("Second").AddComponent<RecordingTool>();

        stack.SetCurrentTool(first);
        stack.SetCurrentTool(second);
        stack.SetCurrentTool(second);
        Host.RunFrames(5);
        Assert.Equal(new PlayerTool[] { second, first, selection }, stack._playerTools.ToArray());
        Assert.True(second.enabled && !first.enabled && !selection.enabled);

        stack.RemoveTool(second);
        Host.RunFrames(5);
        Assert.True(first.enabled && !second.enabled);

        stack.SetCurrentTool(second);
        stack.ClearAndSetToDefaultTool();
        Host.RunFrames(5);
        Assert.Equal(new PlayerTool[] { selection }, stack._playerTools.ToArray());
        Assert.True(selection.enabled && !first.enabled && !second.enabled);
        Assert.Same(selection, app.InputModule.EventExecutor.Tool);
    }

    [Fact]
    public void FadesCallBackAndSubtitlesTimeOut()
    {
        var app = Boot.ToMainMenu(TestFolder.New());
        var calls = new List<string>();
        app.Player.PlayerFader.Fade(() => calls.Add("in"), null, () => calls.Add("out"));
        Host.RunFrames(2);
        Assert.False(app.InputModule.Impl.RayCastEventsEnabled);
        Host.RunSeconds(2f);
        Assert.Equal(new[] { "in", "out" }, calls);
        Assert.True(app.InputModule.Impl.RayCastEventsEnabled);

        var subtitles = app.Player.SubtitleManager;
        var id = subtitles.SetText("Hello", 1f);
        var text = subtitles.GetComponentInChildren<TMPro.TextMeshPro>();
        Assert.Equal("Hello", text.text);
        subtitles.ClearText(id - 1);
        Assert.True(subtitles.gameObject.activeSelf);
        Host.RunSeconds(1.2f);
        Assert.False(subtitles.gameObject.activeSelf);
        Assert.Equal("", text.text);
    }
}
