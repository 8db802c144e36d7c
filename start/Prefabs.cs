using System.Collections.Generic;
using Stubs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The prefabs that the App's and the Player's assets hold, built in code with the components the
/// code looks up or binds and the field values it reads.
/// </summary>
public class Prefabs
{
    public readonly DollyGvrLaserPointer Laser;
    public readonly DefaultControllerVisual ControllerVisual;
    public readonly Player Player;
    public readonly InventoryControllerVisual InventoryControllerVisual;

    public Prefabs()
    {
        // Laser and ControllerVisual must be built before Player, because BuildMenu stores both as
        // the menu tool's prefabs.
        Laser = Host.Prefab("Laser", BuildLaser).GetComponent<DollyGvrLaserPointer>();
        ControllerVisual = Host.Prefab("ControllerVisual", BuildControllerVisual).GetComponent<DefaultControllerVisual>();
        // Set takes field names as strings, so they must match the target's fields by hand; the
        // compiler does not check them.
        InventoryControllerVisual = Host.Prefab<InventoryControllerVisual>("InventoryControllerVisual", visual => visual
            .Set("_appButton", Button("AppButton", visual.transform))
            .Set("_topButton", Button("TopButton", visual.transform))
            .Set("_bottomButton", Button("BottomButton", visual.transform))
            .Set("_leftButton", Button("LeftButton", visual.transform))
            .Set("_rightButton", Button("RightButton", visual.transform)));
        Player = Host.Prefab("Player", BuildPlayer).GetComponent<Player>();
    }

