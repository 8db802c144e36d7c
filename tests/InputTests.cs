/*
 * Drives a booted app through simulated controller input and checks where each kind of input ends
 * up. Pointer clicks, touchpad drags and swipes, gaze, and app-button presses are followed to
 * triggers, tools, the reticle and the menu, along with the tool stack, the fader and subtitles.
 * Every test boots to the main menu with a fresh save folder. Target creates raycastable objects,
 * and SetRecordingTool installs a tool that records which button each click was mapped to. The
 * ControllerDriver helpers (PointAt, Click, Swipe, LookAt and the rest) stand in for the physical
 * controller and camera.
 */
using System.Collections.Generic;
using System.Linq;
using Stubs;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static ControllerDriver;

public class InputTests
{
    /// <summary>
    /// Layer given to every object built by Target; the pointer tests expect objects on this layer
    /// to be hit by PointAt.
    /// </summary>
    private const int InteractableLayer = 10;

    /// <summary>
    /// Tool that keeps, in arrival order, the ButtonType of every click the event system routes to
    /// it, so tests can check both the touchpad quadrant mapping and that this tool is the one
    /// receiving input.
    /// </summary>
    private class RecordingTool : PlayerTool
    {
        public readonly List<ButtonType> Clicks = new List<ButtonType>();

        protected override void HandleClick(ButtonType button, DollyPointerEventData eventData)
        {
            Clicks.Add(button);
        }
    }

    /// <summary>
    /// Adds the BoxCollider before T so the returned component already sits on a collider the
    /// pointer ray can hit; callers reach the object through the component's gameObject.
    /// </summary>
    private static T Target<T>(string name = "Target") where T : Component
    {
        var go = new GameObject(name) { layer = InteractableLayer };
        go.AddComponent<BoxCollider>();
        return go.AddComponent<T>();
    }

    /// <summary>
    /// SetAsCurrentTool alone is not enough: the loop waits until the tool has created its laser
    /// pointer and the input module's static Pointer refers to that same instance, so the PointAt
    /// and Click calls that follow act through this tool.
    /// </summary>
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

        // Hovering an interactable is expected to switch the laser to the current tool's highlight
        // colour.
        PointAt(trigger.gameObject);
        Assert.Equal(tool.LaserPointerInstance.LaserVisual.HighlightLaserColor, app.Player.GvrController.laserVisual.laserColor);
        // Pad coordinates: (0.9, 0.5) is far right at mid-height and maps to Right, while (0.5,
        // 0.1) maps to Top, so small y is the pad's upper edge.
        Click(new Vector2(0.9f, 0.5f));
        Click(new Vector2(0.5f, 0.1f));

        Assert.Equal(2, clicks);
        Assert.Equal(new[] { PlayerTool.ButtonType.Right, PlayerTool.ButtonType.Top }, tool.Clicks.ToArray());
        // Host.Exceptions is expected to stay empty for the whole run, on top of the counted
        // results.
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
        // Moving the target 10 units up takes it off the ray, so the next frame sends exactly one
        // exit.
        exit.transform.position += Vector3.up * 10;
        Host.Frame();
        Assert.Equal(1, exits);

