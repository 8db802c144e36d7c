/*
 * Plays the sound event for one conversation line on this object through AkSoundEngine and reports
 * the result through a bool callback. The callback is held in _prepareAborted until the event is
 * posted. It then moves to _finishedAction, and the end-of-event callback calls it with false.
 * Starting a new line while one is in progress first calls the old callback with true. A failed
 * post also calls it with false. IsTalking is true while more posted events have started than have
 * ended.
 */
using System;
using System.Collections;
using UnityEngine;

public class ConversationItem : ConversationTarget
{
    public override bool IsTalking => _isTalkingCounter > 0;
    /// <summary>
    /// Incremented per successful post and decremented per end-of-event callback; e.g. one line
    /// posted gives 1 (talking), and its end brings it back to 0.
    /// </summary>
    int _isTalkingCounter = 0;

    uint _currentSoundEvId = 0;

    Action<bool> _finishedAction = null;
    Action<bool> _prepareAborted = null;

    Coroutine _startPlayCouroutine = null;

    void OnSoundEvent(AkCallbackType type, object in_info)
    {
        if (type == AkCallbackType.AK_EndOfEvent)
        {
            _isTalkingCounter--;

            if (_finishedAction != null)
            {
                _finishedAction(false);
                _finishedAction = null;
            }

            // Clearing the id is what releases the WaitUntil loops in the coroutines below.
            _currentSoundEvId = 0;
        }
    }


    IEnumerator StopAnimationCoroutine()
    {
        if (_currentSoundEvId != 0)
        {
            AkSoundEngine.StopPlayingID(_currentSoundEvId);
            // Waits for the end-of-event callback to clear the id, so the next post never overlaps
            // the stopped sound.
            yield return new WaitUntil(() => _currentSoundEvId == 0);
        }

        if (_finishedAction != null)
        {
            _finishedAction(true);
            _finishedAction = null;
        }
    }

    IEnumerator PlayAnimationCoroutine(string soundEvent)
    {
        yield return StopAnimationCoroutine();

        yield return new WaitUntil(() => _currentSoundEvId == 0);

        uint flags = (uint)(AkCallbackType.AK_EnableGetSourcePlayPosition | AkCallbackType.AK_Duration | AkCallbackType.AK_EndOfEvent);
        // PostEvent returns 0 when the event cannot be posted, which the next check treats as
        // failure.
        _currentSoundEvId = AkSoundEngine.PostEvent(soundEvent, this.gameObject, flags, (cookie, type, info) => OnSoundEvent(type, info), null);

        if(_currentSoundEvId == 0)
        {
            Syritro.Log.Error(Tag.Audio, "Failed to play conversation sound {0}", soundEvent);
            _finishedAction = null;
            _prepareAborted(false);
            _prepareAborted = null;
            yield break;
        }

        // Only after a successful post does the callback become the one the end-of-event callback
        // will invoke.
        _finishedAction = _prepareAborted;
        _prepareAborted = null;


        _isTalkingCounter++;

    }

    /// <summary>
    /// Play the animation according to the conversation line.
    /// </summary>
    /// <param name="line">The conversation line to speak.</param>
    /// <param name="cbOnFinished">The callback when we are finished.</param>
    public override bool PlayConversationLine(string line, Action<bool> cbOnFinished)
    {
        string soundEvent = string.Format(wwiseNamePrefixFormat, line);

        // A line is already being prepared or has been started: pending callbacks are told they
        // were interrupted (true) before the old coroutine is stopped.
        if (_startPlayCouroutine != null)
        {


            if (_finishedAction != null)
            {
                _finishedAction(true);
                _finishedAction = null;
            }

            if (_prepareAborted != null)
            {
                _prepareAborted(true);
                _prepareAborted = null;
            }

            StopCoroutine(_startPlayCouroutine);
        }

        _prepareAborted = cbOnFinished;
        
        
        _startPlayCouroutine = StartCoroutine(PlayAnimationCoroutine(soundEvent));

        return true;
    }
}
