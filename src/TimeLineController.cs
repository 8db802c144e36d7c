using Syritro.Playables;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

// This class is attached to every single timeline that is used in the game
public class TimeLineController : MonoBehaviour {
  /// <summary>
  /// One entry per output track, matched to tracks by index; postureIndex and destPostureIndex use
  /// -1 for "leave unchanged".
  /// </summary>
  public class ExtendedTLBinding {
    public GameObject Obj;
    public int postureIndex;
    public RuntimeAnimatorController destAnimCtrl;
    public int destPostureIndex;
  };

  /// <summary>
  /// Per-character state captured at activation so the character can be handed back to its own
  /// animator, behaviour and root motion once the timeline ends.
  /// </summary>
  public class ActorInfo {
    public CharController Controller;
    public int TimeLinePosture;
    public int TimeLineDestPosture;
    /// <summary>
    /// The end clip's original blend-out length; restoration starts this many seconds before the
    /// timeline ends and the value is written back to the clip.
    /// </summary>
    public double RestoreTime;
    public TimelineClip EndClip;
    public bool UseBehaviour;
    public bool UseRootMotion;
    public RuntimeAnimatorController destAnimCtrl;
  }
  private List<ActorInfo> _actors = new List<ActorInfo>();
  private float _prepareTimeStart;

  public Action<TimeLineController> TimeLineEnded;

  private TimelineAsset _timeline;
  private bool _autoRestore;
  private float _easeInTime;
  private float _easeOutTime;

  private PlayableDirector _director;

  /// <summary>
  /// Takes the last clip in GetClips order as the end clip; throws if the track has no clips.
  /// </summary>
  private TimelineClip GetTrackEndClip(AnimationTrack animTrack) {
    List<TimelineClip> clips = new List<TimelineClip>(animTrack.GetClips());
    return clips[clips.Count - 1];
  }

  private double GetClipkBlendOut(TimelineClip clip) {
    return clip == null ? 0.0d : clip.mixOutDuration;
  }

  /// <summary>
  /// Writes to blendOutDuration when the clip has a blend-out, otherwise to the ease-out.
  /// </summary>
  private void SetClipkBlendOut(TimelineClip clip, double duration) {
    if (clip != null)
    {
      if (clip.hasBlendOut) {
        clip.blendOutDuration = duration;
      }
      else {
        clip.easeOutDuration = duration;
      }
    }
  }

