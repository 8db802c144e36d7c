/*
 * NodeCanvas action that copies one concept and one user-choice ID into a
 * ConversationTopicTrigger, chosen from two blackboard lists by the same index.
 */
using System.Collections.Generic;
using ParadoxNotion.Design;
using NodeCanvas.Framework;
using UnityEngine;

namespace NodeCanvas.Tasks.Actions{
    [Category("Syritro")]
    public class UpdateTopicTrigger : ActionTask {

        [RequiredField]
        public BBParameter<ConversationTopicTrigger> topicTrigger;
        [RequiredField]
        public BBParameter<List<string>> newConcepts;
        [RequiredField]
        public BBParameter<List<string>> newUserChoiceIDs;

        public BBParameter<int> questionNum = 0;

        protected override void OnExecute(){

            // Both lists are read at questionNum, so each needs at least questionNum + 1 entries.
            // Example: questionNum 1 takes the second concept and the second choice ID.
            topicTrigger.value.Concept = newConcepts.value[questionNum.value];
            topicTrigger.value.UserChoiceID = newUserChoiceIDs.value[questionNum.value];

            EndAction();
        }
    }
}
