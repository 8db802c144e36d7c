/*
 * Creates one child TimeLineController per timeline started, merges the optional single character
 * into its bindings, and keeps the controller listed until its end callback removes and destroys
 * it. The three public entry points differ only in which optional arguments they fill.
 */
using Syritro.Playables;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

// The class that manages all of the active timelines,
// It instantiates a TimeLineController to manage the timelines plus all necessary character setup and teardown
public class TimeLineManager : MonoBehaviour {
  private List<TimeLineController> controllers = new List<TimeLineController>();
  
  /// <summary>
  /// A destroyed controller compares equal to null under Unity's object equality, so this returns
  /// false once TimeLineEnded has destroyed it.
  /// </summary>
  public bool IsTimelineRunning(TimeLineController controller) {
    return controller != null;
  }

  public TimeLineController ActivateTimeLineAdvanced2(TimelineAsset timeLine, bool autoRestore, GameObject SingleChar, int SingleCharPostureIndex, TimeLineController.ExtendedTLBinding[] bindings, float easeInTime, float easeOutTime, RuntimeAnimatorController destAnimCtrl, int SingleCharDestPostureIndex = -1) {
    GameObject newObject = new GameObject();
    newObject.name = "TimeLineController";
    newObject.transform.parent = transform;
    var controller = newObject.AddComponent<TimeLineController>();
    var compiledBindings = new List<TimeLineController.ExtendedTLBinding>();
    // Add the single char as a binding if it exists
    if (SingleChar)
    {
      var binding = new TimeLineController.ExtendedTLBinding();
      binding.Obj = SingleChar;
      binding.postureIndex = SingleCharPostureIndex;
      binding.destAnimCtrl = destAnimCtrl;
      // The default of -1 makes the controller fall back to the start posture when restoring.
      binding.destPostureIndex = SingleCharDestPostureIndex;
      compiledBindings.Add(binding);
    }
    // A null bindings array throws ArgumentNullException here.
    compiledBindings.AddRange(bindings);

    controller.ActivateTimeLine(timeLine, autoRestore, compiledBindings.ToArray(), easeInTime, easeOutTime, destAnimCtrl);
    // Set after activation; when the controller finishes it calls back here to be removed and
    // destroyed.
    controller.TimeLineEnded = TimeLineEnded;
    controllers.Add(controller);
    return controller;
  }

  public TimeLineController ActivateTimeLineAdvanced(TimelineAsset timeLine, bool autoRestore, GameObject SingleChar, int SingleCharPostureIndex, TimeLineController.ExtendedTLBinding[] bindings, float easeInTime, float easeOutTime, RuntimeAnimatorController destAnimCtrl = null) {
    return ActivateTimeLineAdvanced2(timeLine, autoRestore, SingleChar, SingleCharPostureIndex, bindings, easeInTime, easeOutTime, destAnimCtrl);
  }

  /// <summary>
  /// Same as ActivateTimeLineAdvanced, but with no destination animator controller and without
  /// returning the controller.
  /// </summary>
  public void ActivateTimeLine(TimelineAsset timeLine, bool autoRestore, GameObject SingleChar, int SingleCharPostureIndex, TimeLineController.ExtendedTLBinding[] bindings, float easeInTime, float easeOutTime) {
    ActivateTimeLineAdvanced2(timeLine, autoRestore, SingleChar, SingleCharPostureIndex, bindings, easeInTime, easeOutTime, null);
  }

  private void TimeLineEnded(TimeLineController controller) {
    // Destroy the timeline's controller
    controllers.Remove(controller);
    Destroy(controller.gameObject);
  }
}
