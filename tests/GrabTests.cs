using System.Collections.Generic;
using System.Linq;
using Stubs;
using UnityEngine;
using Xunit;
using static ControllerDriver;

public class GrabTests
{
    private const int InteractableLayer = 10;

    /// <summary>
    /// A scene object where the laser points, on an interactable layer, with the components added.
    /// </summary>
    private static GameObject InFrontOfLaser(string name, float distance = 2f)
    {
        var laser = DollyGvrPointerInputModule.Pointer.transform;
        var go = new GameObject(name) { layer = InteractableLayer };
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
        Host.Frame();

        PointAt(cup.gameObject);
        Click();
        Host.RunSeconds(1.5f);
        Assert.Same(stack.GrabbableObjectTool, stack.GetCurrentTool());
        Assert.Same(app.Player.GrabbableObjectOffsetTransform, cup.transform.parent);
        Assert.Equal(Vector3.zero, cup.transform.localPosition);
        Assert.False(app.InputModule.Impl.RayCastEventsEnabled);
        Assert.True(ui.transform.GetChild(0).gameObject.activeSelf);
        Assert.Equal("Keep", ui.GetComponentsInChildren<TextMesh>().Last().text);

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
        Assert.False(GraphHost.Check(graph, new NodeCanvas.Tasks.Conditions.IsInInventory(), cup.gameObject));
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
        lighter.gameObject.SetActive(false);
        var trigger = new GameObject("GazeTrigger").AddComponent<SphereCollider>();
        trigger.transform.SetParent(lighter.transform, false);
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
        Host.RunSeconds(2f);
        Assert.True(analyzable.IsInspected);
        Assert.True(icon.enabled);
        var text = Assert.Single(lighter.GetComponentsInChildren<TMPro.TextMeshPro>(true));
        Assert.StartsWith("Next", text.text);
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
        var sticky = new NodeCanvas.Tasks.Actions.SetInteractionTagShowBehaviour { ShowBehavior = InteractionTag.ShowBehavior.Sticky };
        Assert.Equal(TaskStatus.Success, GraphHost.Run(owner, sticky, lighter.gameObject));
        lighter.transform.position += Vector3.up * 10;
        Host.RunSeconds(1f);
        Assert.StartsWith("Next", text.text);
        PointAt(lighter.gameObject);
        Click();
        Host.RunSeconds(1.5f);
        Assert.Equal("", text.text);
        head.LookAt(lighter.transform.position);
        Host.RunSeconds(2f);
        Assert.StartsWith("Previous", text.text);
        Assert.True(icon.enabled);
        Assert.Equal(1, inspections);
        var interactions = 0;
        lighter.OnInteract.AddListener(() => interactions++);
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
        var objects = new[] { "key", "badge", "photo" }.Select(key =>
        {
            var item = new GameObject(key).AddComponent<InventoryObject>();
            item.Key = key;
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
        Assert.All(objects, item => Assert.False(item.gameObject.activeSelf));
        app.SaveData.SetBool("key", true);
        app.SaveData.SetBool("photo", true);

        GvrHost.Orientation = Quaternion.Euler(-80f, 0f, 0f);
        Click();
        Host.RunSeconds(0.5f);
        var inventory = stack.InventoryTool;
        Assert.Same(inventory, stack.GetCurrentTool());
        Assert.Equal(2, inventory.Paginator.PageCount);
        var first = inventory.Paginator.CurrentPage;
        Assert.True(first.activeSelf);
        var controller = app.Player.GvrController.transform;
        Assert.Equal(controller.position + controller.forward * 0.125f, first.transform.position);

        Click(new Vector2(0.9f, 0.5f));
        Assert.NotSame(first, inventory.Paginator.CurrentPage);
        Assert.False(first.activeSelf);
        Click(new Vector2(0.1f, 0.5f));
        Assert.Same(first, inventory.Paginator.CurrentPage);
        Assert.Equal(2, WwiseHost.Posted.Count(e => e.Name == "play_sx_ui_inventory_browse"));

        GvrHost.Orientation = Quaternion.identity;
        Host.Frame();
        var selected = first.GetComponent<InventoryObject>();
        door.InventoryObject = selected;
        PointAt(door.gameObject);
        door.transform.position += Vector3.up * 10;
        Host.Frame();
        Assert.Equal(new[] { "enter", "exit" }, hover.Events);
        PointAt(door.gameObject);
        Click();
        Host.RunSeconds(0.5f);
        Assert.Equal(new[] { selected }, used);
        Assert.Equal(new[] { selected }, clicked);
        Assert.False(app.SaveData.GetBool(selected.Key));
        Assert.False(selected.gameObject.activeSelf);
        Assert.Same(stack.SelectionTool, stack.GetCurrentTool());
        Assert.Empty(Host.Exceptions);
    }
}
