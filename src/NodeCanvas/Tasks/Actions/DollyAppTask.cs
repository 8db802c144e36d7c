/*
 * A NodeCanvas action that calls a method chosen in the editor on an object reached from
 * Syritro.App.Instance through a path of field names, passing blackboard values as arguments.
 * SetMethod rebuilds the parameter list and the return-value slot from the method's signature,
 * OnInit allocates the argument array, and OnUpdate makes the call once App.Instance exists. A
 * plain method ends the action at once with its result stored, while a method returning
 * IEnumerator is stepped through a wrapper coroutine that ends the action when it finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using NodeCanvas.Framework;
using NodeCanvas.Framework.Internal;
using ParadoxNotion;
using ParadoxNotion.Design;
using ParadoxNotion.Serialization;
using Syritro;
using UnityEngine;

namespace NodeCanvas.Tasks.Actions
{
    [Category("Syritro")]
    public class DollyAppTask : ActionTask
    {
        /// <summary>
        /// Field names walked in order from Syritro.App.Instance: for {"a", "b"} the target is
        /// App.Instance.a.b, and an empty array targets App.Instance itself.
        /// </summary>
        [SerializeField] protected string[] field;
        [SerializeField] protected SerializedMethodInfo method;

        [SerializeField, BlackboardOnly] protected BBObjectParameter returnValue;

        [SerializeField] protected List<BBObjectParameter> parameters = new List<BBObjectParameter>();

        private object[] args;
        /// <summary>
        /// True while a wrapped IEnumerator runs, keeping OnUpdate from calling the method again;
        /// OnStop clears it.
        /// </summary>
        private bool routineRunning;

        MethodInfo targetMethod
        {
            get
            {
                return method == null
                    ? null
                    : method.Get();
            }
        }

        public override Type agentType { get { return null; } }

        protected override string info
        {
            get
            {
                if (method == null)
                {
                    return "No Method Selected";
                }

                if (targetMethod == null)
                {
                    return string.Format("<color=#ff6457>* {0} *</color>", method.GetMethodString());
                }

                // No assignment prefix for void or IEnumerator methods, matching SetMethod, which
                // gives them no return slot.
                var returnStr = targetMethod.ReturnType != typeof(void) && targetMethod.ReturnType != typeof(IEnumerator) ? returnValue.ToString() + " = " : string.Empty;
                var paramsStr = string.Empty;

                for (var i = 0; i < parameters.Count; i++)
                {
                    paramsStr += (i == 0 ? string.Empty : ", ") + parameters[i].ToString();
                }
                return string.Format("{0}{1}.{2}({3})", returnStr, agentInfo, targetMethod.Name, paramsStr);
            }
        }

        public override void OnValidate(ITaskSystem ownerSystem)
        {
            // Re-applying the method rebuilds parameters and returnValue from its current
            // signature.
            if (method != null && method.HasChanged())
            {
                SetMethod(method.Get());
            }
            if (method != null && method.Get() == null)
            {
                Error(string.Format("Missing Method '{0}'", method.GetMethodString()));
                return;
            }
        }

        protected override string OnInit()
        {
            if (method == null)
            {
                return "No Method selected";
            }

            if (targetMethod == null)
            {
                return string.Format("Missing Method '{0}'", method.GetMethodString());
            }
            if (args == null)
            {
                // Allocated once with one slot per parameter and reused on every call.
                args = new object[parameters.Count];
            }
            
            return null;
        }

        protected override void OnUpdate()
        {
            // Polled every frame: it waits for App.Instance and skips frames while a coroutine
            // call is in progress.
            if (App.Instance == null || routineRunning)
            {
                return;
            }
            _OnExecute();
        }

        protected void _OnExecute()
        {
            int i;
            for (i = 0; i < parameters.Count; i++)
            {
                args[i] = parameters[i].value;
            }

            object target = Syritro.App.Instance;
            foreach (var fieldName in field)
                target = target.GetType().GetField(fieldName).GetValue(target);

            if (targetMethod.ReturnType == typeof(IEnumerator) )
            {
                StartCoroutine(InternalCoroutine((IEnumerator)targetMethod.Invoke(target, args)));
            }
            else
            {
                var result = targetMethod.Invoke(target, args);
                if (returnValue != null) returnValue.value = result;
                EndAction();
            }
        }

        protected override void OnStop()
        {
            routineRunning = false;
        }

        IEnumerator InternalCoroutine(IEnumerator routine)
        {
            routineRunning = true;
            // routineRunning is checked before and after each MoveNext, so a stop yields nothing
            // more; routine.Current is passed on so nested yield instructions still wait.
            while (routineRunning && routine.MoveNext())
            {
                if( !routineRunning ) yield break;
                yield return routine.Current;
            }
            // A stopped routine does not end the action.
            if( routineRunning ) EndAction();
        }

        void SetMethod(string[] field, MethodInfo method)
        {
            this.field = field;
            SetMethod(method);
        }

        void SetMethod(MethodInfo method)
        {
            if( method == null ) return;

            this.method = new SerializedMethodInfo(method);

            parameters.Clear();
            foreach (var p in method.GetParameters())
            {
                var param = new BBObjectParameter(p.ParameterType) { bb = blackboard };
                if (p.IsOptional)
                {
                    param.value = p.DefaultValue;
                }
                parameters.Add(param);
            }

            // targetMethod reads this.method, which was replaced above, so this check sees the new
            // method.
            if (method.ReturnType != typeof(void) && targetMethod.ReturnType != typeof(IEnumerator))
            {
                returnValue = new BBObjectParameter(method.ReturnType) { bb = blackboard };
            } else
            {
                returnValue = null;
            }
        }
    }
}
