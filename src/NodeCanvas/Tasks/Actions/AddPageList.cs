/*
 * NodeCanvas action that passes a blackboard list of page objects to a Paginator through
 * AddPageList, then finishes in the same execution.
 */
using System.Collections.Generic;
using ParadoxNotion.Design;
using NodeCanvas.Framework;
using UnityEngine;

namespace NodeCanvas.Tasks.Actions{
	[Category("Syritro")]
	[Name("Add Page List")]
	public class AddPageList : ActionTask {

        public BBParameter<List<GameObject>> pages;
        public BBParameter<Paginator> paginator;

		protected override void OnExecute(){

            paginator.value.AddPageList(pages.value);
            EndAction();
		}
	}
}
