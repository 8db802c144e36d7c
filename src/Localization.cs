/*
 * Loads a CSV of localized strings on a background worker and serves them by key through an
 * indexer. The first column holds the key, and the column whose header matches the system language
 * holds the text. IsReady lets other scripts wait until loading has finished. TextLocalizer writes
 * a keyed string into a UI Text or TextMeshPro on the same object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Firebase.Analytics;
using Syritro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Localization : MonoBehaviour, IAppRunRoutineOnStart {
    private const string MissingTextFormat = "#{0}";

    [SerializeField] private TextAsset _localizationAsset;

    public bool GetIsReady { get; private set; }

    /// <summary>
    /// A null or empty key is returned unchanged. Any other missing key is logged as an analytics
    /// event in play mode and returned as "#" plus the key; for example, "menu_start" gives
    /// "#menu_start".
    /// </summary>
    public string this[string key] {
        get {
            string text;
            if (string.IsNullOrEmpty(key)) {
                return key;
            }
            else if (_keyToTextDict.TryGetValue(key, out text)) {
                return text;
            }
            else if (!GetIsReady) {
                Log.Error(Tag.App, "key \"{0}\" requested before localization was read", key);
            }

            if (Application.isPlaying) {
                using (var paramScene = new Parameter("scene", SceneManager.GetActiveScene().name)) {
                    FirebaseAnalytics.LogEvent(FirebaseErrorLogger.BuildEventName($"loc_{key}"), paramScene);
                }
            }

            return string.Format(MissingTextFormat, key);
        }
    }

    /// <summary>
    /// Lookups ignore case under the invariant culture, so "Key" and "KEY" find the same entry.
    /// </summary>
    private readonly Dictionary<string, string> _keyToTextDict = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

    public static IEnumerator IsReady() {
        yield return Syritro.App.IsReady();

        while (!App_Base<DollyApp>.Instance.Localization.GetIsReady) {
            yield return null;
        }
    }

    public IEnumerator AfterAppStart() {
        // Read localization in separate thread.
        var loadLanguageAction = new Action<string, string>(LoadLanguage);
        string locsContent = System.Text.Encoding.Default.GetString(_localizationAsset.bytes);
        // The UnityEngine.SystemLanguage enum name, such as "French", must match a column header
        // exactly.
        var result = loadLanguageAction.BeginInvoke(Application.systemLanguage.ToString(), locsContent, null, this);

        while (!result.IsCompleted) {
            yield return null;
        }

        // EndInvoke rethrows any exception raised by LoadLanguage, and in that case GetIsReady
        // stays false.
        loadLanguageAction.EndInvoke(result);

        GetIsReady = true;
    }

    private void LoadLanguage(string language, string csvText) {
        using (var csvReader = new CsvHelper.CsvReader(new System.IO.StringReader(csvText))) {
            csvReader.ReadHeader();

            // Falls back to the "English" column when the language column is missing. When a key
            // repeats, the later row overwrites the earlier one.
            if (!csvReader.FieldHeaders.Contains(language)) {
                language = "English";
            }

            while (csvReader.Read()) {
                _keyToTextDict[csvReader[0]] = csvReader.GetField(language);
            }
        }
    }
}

public class TextLocalizer : MonoBehaviour {
    [SerializeField] private string _dialogKey;

    /// <summary>
    /// Sets the text right away when localization is already loaded, then disables the component so
    /// that Start does not run.
    /// </summary>
    private void Awake() {
        if (enabled && App_Base<DollyApp>.Instance && App_Base<DollyApp>.Instance.Localization.GetIsReady) {
            SetText();
            enabled = false;
        }
    }

    private IEnumerator Start() {
        yield return Localization.IsReady();

        SetText();
    }

    private void SetText() {
        var text = GetComponent<UnityEngine.UI.Text>();
        if (text != null) {
            text.text = App_Base<DollyApp>.Instance.Localization[_dialogKey];
        }

        var tmPro = GetComponent<TMPro.TextMeshPro>();
        if (tmPro != null) {
            tmPro.text = App_Base<DollyApp>.Instance.Localization[_dialogKey];
        }
    }
}
