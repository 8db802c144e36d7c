using NodeCanvas.Framework;
using ParadoxNotion.Design;

namespace NodeCanvas.Tasks.Actions
{
    [Name("Post Wwise Event")]
    [Category("Syritro")]
    public class PostWwiseEvent : ActionTask<AkGameObj>
    {
        public bool EndActionOnPlay;

        public string eventName;

        private uint _playingId;

        protected override void OnExecute()
        {
            // With EndActionOnPlay set, the action ends right after posting. Otherwise it ends
            // when Wwise reports the end of the event that this execution posted.
            _playingId = AkSoundEngine.PostEvent(eventName, agent.gameObject, (uint) AkCallbackType.AK_EndOfEvent, EndOfEventCallback,
                null);
            if (EndActionOnPlay)
                EndAction();
        }

        private void EndOfEventCallback(object cookie, AkCallbackType type, object info)
        {
            if (((AkEventCallbackInfo)info).playingID == _playingId)
                EndAction();
        }
    }
}
