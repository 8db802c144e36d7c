/*
 * End-to-end play checks that boot the app to the main menu, place objects where the laser pointer
 * aims, and drive them with ControllerDriver input (PointAt, Click, AppClick) while Host advances
 * frames and simulated seconds. The helpers build scene objects and prefabs whose components are
 * wired through Set calls with private field names. Objects are often kept inactive while they are
 * wired, so their components first wake with every field already set. The asserts read the
 * player's tool stack, save data, graph events, audio posted through WwiseHost and any exceptions
 * Host recorded.
 */
using System.Collections.Generic;
using System.Linq;
using NodeCanvas.Framework;
using NodeCanvas.StateMachines;
using Stubs;
using UnityEngine;
using Xunit;
using static ControllerDriver;

public class GrabTests
{
    /// <summary>
    /// Grabbable and gun targets are put on this layer, and the tests expect the pointer's raycast
    /// to hit it.
    /// </summary>
    private const int InteractableLayer = 10;

    /// <summary>
    /// A scene object where the laser points, on an interactable layer, with the components added.
    /// </summary>
    private static GameObject InFrontOfLaser(string name, float distance = 2f)
    {
        var laser = DollyGvrPointerInputModule.Pointer.transform;
        var go = new GameObject(name) { layer = InteractableLayer };
        // The object is placed a set distance along the laser's forward axis, so a later PointAt
        // and Click hit its box collider.
        go.transform.position = laser.position + laser.forward * distance;
        go.AddComponent<BoxCollider>();
        return go;
    }

    private class InventoryHover : MonoBehaviour, IInventoryObjectSelectedPointerEnterHandler, IInventoryObjectSelectedPointerExitHandler
    {
        public readonly List<string> Events = new List<string>();
        public void OnInventoryObjectSelectedPointerEnter(DollyPointerEventData eventData) => Events.Add("enter");
        public void OnInventoryObjectSelectedPointerExit(DollyPointerEventData eventData) => Events.Add("exit");
    }

    private static GrabbableObject Grabbable(string name, ObjectType type, string key = null)
    {
        var grabbable = InFrontOfLaser(name).AddComponent<GrabbableObject>();
        grabbable.ObjectType = type;
        // A null key is allowed and is used for objects that are not stored in save data.
        return grabbable.Set("_inventoryKey", key);
    }

    [Fact]
    public void AClickGrabsAPickupThatTheTouchpadPocketsAndTheAppButtonDropsBack()
    {
        var app = Boot.ToMainMenu(TestFolder.New());
        var stack = app.ToolStack;
        var ui = app.Player.GrabbableObjectUI;
        var cup = Grabbable("Cup", ObjectType.Pickup, "has_cup");
        var origin = cup.transform.position;
        // One frame lets the new components wake before any input is sent.
        Host.Frame();

        PointAt(cup.gameObject);
        Click();
        // A click on a pickup is expected to swap to the grab tool and snap the cup to the
        // player's offset transform at zero local position. Pointer raycasts stay off while it is
        // held, and the UI shows "Keep" as its last label.
        Host.RunSeconds(1.5f);
        Assert.Same(stack.GrabbableObjectTool, stack.GetCurrentTool());
        Assert.Same(app.Player.GrabbableObjectOffsetTransform, cup.transform.parent);
        Assert.Equal(Vector3.zero, cup.transform.localPosition);
        Assert.False(app.InputModule.Impl.RayCastEventsEnabled);
        Assert.True(ui.transform.GetChild(0).gameObject.activeSelf);
        Assert.Equal("Keep", ui.GetComponentsInChildren<TextMesh>().Last().text);

        // The app button drops the held cup back where it came from and leaves its save key false.
        AppClick();
        Host.RunSeconds(1f);
        Assert.Same(stack.SelectionTool, stack.GetCurrentTool());
        Assert.Equal(origin, cup.transform.position);
        Assert.False(ui.transform.GetChild(0).gameObject.activeSelf);
        Assert.False(app.SaveData.GetBool("has_cup"));

        Click();
        Host.RunSeconds(1f);
        Assert.Same(stack.GrabbableObjectTool, stack.GetCurrentTool());
        var graph = new GameObject("Graph").AddComponent<NodeCanvas.StateMachines.FSMOwner>();
        // While the cup is only held, the inventory condition on it still fails.
        Assert.False(GraphHost.Check(graph, new NodeCanvas.Tasks.Conditions.IsInInventory(), cup.gameObject));
        // A second click while holding stores the cup. Its object is then destroyed (Unity's
        // overloaded == reports destroyed objects as null) and the "has_cup" key condition turns
        // true.
        Click();
        Host.RunSeconds(0.5f);
        Assert.True(cup == null);
        Assert.True(GraphHost.Check(graph, new NodeCanvas.Tasks.Conditions.IsInInventory2 { _key = "has_cup" }));
        Assert.Same(stack.SelectionTool, stack.GetCurrentTool());
        Assert.Empty(Host.Exceptions);
    }

