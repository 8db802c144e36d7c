/*
 * A NodeCanvas action that passes its SpinnerSequenceData to
 * SpinnerSceneInitializer.LoadSpinnerScene and ends immediately.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;

namespace NodeCanvas.Tasks.Actions
{
    [Category("Syritro/Cinematic")]
    public class LoadSpinnerSequence : ActionTask
    {
        public SpinnerSequenceData _spinnerSequenceData;

        protected override void OnExecute()
        {
            SpinnerSceneInitializer.LoadSpinnerScene(_spinnerSequenceData);
            EndAction();
        }
    }
}
