/*
 * A NodeCanvas action that counts down from CountdownTime, showing the remaining seconds in a UI
 * Text each frame, and then ends.
 */
using System.Collections;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;
using UnityEngine.UI;

namespace NodeCanvas.Tasks.Actions
{
    [Category("Syritro/Player")]
    public class CountdownTimer : ActionTask
    {
        public float CountdownTime;
        public Text Text;

        protected override void OnExecute()
        {
            StartCoroutine(CountdownRoutine());
        }

        private IEnumerator CountdownRoutine()
        {
            // Example: with 3, the text starts at "3.00" and drops by each frame's time; "0.00" is
            // never shown, and a value of 0 or less ends the action at once with the text
            // unchanged.
            for (float currentTime = CountdownTime; currentTime > 0; currentTime -= Time.deltaTime)
            {
                Text.text = currentTime.ToString("0.00");
                yield return null;
            }
            EndAction();
        }
    }
}
