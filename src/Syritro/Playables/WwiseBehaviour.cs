/*
 * Posts a sound event on the bound object the first time its clip becomes active.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;

namespace Syritro.Playables
{
    [Serializable]
    public class WwiseBehaviour : PlayableBehaviour
    {
        public string SndEvent;
        private bool _hasPlayed = false;

        // playing id of the posted event; cleared by the end-of-event callback.
        private uint _playingId;

        public void Execute(FrameData data, GameObject sndSource, bool active, double time)
        {
            if (sndSource)
            {
                // _hasPlayed is never cleared here, so each instance posts at most once; the id
                // check also waits for a previous event's end callback.
                if (active && !_hasPlayed && _playingId == 0)
                {
                    _playingId = AkSoundEngine.PostEvent(SndEvent, sndSource, (uint)AkCallbackType.AK_EndOfEvent, WwiseCallback, null);

                    _hasPlayed = true;
                }
            }
        }

        /// <summary>
        /// Runs on the end-of-event callback requested when the event was posted.
        /// </summary>
        private void WwiseCallback(object cookie, AkCallbackType type, AkCallbackInfo info)
        {
            _playingId = 0;
        }
    }
}
