using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Syritro {
	/// <summary>
	/// Acts as a signletone persistent component for routing common logic
	/// The App asset should be built externally, instantiated at runtime, and configured with project preferences
	/// The App initializes the logging system and routes scene transitions.
	/// The App exposes its logic to scene using message routing, so add behavior by using puid scripts using
	/// 	static methods to access the app instance:
	/// 	App.StartScene(...)
	/// 	App.GoBack();
	/// 	App.OpenOverlay(...)
	/// </summary>
	public abstract class App : MonoBehaviour {
		/// <summary>
		/// The Singleton apps live at most one per project
		/// Use in-game static methods sparingly, generally indicating
		/// a problem with the app cycle or overloading heirarchy
		/// </summary>
		public static App Instance { get; private set; }
		/// <summary>
		/// The app contains app-level project preferences.
		/// </summary>
		public Preferences Preferences;
		/// <summary>
		/// The current Routing context stored by App
		/// </summary>
		public Intent Intent { get; private set; }

		/// <summary>
		/// The name of the currently open overlay scene, if any
		/// </summary>
		private string _currentOverlay = null;

		/// <summary>
		/// Logging tag used by the App
		/// </summary>
		protected const string _appTag = "App";
		/// <summary>
		/// Format of the name of a scene's hardwired variant
		/// </summary>
		private const string _hardwireFormat = "{0}Hardwired";
		/// <summary>
		/// True when the App has finished running the initial scene-start coroutines
		/// </summary>
		private bool _hasFinishedStartRoutines = false;

		/// <summary>
		/// The stack of loosely-typed references to which Scenes should be loaded
		/// upon exiting each level. Popping off the top scene will pass control to
		/// the scene lower on the stack.
		/// </summary>
		private readonly Stack<Intent> _backStack = new Stack<Intent>();
		/// <summary>
		/// Used to suppress invalid scene transition warnings when
		/// the App is doing legitimate work
		/// </summary>
		private bool _listeningForInvalidSceneChange = true;

		public event Action DuringSceneTransition = delegate {};

		/// <summary>
		/// The result of this loop will be true when the Instance of the App is available
		/// at runtime. Wrap your script in this method if you want to run setup in Start/Awake.
		/// 
		/// public MyScript : MonoBehaviour {
		///     IEnumeratorStart() { yield return App.IsReady(); Debug.Log(App.Instance);}
		/// }
		/// </summary>
		public static IEnumerator IsReady() { while (Instance == null) { yield return null; } }
		/// <summary>
		/// The result of this loop will be AFTER the App has completed all existing Start() and Awake()
		/// routines. At this point you can safely scan for predecessors as all other services will be
		/// active in the current scene.
		/// 
		/// public MyScript : MonoBehaviour {
		///     IEnumerator Start() { yield return App.IsDoneStartingChildren(); Debug.Log("pew!");}
		/// }
		/// </summary>
		public static IEnumerator IsDoneStartingChildren() { while (Instance == null) { yield return null; } while (!Instance._hasFinishedStartRoutines) { yield return null; } }

		/// <summary>
		/// Destroys an app instance if one already exists, offers message ("AppAwake") BEFORE start is called
		/// (Allows instance preload)
		/// </summary>
		private void Awake() {
			// Only the first App to awake becomes Instance; a duplicate arriving with a later
			// scene load destroys its whole GameObject.
			if (Instance == null) {
				Init();
			}
			else {
				Destroy(gameObject);
			}
		}
		/// <summary>
		/// Initializes a valid app instance
		/// </summary>
		private void Init() {
			// Instance is set before preferences load so that AppAwake receivers and IsReady
			// waiters see it right away.
			Instance = this;
			DontDestroyOnLoad(gameObject);
			// Runtime preferences must be instantiated before GetPreference is called below.
			Preferences.InstantiateRuntimePrefs();

			{
				AppPreferences preferences = Preferences.GetPreference<AppPreferences>();
				Log.AssertNotNull(preferences, "App requires properly configured preferences");
				Log.EnableTags(preferences.LogTags);
				Log.SetLogLevel(preferences.LogLevel);
			}

			Log.Info(_appTag, "Broadcasting AppAwake to any receivers");
			// Runs during Awake, so receivers get AppAwake before any Start on this object's
			// children.
			BroadcastMessage("AppAwake", SendMessageOptions.DontRequireReceiver);
		}

		/// <summary>
		/// Tells all startable children of App to start, then starts App if not launched from build settings starting scene
		/// </summary>
		private IEnumerator Start() {
			// Subscribed in Start rather than Awake, so scene changes before the first frame are
			// not reported.
			SceneManager.activeSceneChanged += InvalidSceneTransitionListener;

			Log.Info(_appTag, "About to start running coroutines at {0}", Time.time);
			// All child routines start at once and are then awaited in order, so they run
			// concurrently and the total wait is roughly that of the slowest one.
			IAppRunRoutineOnStart[] runners = gameObject.GetComponentsInChildren<IAppRunRoutineOnStart>();
			var routines = new List<Coroutine>(runners.Length);
			for (int i = 0; i < runners.Length; i++) {
				routines.Add(StartCoroutine(runners[i].AfterAppStart()));
			}
			for (int i = 0; i < routines.Count; i++) {
				Log.Info(_appTag, "Yielding to coroutine {1} at {0}", Time.time, runners[i]);
				yield return routines[i];
			}
			_hasFinishedStartRoutines = true;
			Log.Info(_appTag, "Finished yielding at {0}", Time.time);

			var activeScene = SceneManager.GetActiveScene();
			// Build index 0 means the App's own scene was launched first, so it routes on to
			// MainScene; otherwise the already-open scene becomes the current intent and the
			// bottom of the back stack.
			if (activeScene.buildIndex == 0) {
				// The App is a functional Main scene. Transition like normal.
				yield return StartCoroutine(StartSceneRoutine(Preferences.GetPreference<AppPreferences>().MainScene, true));
			}
			else {
				// The App is part of a functional Main scene. Set the current intent to the main scene
				Intent = activeScene.name;
				_backStack.Push(Intent);
			}
		}

		/// <summary>
		/// Makes sure unsubscribe to debug event path so the App instance does not leak
		/// </summary>
		private void OnDestroy() {
			// A duplicate destroyed in Awake must not clear the real Instance.
			if (Instance == this) {
				Instance = null;
			}
			SceneManager.activeSceneChanged -= InvalidSceneTransitionListener;
		}
		private void InvalidSceneTransitionListener(Scene oldScene, Scene newScene) {
			// Transitions made by the App clear this flag, so only scene changes started elsewhere
			// log a warning.
			if (_listeningForInvalidSceneChange) {
				Log.Warn(_appTag, "Invalid scene transition outside of App for scenes {0} and {1}", oldScene.name, newScene.name);
			}
		}

		public Coroutine StartScene(Intent intent, bool addToBackStack = true, bool isAdditive = false) {
			// Calls made on a non-singleton App are forwarded with all their arguments.
			if (this != Instance) { return Instance.StartScene(intent, addToBackStack, isAdditive); }

			// A non-additive load replaces any open overlay, so its record is cleared here.
			if (!isAdditive) { _currentOverlay = null; }
			return StartCoroutine(StartSceneRoutine(intent, addToBackStack, isAdditive));
		}

		public Coroutine OpenOverlay(string overlayName) {
			// Don't open an overlay if one already exists
			Log.Assert(_currentOverlay == null, "Attempt to open second overlay when one exists. Unsupported.");

			// The scene recorded is the one StartSceneRoutine loads, the hardwired variant if it is in the build.
			var hwSceneName = string.Format(_hardwireFormat, overlayName);
			_currentOverlay = Application.CanStreamedLevelBeLoaded(hwSceneName) ? hwSceneName : overlayName;
			return StartCoroutine(StartSceneRoutine(overlayName, false, true));
		}

		/// <summary>
		/// A scene named "&lt;name&gt;Hardwired", such as "MainMenuHardwired", is loaded instead of
		/// "&lt;name&gt;" whenever it is in the build.
		/// </summary>
		private IEnumerator StartSceneRoutine(Intent intent, bool addToBackStack = true, bool additive = false) {
			var hwSceneName = string.Format(_hardwireFormat, intent.SceneName);
			var sceneToLoad = Application.CanStreamedLevelBeLoaded(hwSceneName) ? hwSceneName : intent.SceneName;
			Log.Assert(Application.CanStreamedLevelBeLoaded(sceneToLoad), "Unable to load scene '{0}'", sceneToLoad);

			// The intent being left is pushed, not the new one; on the very first transition
			// Intent is null and nothing is pushed, nor is an intent already on top (where GoBack
			// or a start outside build index 0 left it).
			if (addToBackStack && Intent != null && (_backStack.Count == 0 || _backStack.Peek() != Intent)) { _backStack.Push(Intent); }

			_listeningForInvalidSceneChange = false;
			var appPrefs = Preferences.GetPreference<AppPreferences>();
			if (!additive) {
				// Intent is updated only for full loads; overlays leave Intent and the back stack
				// untouched.
				Intent = intent;
				// Passing through the low-memory LoadScene first lets the old scene be released
				// before the large target loads.
				yield return SceneManager.LoadSceneAsync(appPrefs.LoadScene);
				DuringSceneTransition();
				if (appPrefs.ClearMemoryOnSceneTransitions) {
					// Yields between the unload and GC.Collect give each step a frame to complete.
					Resources.UnloadUnusedAssets();
					yield return null;
					GC.Collect();
					yield return null;
				}
			}

			Log.Info(_appTag, "Loading into scene '{0}'", sceneToLoad);
			yield return SceneManager.LoadSceneAsync(sceneToLoad, additive ? LoadSceneMode.Additive : LoadSceneMode.Single);
			// Waits one extra frame so the activeSceneChanged event from this load fires while the
			// warning is still suppressed.
			yield return null;
			_listeningForInvalidSceneChange = true;
		}

		public Coroutine GoBack() {
			return StartCoroutine(GoBackInternal());
		}

		private IEnumerator GoBackInternal() {
			// While an overlay is open, back closes only the overlay and leaves the stack
			// untouched.
			if (_currentOverlay != null) {
				var overlayToRemove = _currentOverlay;
				_currentOverlay = null;
				_listeningForInvalidSceneChange = false;
				yield return SceneManager.UnloadSceneAsync(overlayToRemove);
				yield return null;
				_listeningForInvalidSceneChange = true;
				yield break;
			}

			// If goback was launched from that scene, remove it from the stack to prevent a recurrent loop
			if (_backStack.Count > 0 && Intent == _backStack.Peek()) {
				_backStack.Pop();
			}

			// An empty stack means there is nowhere to return to, so the app quits.
			if (_backStack.Count == 0) {
				Application.Quit();
				yield break;
			}
			// The target stays on the stack (false means no push), so the next GoBack pops it
			// through the check above.
			yield return StartCoroutine(StartSceneRoutine(_backStack.Peek(), false));
		}
	}
}
