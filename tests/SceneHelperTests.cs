/*
 * Drives scene helper components through the stub host and checks what they do. Audio triggers
 * repeat and stop, a spawner alternately creates and removes its prefab instance, a rain volume
 * rebuilds its mesh when enabled, and hardwire toggles and fog follow the manager's start and
 * completion passes. Each test first boots to the main menu with a fresh data folder.
 */
using System.Collections.Generic;
using System.Linq;
using Stubs;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SceneHelperTests
{
    [Fact]
    public void TriggerAudioEventRepeatsAndStopsWithItsStopEvent()
    {
        Boot.ToMainMenu(TestFolder.New());
        var ambience = new GameObject("Ambience").AddComponent<TriggerAudioEvent>();
        ambience._eventName = "play_hum";
        ambience.triggerOnStart = ambience.repeat = true;
        // With both waits at 1 s and triggerOnStart set, posts are expected at 0, 1, 2 and 3 s, so
        // 3.5 s of running gives four play_hum events.
        ambience.minWait = ambience.maxWait = 1f;
        var stopper = new GameObject("Stopper").AddComponent<TriggerAudioEvent>();
        stopper._stopAudioEventName = "stop_hum";

        Host.RunSeconds(3.5f);
        Assert.Equal(4, WwiseHost.Posted.Count(e => e.Name == "play_hum"));
        // The stop event is posted on the stopper's own object, not on the looping ambience.
        stopper.TriggerStopAudio();
        Assert.Equal("stop_hum", WwiseHost.Posted.Last().Name);
        Assert.Same(stopper.gameObject, WwiseHost.Posted.Last().GameObject);
    }

    [Fact]
    public void TriggerSpawnTogglesItsSpawn()
    {
        Boot.ToMainMenu(TestFolder.New());
        var spawn = new GameObject("Spawner").AddComponent<TriggerSpawn>();
        spawn.SpawnObject = Host.Prefab("Crate");
        // Instantiated copies carry the (Clone) suffix, so this counts only spawned crates and not
        // the prefab itself.
        int Crates() => Object.FindObjectsOfType<GameObject>().Count(g => g.name == "Crate(Clone)");

        // Odd triggers create the crate and even triggers remove it; a frame passes before each
        // count.
        spawn.Trigger();
        Host.Frame();
        Assert.Equal(1, Crates());
        spawn.Trigger();
        Host.Frame();
        Assert.Equal(0, Crates());
        spawn.Trigger();
        Host.Frame();
        Assert.Equal(1, Crates());
    }

    [Fact]
    public void RainVolumeBuildsAQuadPerVertexAndRaisesItsBounds()
    {
        Boot.ToMainMenu(TestFolder.New());
        var source = new Mesh { name = "Street" };
        source.SetVertices(new List<Vector3> { new Vector3(-1, 0, -1), new Vector3(1, 0, 1), new Vector3(0, 2, 0) });
        var rain = new GameObject("Rain");
        // The object stays inactive until the filter, renderer, material and private fields are
        // all set, so RainVolume finds them when it is enabled.
        rain.SetActive(false);
        var filter = rain.AddComponent<MeshFilter>();
        filter.sharedMesh = source;
        var renderer = rain.AddComponent<MeshRenderer>();
        renderer.sharedMaterial = new Material(Shader.Find("Rain"));
        renderer.sharedMaterial.SetFloat("_RainSpawnHeight", 10f);
        rain.AddComponent<RainVolume>().Set("_filter", filter).Set("_renderer", renderer);

        rain.SetActive(true);
        Host.Frame();

        var mesh = filter.sharedMesh;
        // Three source vertices give three quads: 3 × 4 = 12 vertices and 3 × 6 = 18 triangle
        // indices.
        Assert.Equal(12, mesh.vertexCount);
        Assert.Equal(18, mesh.triangles.Length);
        // The source spans y 0 to 2; raising the top by the spawn height of 10 gives y 0 to 12, so
        // the centre is at 6 and the height is 12, while x and z keep their width of 2.
        Assert.Equal(new Vector3(0, 6, 0), mesh.bounds.center);
        Assert.Equal(new Vector3(2, 12, 2), mesh.bounds.size);
        Assert.True(renderer.enabled);
    }

    [Fact]
    public void HardwireStartAndCompletionReachTheScenesToggles()
    {
        var app = Boot.ToMainMenu(TestFolder.New());
        HardwireManager manager = null;
        GameObject bakeOnly = null, runtimeOnly = null;
        // The scene's objects are built in its registered callback, so they exist only once
        // Precinct is the active scene.
        Host.RegisterScene("Precinct", () =>
        {
            manager = new GameObject("Hardwire").AddComponent<HardwireManager>();
            bakeOnly = new GameObject("BakeProxy");
            runtimeOnly = new GameObject("Props");
            new GameObject("Toggles").AddComponent<ToggleObjectsForHardwire>().Set("_targets", new List<ToggleTask>
            {
                new ToggleTask { GameObject = bakeOnly, EnabledDuringHardwire = true, EnabledAtRuntime = false },
                new ToggleTask { GameObject = runtimeOnly, EnabledDuringHardwire = false, EnabledAtRuntime = true }
            });
            new GameObject("Fog").AddComponent<EnableFog>();
        });
        app.StartScene("Precinct");
        Host.RunUntil(() => SceneManager.GetActiveScene().name == "Precinct");

        // The start pass applies the hardwire-time states and turns fog off; the completion pass
        // applies the runtime states and turns fog back on.
        manager.RunStarts();
        Assert.True(bakeOnly.activeSelf);
        Assert.False(runtimeOnly.activeSelf);
        Assert.False(RenderSettings.fog);
        manager.RunCompletions();
        Assert.False(bakeOnly.activeSelf);
        Assert.True(runtimeOnly.activeSelf);
        Assert.True(RenderSettings.fog);
    }
}
