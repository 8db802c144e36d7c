/*
 * Builds a saved scene of three teleport nodes and loads it through the app to test moving the
 * player between nodes. The node scene has a NodeManager, or none so the app must supply one, and
 * each node toggles its neighbours' colliders. Tests cover the order of teleport events, refusal
 * during a fade, unavailable and destroyed nodes, and the graph tasks that teleport and check
 * position. They also cover baking effect meshes, characters and listeners reacting to the current
 * node, one hardwired environment loaded per node, and the start menu loader. Node finds a node by
 * name, and Playing checks its particle children.
 */
using System.Collections.Generic;
using System.Linq;
using NodeCanvas.StateMachines;
using NodeCanvas.Tasks.Actions;
using NodeCanvas.Tasks.Conditions;
using Stubs;
using UnityEngine;
using Xunit;
using static ControllerDriver;

public class NodeTests
{
    /// <summary>
    /// Layer number put on every node so PointAt can hit them.
    /// </summary>
    private const int InteractableLayer = 10;

    /// <summary>
    /// Boots and loads a scene of nodes A, B, C in a row, each the neighbour of the next, with a
    /// manager that starts at A (or none); the scene is saved and loaded as the editor would.
    /// </summary>
    private static DollyApp NodeScene(System.Action<GameObject> build = null, bool manager = true)
    {
        var app = Boot.ToMainMenu(TestFolder.New());
        var saved = Host.Prefab("Nodes", root =>
        {
            // The manager begins at node A; with manager false no NodeManager is placed in the
            // prefab.
            if (manager) Prefabs.Child<NodeManager>("NodeManager", root.transform).StartingNodeName = "A";
            var nodes = new[] { "A", "B", "C" }.Select((name, i) =>
            {
                var node = Prefabs.Child<BoxCollider>(name, root.transform).gameObject.AddComponent<TeleportNode>();
                node.gameObject.layer = InteractableLayer;
                // Positions along x are 0, 4 and 8 for A, B and C.
                node.transform.position = new Vector3(i * 4f, 0, 0);
                // Each Set call fills one named field and returns the node, so the collider and
                // both particle prefabs are wired in one chain.
                return node.Set("_collider", node.GetComponent<Collider>())
                    .Set("_hoverParticlesPrefab", Host.Prefab<ParticleSystem>("Hover"))
                    .Set("_nonHoverParticlesPrefab", Host.Prefab<ParticleSystem>("Idle"));
            }).ToArray();
            for (var i = 0; i < nodes.Length; i++)
                nodes[i].Set("_colliderToggles", nodes.Where((n, j) => j == i - 1 || j == i + 1).Select(n => n.GetComponent<Collider>()).ToList());
            // The build callback runs after the default wiring, so it can add objects or overwrite
            // a node's neighbour list.
            build?.Invoke(root);
        });
        // Each load of "Nodes" instantiates a fresh copy of the saved prefab.
        Host.RegisterScene("Nodes", () => Object.Instantiate(saved));
        app.StartScene("Nodes");
        // Waits until the manager exists and has a current node, then gives it one more second
        // before the test starts.
        Assert.True(Host.RunUntil(() => app.NodeManager != null && app.NodeManager.CurrentNode != null));
        Host.RunSeconds(1f);
        return app;
    }

    /// <summary>
    /// Single throws unless exactly one live node has the name.
    /// </summary>
    private static TeleportNode Node(string name) => Object.FindObjectsOfType<TeleportNode>().Single(n => n.name == name);

    /// <summary>
    /// Searches inactive children too, but only counts a system whose own object is active and
    /// playing; names are matched by prefix because instantiated copies get a "(Clone)" suffix.
    /// </summary>
    private static bool Playing(TeleportNode node, string particles) =>
        node.GetComponentsInChildren<ParticleSystem>(true).Any(p => p.name.StartsWith(particles) && p.isPlaying && p.gameObject.activeSelf);