        // With raycast events switched off, pointing at the target again and clicking must deliver
        // neither a click nor another exit.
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
        // The test expects half a second of holding to leave the fill between 0.4 and 0.6, and
        // releasing to reset it to exactly zero.
        HoldClick(0.5f);
        Assert.InRange(reticle.material.GetFloat("_FillAmount"), 0.4f, 0.6f);
        Release();
        Assert.Equal(0f, reticle.material.GetFloat("_FillAmount"));
    }

    [Fact]
    public void TheAppButtonOpensTheMenuOnALongPressAndAClickOnNothingOrTheAppButtonClosesIt()
    {
        var app = Boot.ToMainMenu(TestFolder.New());
        var menu = app.Player.DollyMenu;
        var clicks = 0;
        var target = Target<AppButtonClickTrigger>();
        target.Trigger.AddListener(data => clicks++);
        var pointerClicks = 0;
        target.gameObject.AddComponent<PointerClickTrigger>().Trigger.AddListener(data => pointerClicks++);
        // A short app-button press on a target fires only the AppButtonClickTrigger and leaves the
        // menu closed.
        PointAt(target.gameObject);
        AppClick();
        Assert.Equal(1, clicks);
        Assert.Equal(DollyMenu.MenuState.Closed, menu.CurrentState);

        // Holding the app button for 1.2 s makes the menu tool current; the menu reads Open after
        // another half second.
        HoldApp(1.2f);
        Release();
        Assert.Same(menu.MenuTool, app.ToolStack.GetCurrentTool());
        Host.RunSeconds(0.5f);
        Assert.Equal(DollyMenu.MenuState.Open, menu.CurrentState);
        // A click while the menu is open and nothing is targeted starts closing it, and the
        // pointer click is not counted on the target.
        Click();
        Assert.Equal(DollyMenu.MenuState.Closing, menu.CurrentState);
        Host.RunSeconds(0.5f);
        Assert.Equal(DollyMenu.MenuState.Closed, menu.CurrentState);
        PointAt(target.gameObject);
        Click();
        Assert.Equal(1, pointerClicks);

        HoldApp(1.2f);
        Release();
        Host.RunSeconds(0.5f);
        // Once the menu is open, an app-button press closes it instead of reaching the target,
        // which is why clicks stays at 1.
        AppClick();
        Host.RunSeconds(0.5f);
        Assert.Equal(DollyMenu.MenuState.Closed, menu.CurrentState);
        Assert.Equal(1, clicks);
        PointAt(target.gameObject);
        Click();
        Assert.Equal(2, pointerClicks);
    }

    [Fact]
    public void ATouchMovedAcrossThePadDragsInItsDirectionAndAStillOneDoesNot()
    {
        Boot.ToMainMenu(TestFolder.New());
        var drag = Target<TouchDragTrigger>();
        var moves = new List<Vector2>();
        drag.Trigger.AddListener(data => moves.Add(((DollyPointerEventData)data).DragDirection));
        PointAt(drag.gameObject);

        // A swipe that starts and ends at the centre is a still touch and must produce no drag
        // events.
        Swipe(Center, Center);
        Assert.Empty(moves);
        // From x 0.2 to 0.8 the pad moves 0.6 in total, reported as four drag events of 0.15 each
        // with no vertical part (4 × 0.15 = 0.6).
        Swipe(new Vector2(0.2f, 0.5f), new Vector2(0.8f, 0.5f));
        Assert.Equal(4, moves.Count);
        Assert.All(moves, move => Assert.Equal(0.15f, move.x, 3));
        Assert.All(moves, move => Assert.Equal(0f, move.y));
    }

    [Fact]
    public void ALeftSwipeTurnsThePlayer()
    {
        var app = Boot.ToMainMenu(TestFolder.New());
        var swipes = new List<Vector2>();
        var listener = new GameObject("Swipes").AddComponent<SwipeListener>();
        listener.SwipeLeft.AddListener(() => swipes.Add(Vector2.left));
        // One frame lets the new SwipeListener run before the swipe is sent.
        Host.Frame();

        Swipe(new Vector2(0.9f, 0.5f), new Vector2(0.1f, 0.5f));
        Host.RunSeconds(0.5f);

        Assert.Equal(new[] { Vector2.left }, swipes);
        // One left swipe leaves the player at a yaw of 330°, which is 30° turned left from 0.
        Assert.Equal(330f, app.Player.transform.eulerAngles.y, 1);
    }

    [Fact]
    public void GazeHeldOnAnObjectFiresGazingAndStare()
    {
        Boot.ToMainMenu(TestFolder.New());
        var gazing = Target<GazingTrigger>();
        // The gaze threshold is 0.5 s, so the first reported HoverTime must be at least that.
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
        // Stare has not fired after 1 s of gazing but has fired exactly once by 3.5 s.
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

        // Setting the same tool twice must not duplicate it; the list keeps the current tool
        // first, then older ones, ending at the selection tool.
        stack.SetCurrentTool(first);
        stack.SetCurrentTool(second);
        stack.SetCurrentTool(second);
        Host.RunFrames(5);
        Assert.Equal(new PlayerTool[] { second, first, selection }, stack._playerTools.ToArray());
        // Only the tool at the front of the stack stays enabled.
        Assert.True(second.enabled && !first.enabled && !selection.enabled);

        // Removing the current tool re-enables the one beneath it.
        stack.RemoveTool(second);
        Host.RunFrames(5);
        Assert.True(first.enabled && !second.enabled);

        stack.SetCurrentTool(second);
        // Clearing drops every tool but the default selection tool, which also becomes the tool
        // the event executor dispatches to.
        stack.ClearAndSetToDefaultTool();
        Host.RunFrames(5);
        Assert.Equal(new PlayerTool[] { selection }, stack._playerTools.ToArray());
        Assert.True(selection.enabled && !first.enabled && !second.enabled);
        Assert.Same(selection, app.InputModule.EventExecutor.Tool);
    }

    /// <summary>
    /// Kept from being inlined so its locals go out of scope on return; otherwise a live local
    /// could hold the SetStartMenuTool and the caller's garbage collection check could not pass.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static System.WeakReference VisitTheStartMenu(DollyApp app)
    {
        app.StartScene("StartMenu");
        Assert.True(Host.RunUntil(() => app.ToolStack.GetCurrentTool() is StartMenuTool));
        var setter = new System.WeakReference(Object.FindObjectOfType<SetStartMenuTool>());
        app.StartScene("Precinct");
        // Waits until the Precinct scene is active and the old setter has been destroyed; a
        // destroyed Unity object tests as false, so the negation becomes true.
        Assert.True(Host.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Precinct" && !(setter.Target as SetStartMenuTool)));
        Assert.Same(app.ToolStack.SelectionTool, app.ToolStack.GetCurrentTool());
        return setter;
    }

    [Fact]
    public void TheStartMenuToolIsCurrentOnlyInItsSceneAndGoesWithIt()
    {
        var app = Boot.ToMainMenu(TestFolder.New());
        // The StartMenu scene factory builds one object carrying a StartMenuTool and a
        // SetStartMenuTool pointing at it.
        Host.RegisterScene("StartMenu", () =>
        {
            var menu = new GameObject("StartMenu");
            menu.AddComponent<SetStartMenuTool>().Set("_startMenuTool", menu.AddComponent<StartMenuTool>());
        });
        Host.RegisterScene("Precinct");

        var setter = VisitTheStartMenu(app);
        // Collect, wait for finalizers, then collect again, so that anything freed by a finalizer
        // is reclaimed before IsAlive is checked; a live reference means something still holds the
        // destroyed setter.
        System.GC.Collect();
        System.GC.WaitForPendingFinalizers();
        System.GC.Collect();
        Assert.False(setter.IsAlive);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void AFadeTakesItsLengthInGameTimeAndAFadeOfNoLengthNone()
    {
        var app = Boot.ToMainMenu(TestFolder.New());
        var fader = app.Player.PlayerFader;
        var start = Time.time;
        var black = -1f;
        fader.FadeToVisible(() => black = Time.time - start, 2f);
        Host.RunFrames(2);
        // Two frames into a fade, raycast events are expected to be off.
        Assert.False(app.InputModule.Impl.RayCastEventsEnabled);
        Assert.True(Host.RunUntil(() => black >= 0f));
        // The callback fires once the 2 s fade ends, allowing up to 0.2 s of frame slack.
        Assert.InRange(black, 2f, 2.2f);

        fader.FadeToInvisible();
        Assert.True(Host.RunUntil(() => app.InputModule.Impl.RayCastEventsEnabled));
        start = Time.time;
        black = -1f;
        // With zero length, the callback is expected within 0.1 s rather than after any fade.
        fader.FadeToVisible(() => black = Time.time - start, 0f);
        Assert.True(Host.RunUntil(() => black >= 0f));
        Assert.InRange(black, 0f, 0.1f);
    }

    [Fact]
    public void ASubtitleFollowsTheHeadAndTimesOut()
    {
        var app = Boot.ToMainMenu(TestFolder.New());
        var subtitles = app.Player.SubtitleManager;
        var id = subtitles.SetText("Hello", 1f);
        var text = subtitles.GetComponentInChildren<TMPro.TextMeshPro>();
        Assert.Equal("Hello", text.text);
        Camera.main.transform.localRotation = Quaternion.Euler(0f, 60f, 0f);
        Host.RunSeconds(0.5f);
        // With the camera turned 60° in yaw, half a second later the subtitle's yaw lies between
        // 30° and 60°, and it stays level with zero pitch.
        Assert.InRange(subtitles.transform.eulerAngles.y, 30f, 60f);
        Assert.Equal(0f, subtitles.transform.eulerAngles.x, 3);

        // Clearing with an id other than the one SetText returned must leave the subtitle showing.
        subtitles.ClearText(id - 1);
        Assert.True(subtitles.gameObject.activeSelf);
        // By 1.2 s in total, past the 1 s given to SetText, the subtitle has timed out: it is
        // deactivated and its text emptied.
        Host.RunSeconds(0.7f);
        Assert.False(subtitles.gameObject.activeSelf);
        Assert.Equal("", text.text);
    }
}
