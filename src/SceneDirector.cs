/*
 * Links a rule engine with a NodeCanvas state machine. Scene variables set here are written to the
 * blackboard and to the rule engine's "scene" binder, and values the rule engine writes through
 * the binder are copied back to the blackboard. After each write, the current FSM state re-checks
 * its transitions. The binder is created on enable and removed on disable.
 */
using JetBrains.Annotations;
using System;
using System.Globalization;
using NodeCanvas.Framework;
using NodeCanvas.StateMachines;
using Syritro;
using UnityEngine;

[RequireComponent(typeof(FSMOwner))]
public class SceneDirector : MonoBehaviour
{
	[UsedImplicitly, SerializeField]
	private FSMOwner _fsmOwner;
	[UsedImplicitly, SerializeField]
	private Blackboard _bb;
	[SerializeField]
	private RuleEngine _ruleEngine;

	private ChatBinder _chatBinder;

	//using boxed values to avoid GC allocs
	private readonly object _objectBoxedTrue = true;
	private readonly object _objectBoxedFalse = false;

	public RuleEngine ruleEngine
	{
		get { return _ruleEngine; }
		set { _ruleEngine = value; }
	}

	private void OnEnable()
	{
		_chatBinder = _ruleEngine.GetBinder("scene", arr => new ChatBinder(this, arr));
	}

	private void OnDisable()
	{
		_ruleEngine.RemoveBinder("scene");
	}

	public void SetTrue(string varName)
	{
		SetSceneVar(varName, _objectBoxedTrue);
	}

	public void SetFalse(string varName)
	{
		SetSceneVar(varName, _objectBoxedFalse);
	}

	/// <summary>
	/// Only IConvertible values reach the rule engine, as floats; for example, SetTrue stores true
	/// on the blackboard and 1 in the binder. Passing false stops the binder from writing the same
	/// value back to the blackboard.
	/// </summary>
	public void SetSceneVar(string varName, object value)
	{
		SetBlackboardVarWithConversion(varName, value);
		IConvertible convertible = value as IConvertible;
		if (convertible != null)
		{
			float floatValue = convertible.ToSingle(NumberFormatInfo.CurrentInfo);
			_chatBinder.SetValue(RuleEngine.VariableStringMapper[varName], floatValue, float.PositiveInfinity, false);
		}

		CheckTransition();
	}

	public void CheckTransition()
	{
		// Trigger conditions backed up by physics OnCollision/OnTrigger events
		FSM fsm = _fsmOwner.graph as FSM;
		if (fsm != null && fsm.currentState != null)
		{
			fsm.currentState.CheckTransitions();
		}
	}

	/// <summary>
	/// Convert value to the variable's current type, if conversion available.
	/// e.g. set blackboard variable of type FloatStat to 1.0, but given value as int 1 (conversion available).
	/// </summary>
	private Variable SetBlackboardVarWithConversion(string varName, object value)
	{
		Variable blackboardVar = _bb.GetVariable(varName);
		if (blackboardVar == null)
		{
			blackboardVar = _bb.AddVariable(varName, value);
			blackboardVar.isProtected = true;
		}
		else if (blackboardVar.varType.IsInstanceOfType(value))
		{
			blackboardVar.value = value;
		}
		else if (typeof(IConvertible).IsAssignableFrom(blackboardVar.varType))
		{
			// For example, an int 1 written to a float variable becomes 1.0f.
			blackboardVar.value = Convert.ChangeType(value, blackboardVar.varType);
		}
		else
		{
			// Other types fall back to the variable's own set converter for the incoming type.
			Action<object> converter = blackboardVar.GetSetConverter(value.GetType());
			converter.Invoke(value);
		}
		
		return blackboardVar;
	}

	/// <summary>
	/// The rule engine writes through the override, which always propagates to the blackboard and
	/// re-checks transitions.
	/// </summary>
	private class ChatBinder : BaseDataBinder
	{
		private readonly SceneDirector _director;

		public ChatBinder(SceneDirector director, float[] data) : base(data)
		{
			_director = director;
		}

		public void SetValue(ChatVariableId id, float val, float timeout, bool propagateToBlackboard)
		{
			base.SetValue(id, val, timeout);
			if (propagateToBlackboard)
			{
				_director.SetBlackboardVarWithConversion(RuleEngine.VariableStringMapper.GetString(id.Value), val);
				_director.CheckTransition();
			}
		}

		public override void SetValue(ChatVariableId id, float val, float timeout)
		{
			SetValue(id, val, timeout, true);
		}
	}
}