    [Fact]
    public void ClickingASecondNodeMovesThePlayerThereAfterTheFade()
    {
        var events = ScriptableObject.CreateInstance<TeleportNodeEvents>();
        events.NodeName = "B";
        var app = NodeScene(root => root.GetComponentInChildren<NodeManager>().Set("_eventList", new List<TeleportNodeEvents> { events }));
        var manager = app.NodeManager;
        TeleportNode a = Node("A"), b = Node("B"), c = Node("C");
        var calls = new List<string>();
        a.TeleportFrom.AddListener(() => calls.Add("from A"));
        manager.OnNodeChange += (from, to) => calls.Add(from.name + ">" + to.name);
        b.TeleportTo.AddListener(() => calls.Add("to B"));
        events.PreTeleportTo.AddListener(() => calls.Add("pre B"));
        events.TeleportTo.AddListener(() => calls.Add("events to B"));
        Assert.Equal(a.transform.position, app.Player.transform.position);
        // At the start only A's neighbour B shows idle particles; C, two nodes away, shows none.
        Assert.True(Playing(b, "Idle") && !Playing(c, "Idle"));

        PointAt(b.gameObject);
        // Hovering B swaps its idle particles for hover particles.
        Assert.True(Playing(b, "Hover") && !Playing(b, "Idle"));
        Click();
        // Right after the click the player has not moved; the move happens once the fade has run.
        Assert.Equal(a.transform.position, app.Player.transform.position);
        Host.RunSeconds(1f);

        Assert.Same(b, manager.CurrentNode);
        Assert.Equal(b.transform.position, app.Player.transform.position);
        // Expected order: leaving A, the manager's change event, B's own arrival, then the event
        // list's pre-teleport and arrival for B.
        Assert.Equal(new[] { "from A", "A>B", "to B", "pre B", "events to B" }, calls);
        // At B its own collider is off and its neighbours A and C are on.
        Assert.True(a.GetComponent<Collider>().enabled && c.GetComponent<Collider>().enabled && !b.GetComponent<Collider>().enabled);
        Assert.True(Playing(a, "Idle") && Playing(c, "Idle") && !Playing(b, "Hover"));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void ATeleportAskedForDuringAFadeIsRefused()
    {
        var app = NodeScene(manager: false);
        // With no manager in the scene the app creates one named AutoGenNodeManager, which still
        // starts at A and posts the teleport sound once.
        Assert.Equal("AutoGenNodeManager", app.NodeManager.name);
        Assert.Equal("A", app.NodeManager.CurrentNode.name);
        Assert.Single(WwiseHost.Posted.Where(e => e.Name == "Play_Teleport"));

        var fader = app.Player.PlayerFader.FadeAnimator;
        // Puts the fade animator's layer 0 into a transition, which holds WaitForFadeToComplete in
        // Running and is expected to block the click on B.
        AnimationHost.SetInTransition(fader, 0, true);
        var wait = new WaitForFadeToComplete();
        var owner = new GameObject("Graph").AddComponent<FSMOwner>();
        Assert.Equal(TaskStatus.Running, GraphHost.Run(owner, wait));
        PointAt(Node("B").gameObject);
        Click();
        Host.RunSeconds(0.5f);
        Assert.Equal(TaskStatus.Running, GraphHost.Status(wait));
        // Ending the transition lets the wait succeed; the player is still at A.
        AnimationHost.SetInTransition(fader, 0, false);
        Host.RunSeconds(1f);

        Assert.Equal(TaskStatus.Success, GraphHost.Status(wait));
        Assert.Equal("A", app.NodeManager.CurrentNode.name);
        Assert.Equal(Node("A").transform.position, app.Player.transform.position);
    }

    [Fact]
    public void ADisabledNodeCannotBeReached()
    {
        var app = NodeScene(root =>
        {
            // D starts inactive, so it never registers, and is A's first neighbour.
            var d = Prefabs.Child<BoxCollider>("D", root.transform);
            d.gameObject.AddComponent<TeleportNode>();
            d.gameObject.SetActive(false);
            root.transform.Find("A").GetComponent<TeleportNode>().Set("_colliderToggles", new List<Collider> { d, root.transform.Find("B").GetComponent<Collider>() });
        });
        var manager = app.NodeManager;
        var b = Node("B");
        // After DisableNode, a click on B leaves the player at A, while IsNodeAvailable still
        // reports B as available and the never-registered D as not.
        manager.DisableNode("B");
        PointAt(b.gameObject);
        Click();
        Host.RunSeconds(1f);
        Assert.Equal("A", manager.CurrentNode.name);
        Assert.True(manager.IsNodeAvailable("B") && !manager.IsNodeAvailable("D"));

        // Enabling A's neighbours makes B's object active again.
        manager.ToggleAllNeighbouringNodes("A", true);
        Assert.True(b.gameObject.activeSelf);
        var teleport = new TeleportPlayer();
        var owner = new GameObject("Graph").AddComponent<FSMOwner>();
        // The TeleportPlayer graph task moves the player to B, after which the IsAtNode condition
        // holds for B.
        GraphHost.Run(owner, teleport, b.gameObject);
        Assert.True(Host.RunUntil(() => GraphHost.Status(teleport) == TaskStatus.Success));
        Assert.True(GraphHost.Check(owner, new IsAtNode(), b.gameObject));

        var moved = false;
        // MoveRoutine reaches C and calls its callback within three frames.
        manager.StartCoroutine(manager.MoveRoutine("C", () => moved = true));
        Host.RunFrames(3);
        Assert.True(moved);
        Assert.Equal(Node("C").transform.position, app.Player.transform.position);

        var target = new GameObject("Target").transform;
        target.position = new Vector3(20, 1.6f, 0);
        // From A at the origin the look target lies along +x, so the camera is expected to face
        // Vector3.right exactly.
        manager.StartCoroutine(manager.TeleportAndLookAtRoutine("A", target));
        Host.RunSeconds(1f);
        Assert.Equal("A", manager.CurrentNode.name);
        Assert.Equal(1f, Vector3.Dot(Camera.main.transform.forward, Vector3.right), 3);

        Object.Destroy(Node("C").gameObject);
        Host.Frame();
        // Once C is destroyed, teleporting to it, checking its availability and looking it up by
        // name must all return false without throwing.
        Assert.False(manager.Teleport("C") || manager.IsNodeAvailable("C") || manager.GetNodeByName("C", out _));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void TheSceneEffectMeshesAreBakedIntoOneBatchedMaterial()
    {
        var runtime = Shader.Find("Effects/Runtime");
        NodeScene(root =>
        {
            var editor = Shader.Find("Effects/Editor");
            var quad = new Mesh { name = "Quad", vertices = new[] { Vector3.zero, Vector3.right, Vector3.up, Vector3.one } };
            quad.SetUVs(0, new List<Vector4> { new Vector4(0, 0, 0, 0), new Vector4(1, 0, 0, 0), new Vector4(0, 1, 0, 0), new Vector4(1, 1, 0, 0) });
            // The quad has four vertices with UVs; the generator starts with the editor shader and
            // a _blend of -0.5.
            var glow = Prefabs.Child<EffectsMeshGenerator>("Glow", root.transform).Set("_blend", -0.5f);
            glow.GetComponent<MeshFilter>().sharedMesh = quad;
            glow.Renderer = glow.GetComponent<MeshRenderer>();
            glow.Renderer.sharedMaterial = new Material(editor);
            glow.Set("_filter", glow.GetComponent<MeshFilter>());
            Prefabs.Child<EffectsMeshBatcher>("Effects", root.transform).Set("_editorShader", editor).Set("_runtimeShader", runtime)
                .Set("_effectsMeshes", new List<EffectsMeshGenerator> { glow });
        });
        var baked = Object.FindObjectOfType<EffectsMeshGenerator>();
        // After loading, the batched material uses the runtime shader.
        Assert.Same(runtime, baked.Renderer.sharedMaterial.shader);
        var colors = baked.GetComponent<MeshFilter>().sharedMesh.colors32;
        Assert.Equal(4, colors.Length);
        // The baked mesh carries one colour per vertex, and each alpha is 0 for this _blend.
        Assert.All(colors, color => Assert.Equal(0, color.a));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void ListenersFollowTheirNodes()
    {
        var app = NodeScene(root =>
        {
            var characters = new[] { "Hidden at A", "Deactivated at B" }.Select(name =>
            {
                var character = Prefabs.Child<Animator>(name, root.transform).gameObject.AddComponent<CharController>();
                character.enabled = false;
                return character;
            }).ToArray();
            var listener = Prefabs.Child<NodeListener>("Characters", root.transform);
            // Character activation table: the first character is Hidden while at A, the second is
            // Deactivated while at B.
            listener.gameObject.AddComponent<CharacterActivationMan>().NodeInfos = new[]
            {
                Info("A", characters[0], CharController.ActivationState.Hidden),
                Info("B", characters[1], CharController.ActivationState.Deactivated)
            };
        });
        var manager = app.NodeManager;
        var hidden = manager.transform.parent.Find("Hidden at A").GetComponent<CharController>();
        var deactivated = manager.transform.parent.Find("Deactivated at B").GetComponent<CharController>();
        // At A, the character hidden there starts inactive.
        Assert.False(hidden.gameObject.activeSelf);

        var calls = new List<string>();
        var listener = new GameObject("Listener").AddComponent<NodeListener>();
        listener.Nodes.Add("B");
        listener.OnTeleportTo.AddListener(() => calls.Add("to"));
        listener.OnTeleportFrom.AddListener(() => calls.Add("from"));
        listener.OnPreTeleportTo.AddListener(() => calls.Add("pre"));
        Host.RunFrames(2);
        var door = new GameObject("Door").AddComponent<ToggleNodeColliderData>();
        door.nodeName = "B";
        door.collider = door.gameObject.AddComponent<BoxCollider>();
        door.collider.enabled = false;
        // The door collider starts off and is registered to be switched with node B.
        manager.AddToggleCollider(door);

        manager.Teleport("B");
        Host.RunSeconds(1f);
        // At B, the character hidden at A is shown and fully active, and the one deactivated at B
        // is present but not fully active.
        Assert.True(hidden.gameObject.activeSelf && hidden.IsFullyActive);
        Assert.True(deactivated.gameObject.activeSelf && !deactivated.IsFullyActive);
        Assert.True(door.collider.enabled);

        var late = new GameObject("Late").AddComponent<NodeListener>();
        late.Nodes.Add("B");
        late.OnTeleportTo.AddListener(() => calls.Add("late to"));
        Host.RunFrames(2);
        manager.Teleport("A");
        Host.RunSeconds(1f);
        // The expected order puts "from" before the first teleport's "pre" and "late to" before
        // the second teleport's "from", so each listener reports once it is set up: the first set
        // up at A, the late one set up at B.
        Assert.Equal(new[] { "from", "pre", "to", "late to", "from" }, calls);
        Assert.False(hidden.gameObject.activeSelf);
        Assert.True(deactivated.IsFullyActive);
        // Back at A, the hidden character is inactive again, the other is fully active, and the
        // door collider is off.
        Assert.False(door.collider.enabled);
        Assert.Empty(Host.Exceptions);
    }

    /// <summary>
    /// Builds one NodeInfo for a node holding a single character and its activation state.
    /// </summary>
    private static CharacterActivationMan.NodeInfo Info(string node, CharController character, CharController.ActivationState state)
    {
        var activation = new CharacterActivationMan.CharacterActivation { Character = character, ActivationState = state };
        return new CharacterActivationMan.NodeInfo { NodeName = node, CharacterActivations = new[] { activation } };
    }

    /// <summary>An environment bundle holding one HardwiredAsset with a lightmapped mesh.</summary>
    private static HardwiredAssetAssetStub Environment(string id, bool registered = true)
    {
        var environment = Host.Prefab(id, root =>
        {
            var asset = root.AddComponent<HardwiredAsset>();
            asset.SkyboxMaterial = Prefabs.NewMaterial(id + " sky");
            // The environment's NodePosition is (2, 0, 3), which the start menu test turns into an
            // offset.
            asset.NodePosition = new Vector3(2, 0, 3);
            var mesh = Prefabs.Child<MeshRenderer>("Mesh", root.transform);
            mesh.sharedMaterial = Prefabs.NewMaterial(id);
            mesh.sharedMaterial.mainTexture = new Texture2D(1, 1, TextureFormat.RGBA32, false) { filterMode = FilterMode.Point };
            mesh.gameObject.AddComponent<LightmapSetter>().LightmapIndex = 3;
            root.AddComponent<LightProbeSetter>().LightProbes = new LightProbes { name = id + " probes" };
        });
        // When not registered, the stub names a bundle path that was never added, so loading it
        // must fail.
        if (registered)
            AssetHost.RegisterBundle(Application.streamingAssetsPath + "/Stubs/" + id, new Dictionary<string, Object> { { id + ".prefab", environment } });
        var stub = ScriptableObject.CreateInstance<HardwiredAssetAssetStub>();
        stub.AssetId = id;
        return stub;
    }

    /// <summary>
    /// Names of every loaded HardwiredAsset joined by commas, or an empty string when none is
    /// loaded.
    /// </summary>
    private static string Environments() => string.Join(",", Object.FindObjectsOfType<HardwiredAsset>().Select(h => h.name));

    [Fact]
    public void OneHardwiredEnvironmentLoadsAtATime()
    {
        var app = NodeScene(root =>
        {
            foreach (var name in new[] { "A", "B" })
                root.transform.Find(name).gameObject.AddComponent<HardwireNode>().Set("_stub", Environment("env" + name));
            root.transform.Find("C").gameObject.AddComponent<HardwireNode>().Set("_stub", Environment("missing", false));
        });
        var manager = app.NodeManager;
        // At A only envA is loaded, and its skybox, lightmap index 3 and light probes are applied
        // to the scene.
        Assert.Equal("envA(Clone)", Environments());
        Assert.Equal("envA sky", RenderSettings.skybox.name);
        Assert.Equal(3, Object.FindObjectOfType<HardwiredAsset>().GetComponentInChildren<MeshRenderer>().lightmapIndex);
        Assert.Equal("envA probes", LightmapSettings.lightProbes.name);

        manager.Teleport("B");
        Host.RunSeconds(1f);
        // Moving to B replaces envA with envB rather than adding to it.
        Assert.Equal("envB(Clone)", Environments());
        Assert.Equal("envB sky", RenderSettings.skybox.name);

        manager.Teleport("C");
        Host.RunSeconds(1f);
        // A node whose bundle is missing is still reached; the old environment is unloaded and an
        // error naming the bundle path is logged.
        Assert.Equal("C", manager.CurrentNode.name);
        Assert.Equal("", Environments());
        Assert.Contains(Host.Log, l => l.Type == LogType.Error && l.Message.Contains("Stubs/missing"));

        manager.Teleport("A");
        Host.RunSeconds(1f);
        Assert.Equal("envA(Clone)", Environments());

        var mesh = new Mesh { name = "rock" };
        AssetHost.RegisterBundle(Application.streamingAssetsPath + "/Stubs/rock", new Dictionary<string, Object> { { "rock.asset", mesh } });
        var stub = ScriptableObject.CreateInstance<MeshAssetStub>();
        stub.AssetId = "rock";
        // A MeshAssetStub loads "rock.asset" from the bundle registered under its id.
        Assert.Equal("rock", stub.Load().name);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void TheStartMenuLoadsItsEnvironmentThenFadesIn()
    {
        var app = Boot.ToMainMenu(TestFolder.New());
        var stub = Environment("menu");
        Host.RegisterScene("StartMenu", () => new GameObject("StartMenu").AddComponent<StartMenuLoader>().Set("_stub", stub).Set("_nodeRotation", 90f));
        app.StartScene("StartMenu");
        // Waits until a StartMenuLoader exists and reports its scene initialised; the
        // null-conditional keeps this false while no loader exists.
        Assert.True(Host.RunUntil(() => Object.FindObjectOfType<StartMenuLoader>()?.SceneInitialized == true));
        Host.RunSeconds(1f);

        var environment = Object.FindObjectOfType<HardwiredAsset>().transform;
        // The environment is placed at the negated NodePosition turned 90° in yaw: (-2, 0, -3)
        // becomes (-3, 0, 2).
        Assert.Equal(Quaternion.Euler(0, 90, 0) * new Vector3(-2, 0, -3), environment.position);
        // Loaded renderers are switched to this named shader.
        Assert.Equal("GoogleVR/Softserve/CustomAlphaTested", environment.GetComponentInChildren<MeshRenderer>().sharedMaterial.shader.name);
        Assert.False(app.Player.PlayerFader.FadeAnimator.GetBool("Visible"));

        app.StartScene("StartMenu");
        // Reloading the scene destroys the old environment and the new loader loads a fresh one.
        Assert.True(Host.RunUntil(() => environment == null && Object.FindObjectOfType<StartMenuLoader>()?.SceneInitialized == true));
        Assert.NotNull(Object.FindObjectOfType<HardwiredAsset>());
        Assert.Empty(Host.Exceptions);
    }
}
