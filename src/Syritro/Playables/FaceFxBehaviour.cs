/*
 * Plays one FaceFx speech line from timeline time: Execute receives the character, an active flag
 * and the current time, and compares them with the previous call to find enter and leave edges.
 * Entering shows a localized subtitle or dialog box, puts the character in cinematic mode and
 * selects the line's animation; while active it advances a local clock, can post the line's sound
 * once and samples the animation; leaving hides the text and resets the skin. OnPlayableDestroy
 * repeats that cleanup and also resets the character.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;

namespace Syritro.Playables
{
  [Serializable]
  public class FaceFxBehaviour : PlayableBehaviour
  {
    public string Line;
    public string ActorName;
    public float Duration;
    public bool PlaySound;
    public bool ShowCharacterDialogBox = false;

    private bool _lastActive;
    private double localTime;
    private double _prevTime;
    private bool _soundRunning;
    private CharacterFaceFx _character;
    private int _subtitleId;
    private ConversationActor _conversationActor;

    /// <summary>
    /// Looked up lazily from the character last passed to Execute, so Execute must have run first.
    /// </summary>
    public ConversationActor ConversationActor {
      get {
        if (_conversationActor == null) {
          _conversationActor = _character.gameObject.GetComponent<ConversationActor>();
        }
        return _conversationActor;
      }
    }

    public override void OnPlayableDestroy(Playable playable)
    {
      HideSub();
      if (_character) {
        _character.Reset();

        var faceFxSkin = _character.GetComponent<FaceFxSkin>();
        if (faceFxSkin) {
          faceFxSkin.Reset();
        }
      }
    }

    public void Execute(FrameData data, CharacterFaceFx character, bool active, double time, float duraction)
    {
      _character = character;
      // Negative when the timeline is scrubbed backwards, zero when the time repeats.
      var deltaTime = time - _prevTime;
      var activeChange = (active != _lastActive);
      if (active) {
        if (activeChange) {
          // rewinding means no animation, just set the value
          if (deltaTime > 0 || (_prevTime == 0.0d && time == 0.0d)) {
            ShowSub();
          }

          // determine the local time
          localTime = deltaTime > 0 ? 0.0f : Duration;

          // set the character to cinematic mode & set the animation clip
          character.CinematicMode = true;
          character.SetCurrentAnimation("Default_" + Line);

          Duration = character.GetCurrentAnimationLength();
        }
        // else: assume the time is already handled

        localTime += deltaTime;

        // Sound starts only while playing forward and once per active range; example: with
        // audio_start_time 0.2, frames at local times 0.1 then 0.25 post the event on the second
        // frame.
        if (deltaTime > 0 && localTime >= character.audio_start_time && !_soundRunning && PlaySound)
        {
          AkSoundEngine.PostEvent("Play_" + Line, character.gameObject);
          _soundRunning = true;
        }

        // update the animation
        character.UpdateAnimation((float)localTime, false);
      }
      else if (activeChange)
      {
        // Leaving the range clears text, resets the sound flag so the next entry can post again,
        // and zeroes the local clock.
        HideSub();
        // entering a null range; clear the animation and framing, clear the audio runnning
        _soundRunning = false;
        localTime = 0;

        FaceFxSkin faceFxSkin = _character.GetComponent<FaceFxSkin>();
        if (faceFxSkin) {
          faceFxSkin.Reset();
        }
      }

      // Stored last so the next call can compute deltaTime and detect the enter or leave edge.
      _prevTime = time;
      _lastActive = active;
    }

    void ShowSub() {
      if (App_Base<DollyApp>.Instance == null) {
        return;
      }

      // Both lookups use the raw Line and ActorName as localization keys.
      string dialog = App_Base<DollyApp>.Instance.Localization[Line];
      string actorNameLocalized = App_Base<DollyApp>.Instance.Localization[ActorName];
      if (UserSettings.ShowSubtitles && !string.IsNullOrEmpty(dialog)) {
        if (string.IsNullOrEmpty(actorNameLocalized)) {
          dialog = dialog;
        } else {
          // Example: actor name "Guard" and dialog "Stop" give "Guard: Stop" followed by a
          // newline.
          dialog = string.Format("{0}: {1}\n", actorNameLocalized, dialog);
        }

        if (ShowCharacterDialogBox) {
          ConversationActor.ShowDialogText(Line);
        } else {
          // The returned id is kept so HideSub clears exactly this text.
          _subtitleId = App_Base<DollyApp>.Instance.Player.SubtitleManager.SetText(dialog);
        }
      } else {
        HideSub();
      }
    }

    void HideSub() {
      if (App_Base<DollyApp>.Instance == null) {
        return;
      }

      // Mirrors ShowSub's choice so the same target is cleared.
      if (ShowCharacterDialogBox) {
        ConversationActor.ShowDialogText(null);
      } else {
        App_Base<DollyApp>.Instance.Player.SubtitleManager.ClearText(_subtitleId);
      }
    }
  }
}
