/*
 * Tests save data and the systems that read it. One test writes values and checks when
 * PlayerPrefs.json is written in the test folder and what survives a restart. Others check the
 * bridge to the rule engine and graph blackboards, and the main menu choosing Start, Continue or
 * Restart from scene-complete keys. The rest cover buttons, listeners, inventory and collectables
 * driven by saved values, the localisation table with its missing-key handling, and error logs
 * sent to analytics. MainMenu waits for the menu scene and gives its ContinueGame two scene keys
 * before each check.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NodeCanvas.Framework;
using NodeCanvas.StateMachines;
using Stubs;
using Syritro;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static ControllerDriver;

public class SaveTests
{
    private static string ActiveScene => SceneManager.GetActiveScene().name;

    /// <summary>
    /// Returns null when no file has been written, so tests can assert that nothing reached disk.
    /// </summary>
    private static string ReadFile(string folder)
    {
        var path = Path.Combine(folder, "PlayerPrefs.json");
        return File.Exists(path) ? File.ReadAllText(path) : null;
    }

    [Fact]
    public void ValuesAreFlushedOnlyWhenSavingToDiskAndSurviveARestart()
    {
        var folder = TestFolder.New();
        var save = Boot.ToMainMenu(folder).SaveData;
        save.SetBool("door_open", true);
        save.SetInt("visits", 3);
        save.SetFloat("time", 2.5f);
        save.Flush();
        // Flush without SaveToDisk writes no file, though the values can still be read back.
        Assert.Null(ReadFile(folder));
        Assert.True(save.GetBool("door_open"));
        Assert.Equal(3, save.GetInt("visits"));

        // Setting a SixDofKey writes the file at once; that file holds the owl entry under a
        // prefixed float key but not the earlier door_open value.
        Boot.SaveKey<SixDofKey>("owl_1").Set(save, true);
        var written = ReadFile(folder);
        Assert.Contains("dollysavedata_float_owl_1", written);
        Assert.DoesNotContain("door_open", written);

        // With SaveToDisk on, changing scene is expected to rewrite the file.
        save.SaveToDisk = true;
        DollyApp.Instance.StartScene(Boot.MainMenuScene);
        Assert.True(Host.RunUntil(() => ReadFile(folder) != written));
        save.SetBool("unsaved", true);
        // Reloading from disk discards the value set after the last write.
        save.ReloadFromDisk();
        Assert.False(save.GetBool("unsaved"));

        // Booting again from the same folder restores every value, and owl_1 reads back as true
        // through GetBool.
        save = Boot.ToMainMenu(folder).SaveData;
        Assert.True(save.GetBool("door_open"));
        Assert.Equal(3, save.GetInt("visits"));
        Assert.Equal(2.5f, save.GetFloat("time"));
        Assert.True(save.GetBool("owl_1"));
        Assert.Empty(Host.Exceptions);
    }

    private static SceneCompleteSaveKey SceneKey(string id, string nextScene)
    {
        var key = Boot.SaveKey<SceneCompleteSaveKey>(id);
        key.NextScene = nextScene;
        return key;
    }

    private static void Reach(string scene)
    {
        // The scene name is passed as the failure message so a timed-out wait names the scene it
        // expected.
        Assert.True(Host.RunUntil(() => ActiveScene == scene), scene);
    }

    private static Text MainMenu(out GameObject restart)
    {
        Reach(Boot.MainMenuScene);
        Host.RunSeconds(0.5f);
        var menu = Object.FindObjectOfType<ContinueGame>();
        // Two keys: street_done continues to Office and office_done to Roof.
        menu.Set("_sceneSaveKeys", new List<SceneCompleteSaveKey> { SceneKey("street_done", "Office"), SceneKey("office_done", "Roof") });
        restart = menu.transform.Find("RestartButton").gameObject;
        return menu.transform.Find("StartButton").GetComponentInChildren<Text>();
    }

    [Fact]
    public void SavedValuesReachTheRuleEngineBothWaysAndAGraphVariable()
    {
        var save = Boot.ToMainMenu(TestFolder.New()).SaveData;
        save.SetFloat("trust", 3.7f, true);
        var engine = new GameObject("Rules").AddComponent<RuleEngine>();
        engine.RulesText = new TextAsset[0];
        Host.RunFrames(2);
        save.SetInt("mood", 2);
        // Writing through the rule engine's save_data namespace with 1 shows up as a true bool in
        // save data.
        engine.SetVar("save_data", "suspect", 1f);
        Assert.True(save.GetBool("suspect"));
        engine.LogValidRules();
        // The last log line from LogValidRules lists both the value flagged at write time and the
        // one set afterwards.
        Assert.Contains("trust : 3.7", Host.Log.Last().Message);
        Assert.Contains("mood : 2", Host.Log.Last().Message);

        var owner = new GameObject("Graph").AddComponent<FSMOwner>();
        owner.gameObject.AddComponent<Blackboard>();
        var task = new GetSaveDataTask<int> { SaveDataKey = Boot.SaveKey<SaveDataKey>("trust"), SaveIndexAs = new BBParameter<int> { name = "trust" } };
        GraphHost.Run(owner, task);
        Host.RunFrames(2);
        Assert.Equal(TaskStatus.Success, GraphHost.Status(task));
        // The int task reads trust 3.7 as 4, so the value is rounded rather than truncated.
        Assert.Equal(4, owner.blackboard.GetVariable("trust").value);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void TheMainMenuContinuesFromTheFurthestCompletedScene()
    {
        var folder = TestFolder.New();
        var app = Boot.ToMainMenu(folder);
        Host.RegisterScene(Boot.FirstScene);
        var label = MainMenu(out var restart);
        // With no scene completed the button reads Start, the restart button is hidden, and the
        // click starts the first scene as a checkpoint.
        Assert.Equal("Start", label.text);
        Assert.False(restart.activeSelf);

        PointAt(label.transform.parent.gameObject);
        Click();
        Reach(Boot.FirstScene);
        Assert.True(app.Intent.GetExtra("Checkpoint", false));
        app.SaveData.SetBool("street_done", true);
        app.StartScene(Boot.MainMenuScene);
        MainMenu(out restart);

        // Booting again from the same folder after street_done was set gives Continue, which goes
        // to Office; office_done is unset, so Roof is not chosen.
        app = Boot.ToMainMenu(folder);
        Host.RegisterScene(Boot.FirstScene);
        Host.RegisterScene("Office");
        label = MainMenu(out restart);
        Assert.Equal("Continue", label.text);
        Assert.True(restart.activeSelf);
        PointAt(label.transform.parent.gameObject);
        Click();
        Reach("Office");
        Assert.True(app.Intent.GetExtra("Checkpoint", false));

        app.StartScene(Boot.MainMenuScene);
        MainMenu(out restart);
        // Restart goes back to the first scene with the Checkpoint extra false.
        PointAt(restart);
        Click();
        Reach(Boot.FirstScene);
        Assert.False(app.Intent.GetExtra("Checkpoint", false));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void SavedValuesDriveButtonsListenersInventoryAndCollectables()
    {
        var save = Boot.ToMainMenu(TestFolder.New()).SaveData;
        save.SetFloat("chapter", 2f);
        var chapter = Boot.SaveKey<SaveDataKey>("chapter");
        var enabled = new GameObject("Chapter2").AddComponent<Button>();
        // With chapter at 2, a comparison value of 1 counts as true and enables the button; the
        // inverted copy is disabled.
        enabled.gameObject.AddComponent<EnableButtonOnSaveDataTrue>().Set("_saveDataKey", chapter).Set("_comparisonValue", 1f);
        var inverted = new GameObject("Chapter3").AddComponent<Button>();
        inverted.gameObject.AddComponent<EnableButtonOnSaveDataTrue>().Set("_saveDataKey", chapter).Set("_comparisonValue", 1f).Set("_invert", true);
        var heard = new List<string>();
        // The listener's comparison value is 2, and with chapter at 2 only OnFalse fires.
        var listener = new GameObject("Listener").AddComponent<SaveDataListener>().Set("_saveDataKey", chapter).Set("_comparisonValue", 2f);
        listener.OnTrue = new UnityEngine.Events.UnityEvent();
        listener.OnFalse = new UnityEngine.Events.UnityEvent();
        listener.OnTrue.AddListener(() => heard.Add("true"));
        listener.OnFalse.AddListener(() => heard.Add("false"));
        // The demo sets each initial inventory key true in save data.
        new GameObject("Demo").AddComponent<InventoryDemo>().Set("_initialKeys", new[] { "INV_badge" });
        Host.RunFrames(3);
        Assert.True(enabled.interactable);
        Assert.False(inverted.interactable);
        Assert.Equal(new[] { "false" }, heard);
        Assert.True(save.GetBool("INV_badge"));

        var registry = new GameObject("Registry").AddComponent<InventoryRegistry>();
        registry._inventoryObjects = new[] { Host.Prefab<InventoryObject>("Badge", o => o.Key = "INV_badge") };
        // Clearing inventory data sets the registry's object keys back to false.
        registry.ClearInventoryData();
        Assert.False(save.GetBool("INV_badge"));

        var list = ScriptableObject.CreateInstance<SaveDataList>();
        list.DataKeyList.AddRange(new[] { Boot.SaveKey<SixDofKey>("owl_1"), Boot.SaveKey<SixDofKey>("owl_2") });
        var subtitles = DollyApp.Instance.Player.SubtitleManager.GetComponentInChildren<TextMeshPro>(true);
        foreach (var key in list.DataKeyList)
        {
            // The trophy flag stays false until every key in the list has been collected;
            // afterwards the subtitle reads 2/2.
            Assert.False(save.GetBool("INV_owl_trophy"));
            new GameObject("Owl").AddComponent<SixDofCollectable>().Set("_list", list).Set("_key", key).Collect();
            Host.Frame();
        }
        Assert.Equal("2/2", subtitles.text);
        Assert.True(save.GetBool("INV_owl_trophy"));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void TheTableAnswersInTheSystemLanguageAndMarksMissingKeys()
    {
        Boot.Start(TestFolder.New());
        Application.systemLanguage = SystemLanguage.French;
        var localization = SceneManager.GetActiveScene().GetRootGameObjects().Single(go => go.name == "App").GetComponentInChildren<Localization>(true);
        // Header row Key,English,French; quoted cells keep their commas, and GREETING repeats
        // greeting in capitals.
        localization.Set("_localizationAsset", new TextAsset(
            "Key,English,French\ngreeting,Hello,Bonjour\nfarewell,\"Bye, then\",\"Au revoir, alors\"\nGREETING,Hi,Salut\n" +
            "menu_subtitles_on,On,Oui\nmenu_subtitles_off,Off,Non\n"));
        Reach(Boot.MainMenuScene);
        // Keys match regardless of case, and the capitalised row that comes later wins, giving
        // Salut for "greeting".
        Assert.Equal("Salut", localization["greeting"]);
        Assert.Equal("Au revoir, alors", localization["Farewell"]);
        // A missing key comes back as "#" plus the key and sends an analytics event tagged with
        // the active scene.
        Assert.Equal("#nothing", localization["nothing"]);
        Assert.Equal(Boot.MainMenuScene, AnalyticsHost.Events.Single(e => e.Name == "syritro_loc_nothing")["scene"]);

        var label = new GameObject("Label");
        label.SetActive(false);
        label.AddComponent<TextMeshPro>();
        label.AddComponent<TextLocalizer>().Set("_dialogKey", "farewell");
        // The localiser sets the text when its object is activated.
        label.SetActive(true);
        Assert.Equal("Au revoir, alors", label.GetComponent<TextMeshPro>().text);

        Host.RunSeconds(0.5f);
        var subtitles = Object.FindObjectOfType<UserSettings>().transform.Find("SubtitlesButton");
        Assert.Equal("Oui", subtitles.GetComponentInChildren<Text>().text);
        PointAt(subtitles.gameObject);
        Click();
        // After the click the label shows the French "off" text, while ShowSubtitles is true and
        // stored as 1 in PlayerPrefs.
        Assert.Equal("Non", subtitles.GetComponentInChildren<Text>().text);
        Assert.True(UserSettings.ShowSubtitles);
        Assert.Equal(1, PlayerPrefs.GetInt("UserSettings_ShowSubtitles"));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void ErrorLinesAndTheActiveSceneReachAnalytics()
    {
        Boot.ToMainMenu(TestFolder.New());
        // Boot sends an analytics init event, and the active scene becomes the current screen.
        Assert.Contains(AnalyticsHost.Events, e => e.Name == "syritro_analytics_init");
        Assert.Equal(Boot.MainMenuScene, AnalyticsHost.CurrentScreen);

        Log.Info("Analytics", "fine");
        // Only the error line is sent. The formatted text is 151 characters, split into
        // 100-character fields: 100 x's, then 50 x's and "!", then an empty third field.
        Log.Error("Analytics", "{0}!", new string('x', 150));
        var sent = AnalyticsHost.Events.Where(e => e["syritro_tag"] == "Analytics").ToList();
        Assert.NotEmpty(sent);
        Assert.All(sent, e => Assert.Equal("syritro_Error", e.Name));
        Assert.Equal(new string('x', 100), sent[0]["syritro_message"]);
        Assert.Equal(new string('x', 50) + "!", sent[0]["syritro_message2"]);
        Assert.Equal("", sent[0]["syritro_message3"]);
    }
}