  // Called on timeline activation, prepares the characters for playing cutscenes
  public void ActivateTimeLine(TimelineAsset timeLine, bool autoRestore, ExtendedTLBinding[] bindings, float easeInTime, float easeOutTime, RuntimeAnimatorController destAnimCtrl) {
    _autoRestore = autoRestore;
    _easeInTime = easeInTime;
    _easeOutTime = easeOutTime;
    // Each activation adds its own director, so the controller object is meant to serve one
    // timeline.
    _director = gameObject.AddComponent<PlayableDirector>();
    // Works on a copy so that zeroing clip blend-outs never changes the shared asset; the copy is
    // destroyed in OnDestroy.
    _timeline = Instantiate(timeLine) as TimelineAsset;
    _director.playableAsset = _timeline;
    
    List<TrackAsset> trackAssets = new List<TrackAsset>(_timeline.GetOutputTracks());
    var trackCount = trackAssets.Count;

    // Initalize the actors
    for (var i = 0; i < bindings.Length; i++) {
      var i_Obj = bindings[i].Obj;
      if (i_Obj != null) {
        var i_charController = i_Obj.GetComponent<CharController>();
        // Binding i goes to output track i; bindings beyond the track count are ignored.
        if (i < trackCount) {
          var i_track = trackAssets[i];
          if ((i_track is AnimationTrack) && i_charController) {
            var i_actor = new ActorInfo();
            i_actor.destAnimCtrl = bindings[i].destAnimCtrl;
            i_actor.EndClip = GetTrackEndClip((i_track as AnimationTrack));
            i_actor.RestoreTime = GetClipkBlendOut(i_actor.EndClip);
            // Zeroes the end clip's blend-out so the timeline holds the pose while the character's
            // own controller takes over for the last RestoreTime seconds.
            SetClipkBlendOut(i_actor.EndClip, 0.0f);
            i_actor.Controller = i_charController;
            i_actor.TimeLinePosture = bindings[i].postureIndex;
            i_actor.TimeLineDestPosture = bindings[i].destPostureIndex;
            CharacterBehaviour behaviour = i_charController.GetComponent<CharacterBehaviour>();
            i_actor.UseBehaviour = behaviour != null && behaviour.BehaviorActive;
            var animator = i_charController.GetComponent<Animator>();
            i_actor.UseRootMotion = (animator != null && animator.applyRootMotion);
            // Keeps the character animating while off screen so the cutscene stays in sync.
            animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            _actors.Add(i_actor);
          }
        }
      }
    }

    // Set all of the characters in the cutscene to the proper binding overrides
    int n = 0;
    foreach (var track in trackAssets) {
      // Objects go to tracks by index; once the bindings run out, the remaining tracks stay
      // unbound.
      GameObject trackAnim_obj = (n >= bindings.Length ? null : bindings[n].Obj);
      Component tgt = null;
      if (track is FaceFxTrack && trackAnim_obj)
      {
        // Special case: for FaceFx track, set 'facefx' as the target so it can control the head properly
        tgt = bindings[n].Obj.GetComponent<CharacterFaceFx>();
      }
      trackAnim_obj = (n >= bindings.Length ? null : bindings[n].Obj);
      if (trackAnim_obj) {
        // A FaceFx track is bound to the CharacterFaceFx component, because its TrackBindingType
        // asks for that type; every other track is bound to the GameObject.
        _director.SetGenericBinding(track, tgt != null ? (UnityEngine.Object)tgt : (UnityEngine.Object)trackAnim_obj);
        if (track is AnimationTrack) {
          var trackAnim_animTrack = track as AnimationTrack;
          // Seems to be a bug in unity regarding retimed assets
          trackAnim_obj.transform.position = trackAnim_animTrack.position;
          trackAnim_obj.transform.rotation = trackAnim_animTrack.rotation;
        }
      }
      n++;
    }

    foreach (var actor in _actors) {
      var characterBehaviour = actor.Controller.GetComponent<CharacterBehaviour>();
      if (characterBehaviour) {
        // Turn off "behaviour" controller
        characterBehaviour.ActivateBehavior(false);
      }
      actor.Controller.UseLookIKCounter = false;
      actor.Controller.HeadLookSpeed = 1.2f;
      if (actor.Controller.IsCulled) {
        actor.Controller.ResetLookIK();
      }
    }
    // Marks the start of preparation; InitiateActors measures the total wait from here.
    _prepareTimeStart = Time.time;
    StartCoroutine(InitiateActors());
  }

  /// <summary>
  /// The clip blend-outs live on the instantiated copy, but they are put back before the copy is
  /// destroyed so no actor is left with a zero blend-out.
  /// </summary>
  void OnDestroy() {
    // In case we destory the timeline controller, we should restore the Block Blending property for all timelines (instead of only stashing it when starting timeline in restore mode)
    foreach (var actor in _actors) {
      if (actor.EndClip != null) {
        SetClipkBlendOut(actor.EndClip, actor.RestoreTime);
      }
    }
    Destroy(_timeline);
  }

  private bool ActorsLookIK() {
    bool running = false;
    foreach (var actor in _actors) {
      if (actor.Controller.LookIKrunning) {
        running = true;
        break;
      }
    }
    return running;
  }

  private bool ActorsBusy() {
    bool busy = false;
    foreach (var actor in _actors) {
      if (actor.Controller.IsBehaviorBusy) {
        busy = true;
        break;
      }
    }
    return busy;
  }

