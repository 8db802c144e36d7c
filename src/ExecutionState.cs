/*
 * Context handed to every ExecuteCommand: the engine, the acting actor, the matched rule and the
 * chosen action, each usable as a command target.
 */
using System;

public delegate void ExecuteCommand(ExecutionState state);

public struct ExecutionState {
	public readonly RuleEngine RuleEngine;
	public readonly IActor Actor;
	public readonly Rule Rule;
	public readonly RuleAction Action;

	public ExecutionState(RuleEngine ruleEngine, IActor actor, Rule rule, RuleAction action) {
		RuleEngine = ruleEngine;
		Actor = actor;
		Rule = rule;
		Action = action;
	}
}	