    private static InteractionTagUi TagUi()
    {
        var controller = AnimationHost.Controller("InteractionTag");
        AnimationHost.AddState(controller, 0, "Off");
        AnimationHost.AddState(controller, 0, "On");
        // The prefab's animator has "Off" and "On" states on layer 0, with a blank TextMeshPro and
        // an icon child for the tag to drive.
        return Host.Prefab<InteractionTagUi>("InteractionTagUi", ui =>
        {
            var animator = ui.gameObject.AddComponent<Animator>();
            animator.runtimeAnimatorController = controller;
            var text = Prefabs.Child<TMPro.TextMeshPro>("Text", ui.transform);
            text.text = "";
            ui.Set("_animator", animator).Set("_text", text)
                .Set("_iconRenderer", Prefabs.Child<SpriteRenderer>("Icon", ui.transform));
        });
    }

    [Fact]
    public void GazingAtAHeldObjectInspectsItOnceAndTypesItsTag()
    {
        var app = Boot.ToMainMenu(TestFolder.New());
        var lighter = Grabbable("Lighter", ObjectType.Interactable);
        // The lighter stays inactive until the trigger, icon, tag and analyzable are wired, so
        // their enable logic sees every field.
        lighter.gameObject.SetActive(false);
        var trigger = new GameObject("GazeTrigger").AddComponent<SphereCollider>();
        trigger.transform.SetParent(lighter.transform, false);
        // The gaze trigger is a 0.3 radius sphere on the lighter, which the head must face for
        // inspection to count.
        trigger.radius = 0.3f;
        var icon = Prefabs.Child<SpriteRenderer>("Icon", lighter.transform);
        var tag = lighter.gameObject.AddComponent<InteractionTag>().Set("_uiPrefab", TagUi()).Set("_taggedObject", lighter).Set("_defaultText", "tag_Next").Set("_inspectedText", "tag_Previous");
        var analyzable = lighter.gameObject.AddComponent<AnalyzableObject>()
            .Set("_targetObject", lighter).Set("_trigger", trigger).Set("_interactionTag", tag)
            .Set("_analyzeIcons", new[] { icon });
        var inspections = 0;
        analyzable.Inspected.AddListener(() => inspections++);
        lighter.gameObject.SetActive(true);
        Host.Frame();

        PointAt(lighter.gameObject);
        Click();
        Host.RunSeconds(1.5f);
        var head = Camera.main.transform;
        head.LookAt(lighter.transform.position);
        // Two seconds of looking at the held lighter mark it inspected, show the analyze icon and
        // type the tag text, expected to begin with "Next" for the "tag_Next" default.
        Host.RunSeconds(2f);
        Assert.True(analyzable.IsInspected);
        Assert.True(icon.enabled);
        var text = Assert.Single(lighter.GetComponentsInChildren<TMPro.TextMeshPro>(true));
        Assert.StartsWith("Next", text.text);
        // Turning the lighter off and on again must reuse the same tag UI instance, so there is
        // still exactly one text.
        lighter.gameObject.SetActive(false);
        lighter.gameObject.SetActive(true);
        Host.RunSeconds(1f);
        text = Assert.Single(lighter.GetComponentsInChildren<TMPro.TextMeshPro>(true));
        Assert.StartsWith("Next", text.text);
        // Looking away hides the icon and empties the tag text.
        head.rotation = Quaternion.identity;
        Host.RunSeconds(1f);
        Assert.False(icon.enabled);
        Assert.Equal("", text.text);

        AppClick();
        Host.RunSeconds(1f);
        PointAt(lighter.gameObject);
        Host.RunSeconds(1f);
        Assert.StartsWith("Next", text.text);
        var owner = new GameObject("Graph").AddComponent<NodeCanvas.StateMachines.FSMOwner>();
        // With the sticky behaviour set by a graph action, the tag text stays once the lighter is
        // moved 10 units out of the laser's path.
        var sticky = new NodeCanvas.Tasks.Actions.SetInteractionTagShowBehaviour { ShowBehavior = InteractionTag.ShowBehavior.Sticky };
        Assert.Equal(TaskStatus.Success, GraphHost.Run(owner, sticky, lighter.gameObject));
        lighter.transform.position += Vector3.up * 10;
        Host.RunSeconds(1f);
        Assert.StartsWith("Next", text.text);
        PointAt(lighter.gameObject);
        Click();
        Host.RunSeconds(1.5f);
        // Grabbing the lighter again clears the tag. Looking back at it then types the inspected
        // text ("Previous") instead of the default.
        Assert.Equal("", text.text);
        head.LookAt(lighter.transform.position);
        Host.RunSeconds(2f);
        Assert.StartsWith("Previous", text.text);
        Assert.True(icon.enabled);
        // The inspection event fired on the first inspection only, not on the second look.
        Assert.Equal(1, inspections);
        var interactions = 0;
        lighter.OnInteract.AddListener(() => interactions++);
        // A click on an interactable that is already held calls its interact event once and leaves
        // it held.
        Click();
        Assert.Equal(1, interactions);
        Assert.Same(lighter.transform.parent, app.Player.GrabbableObjectOffsetTransform);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void PointingUpAClickOpensTheInventoryThatPagesAndUsesTheSelectedObjectOnItsTarget()
    {
        var app = Boot.ToMainMenu(TestFolder.New());
        var stack = app.ToolStack;
        // Three inventory objects are built inactive, so each InventoryObject wakes with its key
        // and grip already set.
        var objects = new[] { "key", "badge", "photo" }.Select(key =>
        {
            // Each object is placed turned in the scene and held by a grip beside its pivot.
            var go = new GameObject(key);
            go.SetActive(false);
            go.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            var item = go.AddComponent<InventoryObject>();
            item.Key = key;
            item.OffsetTransform = new GameObject("Grip").transform;
            item.OffsetTransform.SetParent(go.transform, false);
            item.OffsetTransform.localPosition = new Vector3(0.1f, 0f, 0f);
            go.SetActive(true);
            return item;
        }).ToArray();
        var door = InFrontOfLaser("Door").AddComponent<InventoryObjectSelectedPointerClickTrigger>();
        var hover = door.gameObject.AddComponent<InventoryHover>();
        var used = new List<InventoryObject>();
        door.Trigger.AddListener(data => used.Add(stack.InventoryTool.CurrentInventoryObject));
        var clicked = new List<InventoryObject>();
        stack.InventoryTool.InventoryClicked += clicked.Add;
        Host.RunFrames(3);
        Assert.Equal(3, app.Player.Inventory.InventoryObjects.Count);
        // After three frames the inventory has collected all three objects and hidden them.
        Assert.All(objects, item => Assert.False(item.gameObject.activeSelf));
        app.SaveData.SetBool("key", true);
        // Only "key" and "photo" are owned, so the inventory is expected to show two pages, not
        // three.
        app.SaveData.SetBool("photo", true);

        // A click with the controller pitched up 80 degrees opens the inventory tool instead of
        // acting on the pointed object.
        GvrHost.Orientation = Quaternion.Euler(-80f, 0f, 0f);
        Click();
        Host.RunSeconds(0.5f);
        var inventory = stack.InventoryTool;
        Assert.Same(inventory, stack.GetCurrentTool());
        Assert.Equal(2, inventory.Paginator.PageCount);
        var first = inventory.Paginator.CurrentPage;
        Assert.True(first.activeSelf);
        var controller = app.Player.GvrController.transform;
        // The page's object is placed so that its grip, not its pivot, sits 0.125 units along the
        // controller's forward axis, within 1e-4. This holds although the object is yawed 90
        // degrees and the grip is offset by 0.1.
        Assert.True(Vector3.Distance(controller.position + controller.forward * 0.125f, first.GetComponent<InventoryObject>().OffsetTransform.position) < 1e-4f);

        // A touch on the right edge (x 0.9) turns to the next page and hides the old one. The left
        // edge (x 0.1) turns back. Each turn posts one browse sound, so two in all.
        Click(new Vector2(0.9f, 0.5f));
        Assert.NotSame(first, inventory.Paginator.CurrentPage);
        Assert.False(first.activeSelf);
        Click(new Vector2(0.1f, 0.5f));
        Assert.Same(first, inventory.Paginator.CurrentPage);
        Assert.Equal(2, WwiseHost.Posted.Count(e => e.Name == "play_sx_ui_inventory_browse"));

        GvrHost.Orientation = Quaternion.identity;
        Host.Frame();
        var selected = first.GetComponent<InventoryObject>();
        // Marking the door with the selected object lets it react to hover: aiming at it and then
        // moving it out of the ray gives one enter and one exit.
        door.InventoryObject = selected;
        PointAt(door.gameObject);
        door.transform.position += Vector3.up * 10;
        Host.Frame();
        Assert.Equal(new[] { "enter", "exit" }, hover.Events);
        PointAt(door.gameObject);
        // Clicking the door fires its trigger while the selection is still current, and fires
        // InventoryClicked. The object is then spent: its save key is cleared, it is hidden and
        // the selection tool returns.
        Click();
        Host.RunSeconds(0.5f);
        Assert.Equal(new[] { selected }, used);
        Assert.Equal(new[] { selected }, clicked);
        Assert.False(app.SaveData.GetBool(selected.Key));
        Assert.False(selected.gameObject.activeSelf);
        Assert.Same(stack.SelectionTool, stack.GetCurrentTool());
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void PaginationCyclesThePagesBothWaysWhileItsTerminalShows()
    {
        Boot.ToMainMenu(TestFolder.New());
        var pages = new[] { "One", "Two", "Three" }.Select(name => new GameObject(name)).ToList();
        var terminal = new GameObject("Terminal");
        terminal.SetActive(false);
        var toolObject = new GameObject("TerminalTool");
        // The tool object stays inactive until its paginator, terminal and prefabs are set.
        toolObject.SetActive(false);
        var tool = toolObject.AddComponent<TerminalPaginationTool>();
        var paginator = tool.GetComponent<Paginator>().Set("_initialPages", pages.Take(2).ToArray());
        tool.Set("_paginator", paginator).Set("Terminal", terminal)
            .Set("_controllerPrefab", Boot.Prefabs.InventoryControllerVisual)
            .Set("_laserPointerPrefab", Boot.Prefabs.Laser);
        toolObject.SetActive(true);
        Host.Frame();
        var addPages = new NodeCanvas.Tasks.Actions.AddPageList { pages = pages.Skip(2).ToList(), paginator = paginator };
        // The graph action appends the third page, so the paginator holds 3 pages after starting
        // with 2.
        Assert.Equal(TaskStatus.Success, GraphHost.Run(toolObject.AddComponent<NodeCanvas.StateMachines.FSMOwner>(), addPages));
        Assert.Equal(3, paginator.PageCount);

        tool.SetAsCurrentTool();
        Host.RunSeconds(0.5f);
        Assert.True(terminal.activeSelf);
        var tooltips = tool.ControllerInstance.GetComponentsInChildren<UnityEngine.UI.Text>().Select(text => text.text);
        Assert.Contains("Previous", tooltips);
        Assert.Contains("Next", tooltips);
        var seen = new List<string>();
        // Right touches go forward and wrap: One to Two, Three, then back to One. Left touches go
        // backward and wrap from One to Three, then Two. Only the current page stays active.
        foreach (var touch in new[] { 0.9f, 0.9f, 0.9f, 0.1f, 0.1f })
        {
            Click(new Vector2(touch, 0.5f));
            seen.Add(paginator.CurrentPage.name);
        }
        Assert.Equal(new[] { "Two", "Three", "One", "Three", "Two" }, seen);
        Assert.Single(pages, page => page.activeSelf);

        // Removing the tool hides the terminal again.
        tool.RemoveTool();
        Host.RunSeconds(0.5f);
        Assert.False(terminal.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    private static PoliceStationGunTool GunTool(GraphOwner fsm)
    {
        // The gun's controller prefab has muzzle, hit and blood particles plus shot and reload
        // sound events. The tool is built inactive and is set to be removed by an app click.
        var controller = Host.Prefab<GunToolController>("GunController", visual => visual
            .Set("_muzzleFlash", Prefabs.Child<ParticleSystem>("Muzzle", visual.transform))
            .Set("_hitFlash", Prefabs.Child<ParticleSystem>("Hit", visual.transform))
            .Set("_hitBloodFlash", Prefabs.Child<ParticleSystem>("Blood", visual.transform))
            .Set("_soundEvent", "Play_Shot").Set("_reloadSoundEvent", "Play_Reload"));
        var go = new GameObject("GunTool");
        go.SetActive(false);
        var gun = go.AddComponent<PoliceStationGunTool>().Set("_gunToolControllerPrefab", controller)
            .Set("_gunLaserPointerPrefab", Boot.Prefabs.Laser).Set("_fsmOwner", fsm).Set("_removeToolWithAppClick", true);
        go.SetActive(true);
        return gun;
    }

    /// <summary>
    /// A suspect as the gun-play module sets one up: a collider around the character handing a
    /// shot on to the head or body collider that it went through.
    /// </summary>
    private static GameObject Suspect(GraphOwner graph)
    {
        var suspect = InFrontOfLaser("Suspect");
        suspect.GetComponent<BoxCollider>().size = new Vector3(1f, 2f, 1f);
        var handler = suspect.AddComponent<GunplayCollissionHandler>();
        // With the suspect at the aim point, the head sphere sits 0.7 above its centre and the
        // body box 0.3 below. The outer 1x2x1 box encloses both.
        handler.HitColliders = new Collider[] { Part<SphereCollider>("Head", 0.7f, "ShotHead"), Part<BoxCollider>("Body", -0.3f, "ShotBody") };
        return suspect;

        T Part<T>(string name, float height, string shotEvent) where T : Collider
        {
            var part = Prefabs.Child<T>(name, suspect.transform);
            part.gameObject.layer = InteractableLayer;
            part.transform.localPosition = Vector3.up * height;
            part.gameObject.AddComponent<GunHitVisual>().HitType = HitType.Flesh;
            // Each part sends its own graph event when the gun's pointer goes down on it, which is
            // how a hit on the head is told apart from one on the body.
            part.gameObject.AddComponent<GunToolPointerDownTrigger>().Trigger.AddListener(data => graph.SendEvent(shotEvent));
            return part;
        }
    }

    [Fact]
    public void TheGunShootsItsClipWithACooldownReloadsAndHitsTheHeadOrBodyItPointsAt()
    {
        var app = Boot.ToMainMenu(TestFolder.New());
        var fsm = new GameObject("Fsm").AddComponent<FSMOwner>();
        var gun = GunTool(fsm);
        var reloads = 0;
        gun.OnReload.AddListener(() => reloads++);
        var suspect = Suspect(fsm);
        var hover = Prefabs.NewMaterial("Aim");
        hover.mainTexture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
        suspect.AddComponent<GunToolReticleUpdater>().HoverMaterial = hover;
        gun.SetAsCurrentTool();
        Host.RunSeconds(0.5f);
        var laser = DollyGvrPointerInputModule.Pointer.transform;
        void AimAt(string part)
        {
            // The suspect is moved so that the named part, not the suspect's origin, lies 2 units
            // along the laser. For "Head" that puts the suspect 0.7 below the aim point. This uses
            // localPosition as a world offset, which holds because the suspect is neither rotated
            // nor scaled.
            suspect.transform.position = laser.position + laser.forward * 2f - suspect.transform.Find(part).localPosition;
            Host.Frame();
        }
        AimAt("Head");
        var reticle = app.Player.GvrController.laserVisual.reticle;
        // Hovering the suspect swaps the reticle's material for the hover material.
        Assert.Same(hover, reticle.GetComponent<Renderer>().sharedMaterial);
        int Shots() => WwiseHost.Posted.Count(e => e.Name == "Play_Shot");

        // Two clicks in the same frame give one shot, because of the cooldown. The hit goes to the
        // head, plays the muzzle flash and moves the hit particles to the reticle.
        Click();
        Click();
        Assert.Equal(1, Shots());
        Assert.Equal(new[] { "ShotHead" }, GraphHost.Events(fsm));
        var controller = (GunToolController)gun.ControllerInstance;
        Assert.True(controller.transform.Find("Muzzle").GetComponent<ParticleSystem>().isPlaying);
        Assert.True(reticle.position == controller.transform.Find("Hit").position);
        // Five more clicks 0.3 seconds apart make six shots. The sixth starts one reload with one
        // reload sound, and a click straight after it does not fire.
        for (var i = 0; i < 5; i++)
        {
            Host.RunSeconds(0.3f);
            Click();
        }
        Assert.Equal(6, Shots());
        Assert.Equal(1, reloads);
        Assert.Single(WwiseHost.Posted, e => e.Name == "Play_Reload");
        Click();
        Assert.Equal(6, Shots());
        // A second after the reload a shot fires again (seven in all), and every one of them hit
        // the head.
        Host.RunSeconds(1f);
        Click();
        Assert.Equal(7, Shots());
        Assert.Equal(Enumerable.Repeat("ShotHead", 7), GraphHost.Events(fsm));
        // After 3.2 more seconds the reload count is expected to reach 2.
        Host.RunSeconds(3.2f);
        Assert.Equal(2, reloads);
        Host.RunSeconds(1f);
        AimAt("Body");
        Click();
        Assert.Equal("ShotBody", GraphHost.Events(fsm).Last());

        // The app click removes the gun, sends "GunplayComplete" to the graph and returns to the
        // selection tool.
        AppClick();
        Host.RunSeconds(0.5f);
        Assert.Equal("GunplayComplete", GraphHost.Events(fsm).Last());
        Assert.Same(app.ToolStack.SelectionTool, app.ToolStack.GetCurrentTool());
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void AGunReadiedDuringItsAutoReloadFiresAgainAfterIt()
    {
        var app = Boot.ToMainMenu(TestFolder.New());
        // With this preference on, the gun becomes ready during its automatic reload.
        app.Preferences.GetPreference<ControllerPreferences>().ReadyGunDuringAutoReload = true;
        var fsm = new GameObject("Fsm").AddComponent<FSMOwner>();
        var gun = GunTool(fsm);
        var reloads = 0;
        gun.OnReload.AddListener(() => reloads++);
        gun.SetAsCurrentTool();
        Host.RunSeconds(0.5f);

        Click();
        // One shot then 3.2 seconds give one reload, after which a click fires a second shot.
        Host.RunSeconds(3.2f);
        Assert.Equal(1, reloads);
        Click();
        Assert.Equal(2, WwiseHost.Posted.Count(e => e.Name == "Play_Shot"));
    }

    [Fact]
    public void ShotsLeaveFadingBulletHolesInTurnAndTheEnemyGunFiresOnItsAnimationEvent()
    {
        Boot.ToMainMenu(TestFolder.New());
        GunTool(new GameObject("Fsm").AddComponent<FSMOwner>()).SetAsCurrentTool();
        Host.RunSeconds(0.5f);
        var hole = Host.Prefab<BulletHole>("BulletHole", prefab =>
        {
            var projector = prefab.gameObject.AddComponent<Projector>();
            projector.enabled = false;
            projector.material = Prefabs.NewMaterial("Hole");
            prefab.Set("_projector", projector).Set("MaxOpacity", 1f);
        });
        // A pool of size 2 creates two hidden projector holes up front, counted after three
        // frames.
        var pool = new GameObject("Pool").AddComponent<BulletHolePool>().Set("_bulletHolePrefab", hole).Set("_poolSize", 2);
        var wall = InFrontOfLaser("Wall");
        wall.AddComponent<BulletHoleReceiver>().Set("_pool", pool);
        var aimed = new List<string>();
        wall.AddComponent<GunToolPointerEnterTrigger>().Trigger.AddListener(data => aimed.Add("enter"));
        wall.AddComponent<GunToolPointerExitTrigger>().Trigger.AddListener(data => aimed.Add("exit"));
        Host.RunFrames(3);
        var holes = pool.GetComponentsInChildren<Projector>();
        Assert.Equal(2, holes.Length);

        Click();
        Host.RunSeconds(0.5f);
        // The first shot shows hole 0 between 0.5 and 0.9 from the wall's centre. By 0.5 seconds
        // it has faded from MaxOpacity 1 to about half. Each hole has its own material, so fading
        // one leaves the other alone.
        Assert.True(holes[0].enabled && !holes[1].enabled);
        Assert.InRange(Vector3.Distance(wall.transform.position, holes[0].transform.position), 0.5f, 0.9f);
        Assert.InRange(holes[0].material.GetFloat("_Opacity"), 0.4f, 0.6f);
        Assert.NotSame(holes[0].material, holes[1].material);
        Click();
        Host.RunSeconds(0.6f);
        // The pool hands out holes in turn: when hole 1 shows, hole 0 is off and back at local
        // zero, and the third shot takes hole 0 again.
        Assert.False(holes[0].enabled);
        Assert.Equal(Vector3.zero, holes[0].transform.localPosition);
        Assert.True(holes[1].enabled);
        Click();
        Assert.True(holes[0].enabled);
        wall.transform.position += Vector3.up * 10;
        Host.Frame();
        Assert.Equal(new[] { "enter", "exit" }, aimed);

        var enemyGun = Prefabs.Child<EnemyGun>("EnemyGun", new GameObject("Enemy").transform).Set("_soundEvent", "Play_EnemyShot");
        var muzzle = Prefabs.Child<ParticleSystem>("Muzzle", enemyGun.transform);
        // The enemy gun sits under a parent whose receiver forwards the "AE_Shoot" animation event
        // to it.
        enemyGun.Set("_muzzleFlash", muzzle).transform.parent.gameObject.AddComponent<GunPlayAnimEvReciever>().Gun = enemyGun;
        // SendMessage calls the named method on the parent's components, so the receiver fires the
        // gun: its muzzle plays and the shot sound is posted on the gun's own object.
        enemyGun.transform.parent.SendMessage("AE_Shoot");
        Assert.True(muzzle.isPlaying);
        Assert.Single(WwiseHost.Posted, e => e.Name == "Play_EnemyShot" && e.GameObject == enemyGun.gameObject);
        Assert.Empty(Host.Exceptions);
    }
}