  /// <summary>
  /// Three waits in order: any behaviour still running, the posture change it sets off, and the
  /// look IK settling. Only then is each actor prepared and the director played.
  /// </summary>
  IEnumerator InitiateActors() {
    // If our actors are busy, wait until theyre done before playing the cutscene
    bool isBusy = ActorsBusy();
    while (isBusy) {
      isBusy = ActorsBusy();
      if (isBusy) {
        yield return null;
      }
    }

    float postureStart = Time.time;
    foreach (var actor in _actors) {
      if (actor.TimeLinePosture != -1) {
        actor.Controller.SetPostureIndex(actor.TimeLinePosture);
      }
    }
    isBusy = ActorsBusy();
    // The busy check and its wait come one frame after SetPostureIndex, so the posture change can
    // set the busy flag first.
    while (isBusy) {
      isBusy = ActorsBusy();
      yield return null;
    }

    float lookIkStart = Time.time;
    while (ActorsLookIK()) {
      yield return null;
    }

    foreach (var actor in _actors) {
      actor.Controller.PrepareTimeLine();
    }
    float timeSpent = Time.time - _prepareTimeStart;

    _director.Play();
    StartCoroutine(AwaitEaseIn());
  }

  /// <summary>
  /// The animator controllers are switched off only after the ease-in, so the timeline blends in
  /// over the character's live animation.
  /// </summary>
  IEnumerator AwaitEaseIn() {
    yield return new WaitUntil(() => { return _director.time > _easeInTime; });
    foreach (var actor in _actors) {
      actor.Controller.DeactivateAnimatorController();
    }
    StartCoroutine(AwaitTimeLineEnd());
  }

  IEnumerator AwaitTimeLineEnd() {
    // Waits until the director is actually playing. Otherwise the state check below would restore
    // every actor at once.
    yield return new WaitUntil(() => { return _director.state == PlayState.Playing; });
    if (_autoRestore) {
      // Blend all actors back from timeline end to idle
      List<int> unrestoredActors = new List<int>();
      for (int i = 0; i < _actors.Count; i++) {
        unrestoredActors.Add(i);
      }
      
      while (unrestoredActors.Count > 0) {
        for (int i = 0; i < unrestoredActors.Count; i++) {
          var actor = _actors[unrestoredActors[i]];
          // An actor is restored once the time left is at most its RestoreTime, or when playback
          // stops early. An actor with RestoreTime 0 waits for the end. Example: duration 10 s
          // and RestoreTime 0.5 s means the restore starts after 9.5 s.
          if (_director.duration - _director.time <= actor.RestoreTime || _director.state != PlayState.Playing) {
            if (actor.destAnimCtrl) {
              actor.Controller.SetAnimatorController(actor.destAnimCtrl);
            }
            else {
              actor.Controller.RestoreAnimatorController();
            }
            SetClipkBlendOut(actor.EndClip, actor.RestoreTime);
            // With no destination posture (-1), the actor goes back to the posture it had in the
            // timeline.
            int destPosture = actor.TimeLineDestPosture == -1 ? actor.TimeLinePosture : actor.TimeLineDestPosture;
            if (destPosture != -1) {
              actor.Controller.EnforcePostureIndex(destPosture);
            }
            actor.Controller.UseLookIKCounter = true;
            // Steps back one index after the removal so the next entry is not skipped.
            unrestoredActors.RemoveAt(i);
            i--;
          }
        }
        yield return null;
      }
    }

    // Wait until the timeline is done playing
    bool IsPlaying = true;
    while (IsPlaying) {
      IsPlaying = _director.state == PlayState.Playing && _director.time < _director.duration;
      yield return null;
    }

    // If were restoring the state back again, turn the behaviour controller back on
    if (_autoRestore) {
      foreach (var actor in _actors) {
        if (actor.UseBehaviour) {
          var charBehaviour = actor.Controller.GetComponent<CharacterBehaviour>();
          if (charBehaviour) {
            charBehaviour.ActivateBehavior(true);
          }

          var animator = actor.Controller.GetComponent<Animator>();
          animator.applyRootMotion = actor.UseRootMotion;
          animator.cullingMode = AnimatorCullingMode.CullUpdateTransforms;
        }
        actor.Controller.HeadLookSpeed = 1.0f;
      }
    }

    if (TimeLineEnded != null) {
      // In TimeLineManager this destroys the controller's GameObject, which runs OnDestroy.
      TimeLineEnded(this);
    }
  }
}