    public static T Child<T>(string name, Transform parent) where T : Component
    {
        var go = new GameObject(name);
        // With false, the child keeps default local position, rotation and scale under the parent
        // instead of keeping world values.
        go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    public static AnimationCurve EaseCurve()
    {
        // Keyframe(time, value) has zero tangents, so the curve is flat at both ends: an ease in
        // and out from 0 to 1, not a straight line.
        return new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
    }

    public static Material NewMaterial(string name)
    {
        return new Material(Shader.Find("Unlit/Texture")) { name = name };
    }

    private static void BuildLaser(GameObject root)
    {
        var visual = root.AddComponent<DollyGvrLaserVisual>();
        // The reticle needs its own Renderer, or the laser visual's material and fill calls do
        // nothing.
        visual.reticle = Child<MeshRenderer>("Reticle", root.transform).transform;
        root.AddComponent<DollyGvrLaserPointer>().Set("_laserVisual", visual);
        root.AddComponent<DollyFollowControllerPose>().pose = DollyFollowControllerPose.DollyPose.PointerFromController;
    }

    public static ControllerButton Button(string name, Transform parent)
    {
        var button = Child<ControllerButton>(name, parent);
        var tooltip = Child<DollyGvrTooltip>("Tooltip", button.transform);
        // The tooltip's Text sits on the tooltip's own object.
        tooltip.Set("_text", tooltip.gameObject.AddComponent<Text>());
        return button.Set("_tooltip", tooltip);
    }

    private static void BuildControllerVisual(GameObject root)
    {
        root.AddComponent<DefaultControllerVisual>()
            .Set("_touchpadButton", Button("TouchpadButton", root.transform))
            .Set("_appButton", Button("AppButton", root.transform));
    }

    private void BuildPlayer(GameObject root)
    {
        var player = root.AddComponent<Player>();
        player.Set("_rotater", root.AddComponent<RotatableObject>()
            .Set("_rotationAngle", 30f)
            .Set("_rotateTime", 0.25f)
            .Set("_horizontal", true)
            .Set("_animationCurve", EaseCurve()));
        player.Set("_teleportAudioEventName", "Play_Teleport");

        var head = new GameObject("CameraParent").transform;
        head.SetParent(root.transform, false);
        player.GvrRecenterOnlyController = head.gameObject.AddComponent<GvrRecenterOnlyController>();
        var camera = Child<Camera>("Main Camera", head);
        // The tag makes this Camera.main, which the gaze raycast casts from.
        camera.tag = "MainCamera";
        var raycaster = camera.gameObject.AddComponent<DollyGvrPointerPhysicsRaycaster>();

        // The controller sits under the head, since DollyGvrArmModel gives its pose relative to
        // the head.
        var controller = Child<DollyGvrTrackedController>("Controller", head);
        var pose = controller.gameObject.AddComponent<DollyFollowControllerPose>();
        pose.pose = DollyFollowControllerPose.DollyPose.ControllerFromHead;
        controller.Set("_armModel", controller.gameObject.AddComponent<DollyGvrArmModel>()).Set("_followControllerPose", pose);
        player.GvrController = controller;
        player.GrabbableObjectOffsetTransform = new GameObject("GrabbableObjectOffset").transform;
        // Grabbed objects and the inventory are children of the controller, so they follow its
        // pose.
        player.GrabbableObjectOffsetTransform.SetParent(controller.transform, false);
        player.InventoryTransform = new GameObject("Inventory").transform;
        player.InventoryTransform.SetParent(controller.transform, false);
        player.GrabbableObjectUI = BuildGrabbedObjectUI(controller.transform);

        // Under the camera, so the fade quad moves with the view.
        player.PlayerFader = BuildFader(camera.transform);
        player.SubtitleManager = BuildSubtitles(head, camera.transform);
        player.DollyMenu = BuildMenu(root.transform, raycaster);
        player.GvrFps = BuildFps(head);
    }

    private static PlayerFader BuildFader(Transform camera)
    {
        var fader = Child<PlayerFader>("Fader", camera);
        var animatorController = AnimationHost.Controller("Fader");
        AnimationHost.AddState(animatorController, 0, "Invisible", 0.5f, speedParameter: "FadeToInvisibleSpeed");
        AnimationHost.AddState(animatorController, 0, "Visible", 0.5f, speedParameter: "FadeToVisibleSpeed");
        // The Visible bool drives both ways, as Open does for the menu.
        AnimationHost.AddTransition(animatorController, 0, "Invisible", "Visible", "Visible", true);
        AnimationHost.AddTransition(animatorController, 0, "Visible", "Invisible", "Visible", false);
        fader.FadeAnimator = fader.gameObject.AddComponent<Animator>();
        fader.FadeAnimator.runtimeAnimatorController = animatorController;
        var defaultMaterial = NewMaterial("Fade");
        var quad = fader.gameObject.AddComponent<MeshRenderer>();
        quad.sharedMaterial = defaultMaterial;
        return fader
            .Set("_text", Child<TextMeshPro>("Text", fader.transform))
            .Set("_fadeRenderer", quad)
            .Set("_defaultMaterial", defaultMaterial)
            .Set("_damageMaterial", NewMaterial("Damage"));
    }

    private static SubtitleManager BuildSubtitles(Transform head, Transform camera)
    {
        var subtitles = Child<SubtitleManager>("Subtitles", head);
        var behavior = subtitles.gameObject.AddComponent<SubtitleBehavior>();
        behavior.subtitleCamera = camera;
        behavior.horizontalSpringConstant = behavior.verticalSpringConstant = 40f;
        behavior.horizontalDamping = behavior.verticalDamping = 12f;
        behavior.horizontalMass = behavior.verticalMass = 1f;
        return subtitles
            .Set("_subtitles", new List<TextMeshPro> { Child<TextMeshPro>("Text", subtitles.transform) })
            .Set("_behavior", behavior);
    }

    private DollyMenu BuildMenu(Transform root, DollyGvrPointerPhysicsRaycaster raycaster)
    {
        var menu = Child<DollyMenu>("Menu", root);
        var panel = new GameObject("MenuPanel");
        panel.layer = 8;
        panel.transform.SetParent(menu.transform, false);
        var background = Child<MeshRenderer>("Background", menu.transform);
        background.sharedMaterial = NewMaterial("MenuBackground");
        var menuCamera = Child<Camera>("MenuCamera", new GameObject("MenuCameraParent").transform);
        menuCamera.transform.parent.SetParent(menu.transform, false);
        // Reads the Laser and ControllerVisual fields, which the constructor sets before
        // BuildPlayer runs.
        menu.MenuTool = Child<MenuTool>("MenuTool", menu.transform)
            .Set("_menuToolControllerPrefab", ControllerVisual)
            .Set("_menuLaserPointerPrefab", Laser);
        return menu
            .Set("_menu", panel)
            .Set("_animator", BuildMenuAnimator(menu.gameObject))
            .Set("_backgroundRenderer", background)
            .Set("_menuCamera", menuCamera)
            .Set("_raycaster", raycaster);
    }

    /// <summary>
    /// The menu's closed and open states follow its Open bool; each clip ends with the event that
    /// tells the menu it has finished closing or opening.
    /// </summary>
    private static Animator BuildMenuAnimator(GameObject menu)
    {
        var controller = AnimationHost.Controller("Menu");
        // Each event is at 0.25 s, the clip's end. Unity sends it to components on the menu's
        // object, so DollyMenu needs methods with these names.
        AnimationHost.AddState(controller, 0, "Closed", 0.25f, clip: EventClip("OnCloseAnimationFinished", 0.25f));
        AnimationHost.AddState(controller, 0, "Open", 0.25f, clip: EventClip("OnOpenAnimationFinished", 0.25f));
        AnimationHost.AddTransition(controller, 0, "Closed", "Open", "Open", true);
        AnimationHost.AddTransition(controller, 0, "Open", "Closed", "Open", false);
        var animator = menu.AddComponent<Animator>();
        animator.runtimeAnimatorController = controller;
        return animator;
    }

    private static AnimationClip EventClip(string functionName, float time)
    {
        var clip = new AnimationClip();
        clip.AddEvent(new AnimationEvent { functionName = functionName, time = time });
        return clip;
    }

    private static GrabbedObjectUI BuildGrabbedObjectUI(Transform controller)
    {
        var ui = Child<GrabbedObjectUI>("GrabbedObjectUI", controller);
        var panel = new GameObject("Panel").transform;
        panel.SetParent(ui.transform, false);
        // Hiding _uiGameObject hides every sprite and text below, as all are children of the
        // panel.
        return ui
            .Set("_uiGameObject", panel.gameObject)
            .Set("_appButtonSpriteActive", Child<SpriteRenderer>("AppButtonActive", panel))
            .Set("_appButtonText", Child<TextMesh>("AppButtonText", panel))
            .Set("_touchpadSpriteActive", Child<SpriteRenderer>("TouchpadActive", panel))
            .Set("_touchpadText", Child<TextMesh>("TouchpadText", panel));
    }

    private static SyritroFPS BuildFps(Transform head)
    {
        var fps = Child<SyritroFPS>("FPS", head);
        fps.gameObject.SetActive(false);
        return fps
            .Set("_textFieldHundreds", Child<TextMesh>("Hundreds", fps.transform))
            .Set("_textFieldTens", Child<TextMesh>("Tens", fps.transform))
            .Set("_textFieldOnes", Child<TextMesh>("Ones", fps.transform));
    }
}
