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

        protected override void OnExecute()
        {
            // With EndActionOnPlay set, the action ends right after posting. Otherwise it ends
            // when Wwise reports the end of the event.
            AkSoundEngine.PostEvent(eventName, agent.gameObject, (uint) AkCallbackType.AK_EndOfEvent, EndOfEventCallback,
                null);
            if (EndActionOnPlay)
                EndAction();
        }

        private void EndOfEventCallback(object cookie, AkCallbackType type, object info)
        {
            EndAction();
        }
    }
}
