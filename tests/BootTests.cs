/*
 * Boots the app to the main menu in a fresh test folder and checks what the rest of the game
 * depends on. It expects one persistent app and player, the selection tool and its laser as the
 * current pointer, and localization that is ready. Scene changes go through the load screen and a
 * back stack that ends in a quit request. Callers such as SceneSelector and Credits act through
 * the app, a second app removes itself, and permissions are requested only when not yet granted.
 */
using System.Linq;
using Stubs;
using Syritro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BootTests
{
    private static string ActiveScene => SceneManager.GetActiveScene().name;

    [Fact]
    public void BootReachesTheMainMenuWithPlayerToolAndLocalization()
    {
        var app = Boot.ToMainMenu(TestFolder.New());

        Assert.Same(app, App.Instance);
        Assert.Equal(Boot.MainMenuScene, ActiveScene);
        Assert.NotNull(app.Player);
        // The player is expected in Unity's DontDestroyOnLoad scene, so the scene changes in later
        // tests leave it in place.
        Assert.Equal("DontDestroyOnLoad", app.Player.gameObject.scene.name);
        var tool = app.ToolStack.GetCurrentTool();
        Assert.Same(app.ToolStack.SelectionTool, tool);
        Assert.True(tool.enabled);
        // The tool's controller model must hang under the player's controller transform, and its
        // laser must be the pointer the input module reports.
        Assert.Same(app.Player.GvrController.transform, tool.ControllerInstance.transform.parent);
        Assert.Same(tool.LaserPointerInstance, DollyGvrPointerInputModule.Pointer);
        Assert.True(app.Localization.GetIsReady);
        Assert.Equal("Start", app.Localization["MENU_START"]);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void ScenesRouteThroughTheLoadScreenAndTheBackStack()
    {
        var app = Boot.ToMainMenu(TestFolder.New());
        Host.RegisterScene("Street");
        Host.RegisterScene("Office");
        Host.RegisterScene("OfficeHardwired");
        Host.RegisterScene("Inventory");
        // Records every scene load in order, so the test can see that each full scene change
        // passes through LoadScreen first.
        var loads = new System.Collections.Generic.List<string>();
        SceneManager.sceneLoaded += (scene, mode) => loads.Add(scene.name);

        app.StartScene("Street");
        Host.RunUntil(() => ActiveScene == "Street");
        app.StartScene("Office");
        // Asking for Office is expected to end in OfficeHardwired, which is registered alongside
        // it.
        Host.RunUntil(() => ActiveScene == "OfficeHardwired");
        Assert.Equal(new[] { "LoadScreen", "Street", "LoadScreen", "OfficeHardwired" }, loads);

        app.OpenOverlay("Inventory");
        Host.RunFrames(3);
        Assert.True(SceneManager.GetSceneByName("Inventory").isLoaded);
        // Opening an overlay that is already open is expected to throw rather than load a second
        // copy.
        Assert.Throws<System.InvalidOperationException>(() => app.OpenOverlay("Inventory"));

        app.GoBack();
        Host.RunFrames(3);
        Assert.False(SceneManager.GetSceneByName("Inventory").isLoaded);
        Assert.Equal("OfficeHardwired", ActiveScene);
        Host.RegisterScene("Map");
        Host.RegisterScene("MapHardwired");
        // As with Office, the Map overlay is expected to resolve to MapHardwired, and closing it
        // keeps OfficeHardwired active.
        app.OpenOverlay("Map");
        Host.RunFrames(3);
        Assert.True(SceneManager.GetSceneByName("MapHardwired").isLoaded);
        app.GoBack();
        Host.RunFrames(3);
        Assert.False(SceneManager.GetSceneByName("MapHardwired").isLoaded);
        Assert.Equal("OfficeHardwired", ActiveScene);

        // Going back from OfficeHardwired is a full scene change, so the test waits on the active
        // scene rather than a fixed number of frames.
        app.GoBack();
        Host.RunUntil(() => ActiveScene == "Street");
        app.StartScene("Office");
        Host.RunUntil(() => ActiveScene == "OfficeHardwired");
        app.GoBack();
        Host.RunUntil(() => ActiveScene == "Street");
        app.GoBack();
        Host.RunUntil(() => ActiveScene == Boot.MainMenuScene);
        // Back from the main menu, with nothing left on the stack, is the only step expected to
        // request quitting.
        Assert.False(Host.QuitRequested);
        app.GoBack();
        Host.RunFrames(3);
        Assert.True(Host.QuitRequested);
    }

    [Fact]
    public void CallersRouteThroughTheApp()
    {
        var app = Boot.ToMainMenu(TestFolder.New());
        Host.RegisterScene("Street");
        new GameObject("Selector").AddComponent<SceneSelector>().GoToScene("Street");
        Host.RunUntil(() => ActiveScene == "Street");

        var credits = new GameObject("Credits").AddComponent<Credits>();
        credits.MainMenuScene = Boot.MainMenuScene;
        // Holding the app button while Credits exists takes the app back to the main menu. The
        // button is released afterwards so later frames don't read it as held.
        GvrHost.AppButton = true;
        Host.RunUntil(() => ActiveScene == Boot.MainMenuScene);
        GvrHost.AppButton = false;
        Assert.Equal(Boot.MainMenuScene, app.Intent.SceneName);
    }

    [Fact]
    public void ASecondAppDestroysItself()
    {
        var app = Boot.ToMainMenu(TestFolder.New());
        var second = Object.Instantiate(app.gameObject);
        Host.Frame();

        // Uses Unity's overloaded ==, which is true for a destroyed object, unlike Assert.Null on
        // the reference.
        Assert.True(second == null);
        Assert.Same(app, App.Instance);
        Assert.Single(Object.FindObjectsOfType<DollyApp>());
    }

    [Fact]
    public void PermissionsAreAskedForOnlyWhenMissing()
    {
        var app = Boot.ToMainMenu(TestFolder.New());
        // Storage is granted up front, so only the microphone check should produce a request, and
        // that request holds just RECORD_AUDIO.
        GvrHost.GrantedPermissions.Add("android.permission.READ_EXTERNAL_STORAGE");
        app.Permissions.CheckStoragePermission();
        Assert.Empty(GvrHost.PermissionRequests);
        app.Permissions.CheckMicPermission();
        Assert.Equal(new[] { "android.permission.RECORD_AUDIO" }, GvrHost.PermissionRequests.Single());

        // The debug flag is off only while AddComponent runs. Awake and OnEnable run during that
        // call on an active object, so DisableForRelease has to act then for the object to end up
        // inactive.
        Debug.isDebugBuild = false;
        var hidden = new GameObject("DebugOnly");
        hidden.AddComponent<DisableForRelease>();
        Debug.isDebugBuild = true;
        Assert.False(hidden.activeSelf);
    }
}
