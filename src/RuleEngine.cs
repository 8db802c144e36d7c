/*
 * Drives conversation lines from JSON rules. ReloadJson reads the rule assets, compiles each
 * condition string into a numeric range check on a variable id, and orders rules by condition
 * count. PerformLine evaluates those checks against one shared float array, indexed by
 * VariableStringMapper ids and fed by every data binder and the actor's data. It picks at random
 * among the matching rules with the most conditions and plays one random action. When the line
 * completes successfully it records completion counters, the reply_to variable and the visible
 * user choices. User answers come back through SetUserKeyword as user_response variables.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using ParadoxNotion.Serialization;
using Syritro;
using UnityEngine;

public class RuleEngine : MonoBehaviour {
    /// <summary>
    /// One compiled condition: it passes when the variable's value plus ValueOffset lies within
    /// [LowerBound, UpperBound].
    /// </summary>
    public struct ParsedCondition {
        public string Variable;
        public ChatVariableId VariableId;
        public float LowerBound;
        public float UpperBound;
        public float ValueOffset;
    }

    private class ParsedRulesList : RulesList<ParsedRule, ParsedUserChoice> {
    }

    private class ParsedRule : Rule<ParsedAction> {
        public ParsedCondition[] ParsedConditions;
    }

    private class ParsedAction : RuleAction<ParsedUserChoice> {
    }

    private class ParsedUserChoice : UserChoice {
        public ParsedCondition[] ParsedShowCondition;
        public ParsedUserChoice(string key, string dialogKey, string shortText, string fullText) : base(key, dialogKey, shortText, fullText) {
        }
    }

    /// <summary>
    /// Static, so a variable name maps to the same id, and the same array slot, in every engine.
    /// </summary>
    public static readonly ConversationStringMapper<ChatVariableId> VariableStringMapper = new ConversationStringMapper<ChatVariableId>(index => new ChatVariableId(index));

    public TextAsset[] RulesText;
    private RulesList<ParsedRule, ParsedUserChoice> Rules;
    
    private readonly List<ParsedRule> _parsedRules = new List<ParsedRule>();
    private readonly Dictionary<string,ParsedUserChoice> _userChoiceById = new Dictionary<string, ParsedUserChoice>();

    [SerializeField]
    private ConversationVoiceRecognizer _voiceRecognizer;

    public ConversationVoiceRecognizer VoiceRecognizer => _voiceRecognizer;

    private readonly GlobalDataProvider _globalData;
    private readonly UserInputDataProvider _userInputData;
    private readonly SaveData.ChatBinder _saveData;
    
    private readonly Dictionary<string,BaseDataBinder> _dataBinders = new Dictionary<string, BaseDataBinder>();
    
    //Big Array of float's. 
    private readonly float[] _flatDataList = new float[ConversationStringMapper<ChatVariableId>.MaxId];

    /// <summary>
    /// Passed by OnActorLineStart to hide all choices while a line plays.
    /// </summary>
    private readonly List<UserChoice> _emptyUserChoices = new List<UserChoice>(0);
    
    /// <summary>
    /// The main and user_input binders are built on the shared flat array, so rule evaluation reads
    /// their values directly. The array is sized by MaxId, so every id the mapper can issue is a
    /// valid index.
    /// </summary>
    public RuleEngine() {
        _globalData = new GlobalDataProvider(_flatDataList);
        _userInputData = new UserInputDataProvider(_flatDataList);
        _dataBinders.Add("main", _globalData);
        _dataBinders.Add("user_input", _userInputData);
    }

    /// <summary>
    /// The new binder also gets the shared array; Dictionary.Add throws if binderName is already
    /// registered, including main and user_input.
    /// </summary>
    public T GetBinder<T>(string binderName, Func<float[], T> creator) where T : BaseDataBinder {
        var binder = creator(_flatDataList);
        _dataBinders.Add(binderName, binder);
        return binder;
    }

    public void RemoveBinder(string binderName) {
        _dataBinders.Remove(binderName);
    }
    
    private IEnumerator Start() {
        ReloadJson();
        // A fixed seed makes the random rule and action picks repeat in the same order for the
        // same sequence of calls.
        UnityEngine.Random.InitState(0);
        yield return App.IsReady();
        App_Base<DollyApp>.Instance.SaveData.SetChatBinder(this);
    }

    [ContextMenu("ReloadJson")]
    public void ReloadJson() {
        Rules = new RulesList<ParsedRule, ParsedUserChoice>();
        _parsedRules.Clear();
        _userChoiceById.Clear();
        foreach (var ruleText in RulesText) {
            if ( !ruleText ) {
                continue;
            }
            try {
                Rules.Combine(JsonConvert.DeserializeObject<ParsedRulesList>(ruleText.text));
            } catch (JsonReaderException e) {
                Debug.LogException(e, ruleText);
            }
        }

        // Sorts by descending condition count; GetValidRules relies on this order to stop early,
        // and _parsedRules is filled in this order.
        Rules.Rules.Sort((ruleL, ruleR) => ruleR.Conditions.Length.CompareTo(ruleL.Conditions.Length));
        
        foreach (var choice in Rules.UserChoicesById) {
            // Stored lowercased; Add throws on a duplicate key.
            _userChoiceById.Add(choice.Key.ToLower(), choice.Value);
            choice.Value.ParsedShowCondition = ParseAll(choice.Value.ShowConditions);
        }

        foreach (var rule in Rules.Rules) {
            var conditions = ParseAll(rule.Conditions);
            for (var i = 0; i < rule.Actions.Count; i++) { 
                var action = rule.Actions[i];
                foreach (var choice in action.UserChoice) {
                    // Inline choices get a generated key; for example, rule "Greet", action 1,
                    // choice "Yes" gives "user_choice_greet_1_yes".
                    var choiceKey = $"user_choice_{rule.Id}_{i}_{choice.Key}".ToLower();
                    _userChoiceById.Add(choiceKey, choice);
                    
                    choice.ParsedShowCondition = ParseAll(choice.ShowConditions);
                }
                
                // Referenced ids are looked up exactly as written against lowercased keys. They
                // must already be registered, either in the shared choice list or as an inline
                // choice added before this point; otherwise KeyNotFoundException is thrown.
                foreach (var choiceId in action.UserChoiceIds) {
                    action.UserChoice.Add(_userChoiceById[choiceId]);
                }
            }
            _parsedRules.Add( new ParsedRule {
                Id = rule.Id, Tag = rule.Tag, Conditions = rule.Conditions, Actions = rule.Actions, ParsedConditions = conditions});
        }

        if ( VoiceRecognizer ) {
            VoiceRecognizer.Reload();
        }
    }

    public void SetVar(string var, bool val) {
        SetVar(var, val ? 1 : 0);
    }
    
    public void SetVar(string var, float val) {
        SetVar(var, val, float.PositiveInfinity);
    }

    public void SetVar(string var, float val, float timeout) {
        SetVar("main", var, val, timeout);
    }

    public void SetVar(string binderName, string var, float val) {
        SetVar(binderName, var, val, float.PositiveInfinity);
    }

    public void SetVar(string binderName, string var, float val, float timeout) {
        // The timeout becomes an absolute time on the realtime clock; the default PositiveInfinity
        // stays infinite after the addition. An unknown binder name throws KeyNotFoundException.
        _dataBinders[binderName].SetValue(VariableStringMapper[var], val, timeout + Time.realtimeSinceStartup);
    }

    public void AddVar(string var, float val) {
        AddVar("main", var, val);
    }
    
    public void AddVar(string binderName, string var, float val) {
        _dataBinders[binderName].AddValue(VariableStringMapper[var], val);
    }

    public void PerformLine(IActor actor, string concept) {
        // Concepts share the variable space under a "concept_" prefix; for example, "greet" uses
        // the variable "concept_greet".
        var id = VariableStringMapper[$"concept_{concept}"];
        PerformLine(actor, id);
    }

    /// <summary>
    /// As with any iterator, the line is performed when the enumerator is first advanced, not when
    /// this method is called.
    /// </summary>
    public IEnumerator PerformLineRoutine(IActor actor, string concept) {
        PerformLine(actor, concept);
        yield break;
    }
 
    public IEnumerator PerformLineRoutine(IActor actor, ChatVariableId concept) {
        PerformLine(actor, concept);
        yield break;
    }

    public void PerformLine(IActor actor, ChatVariableId concept) {
        try {
            var actorData = actor.GetDataProvider();
            actorData.PruneValues(Time.realtimeSinceStartup);
            // The concept is set only for this evaluation and cleared right after it, together
            // with the actor's values.
            _globalData.Concept.Set(concept, 1);

            foreach (var binderPair in _dataBinders) {
                binderPair.Value.PruneValues(Time.realtimeSinceStartup);
            }

            // Actor values are written straight into the shared array, overwriting any global
            // value at the same id. They are zeroed again after evaluation, so they count only
            // while choosing this actor's line.
            foreach (var dataPoint in actorData.GetData()) {
                _flatDataList[dataPoint.Key.Value] = dataPoint.Value;
            }

            var validRules = GetValidRules(_flatDataList);

            _globalData.Concept.Clear();
            foreach (var dataPoint in actorData.GetData()) {
                _flatDataList[dataPoint.Key.Value] = 0;
            }

            // validRules is null when nothing matched. Random.Range excludes its upper bound, so
            // every index can be picked.
            if (validRules != null && validRules.Count >= 1) {
                var rule = validRules[UnityEngine.Random.Range(0, validRules.Count)];
                if (rule.Actions != null && rule.Actions.Count > 0) {
                    // Play a random action for the selected rule
                    var action = rule.Actions[UnityEngine.Random.Range(0, rule.Actions.Count)];
                    OnActorLineStart(actor, rule, action);
                    var dialogKey = action.GetNextDialogKey();
                    // NoDialogKey completes the line at once as a success. An empty key only warns
                    // and never reaches OnActorLineComplete, so no completion variables or choices
                    // follow.
                    if (dialogKey == RuleAction.NoDialogKey) {
                        OnActorLineComplete(actor, rule, action, true);
                    } else if (string.IsNullOrEmpty(dialogKey)) {
                        Log.Warn(Tag.Conversation, "Rule {0} has no DialogKey", rule.Id);
                    } else {
                        // Otherwise the actor reports completion through this callback, passing
                        // its success flag along.
                        var dialogAnimSpec = new DialogAnimSpec(
                            dialogKey, 
                            action.ActorName, 
                            action.DisableController, 
                            action.ShowInSubtitles,
                            success => OnActorLineComplete(actor, rule, action, success));
                        actor.PlayDialogAnim(dialogAnimSpec);
                    }
                }
            }
        } finally {
        }
    }

    public UserChoice GetUserChoiceById(string choiceId) {
        return _userChoiceById[choiceId];
    }
    
    public void SetUserKeyword(UserChoice userChoice) {
        StartCoroutine(SetUserKeywordRoutine(userChoice));
    }
    
    public IEnumerator SetUserKeywordRoutine(UserChoice userChoice) {
        var isDone = false;
        if (!string.IsNullOrEmpty(userChoice.DialogKey)) {
            // Plays the Wwise event "Play_" + DialogKey on the main camera and waits for its
            // end-of-event callback. PostEvent returns 0 when posting fails, which skips the wait.
            var eventId = AkSoundEngine.PostEvent($"Play_{userChoice.DialogKey}",
                Camera.main.gameObject, (uint) AkCallbackType.AK_EndOfEvent,
                delegate(object cookie, AkCallbackType type, AkCallbackInfo info) {
                    isDone = true;
                }, userChoice);

            while (eventId != 0 && !isDone) {
                yield return null;
            }
        }

        // Tag takes precedence over Key; for example, an empty Tag and Key "Yes" set
        // "user_response_yes".
        var id = (!string.IsNullOrEmpty(userChoice.Tag) ? userChoice.Tag : userChoice.Key).ToLower();
        _userInputData.UserInput.Set(VariableStringMapper[$"user_response_{id}"], 1);
    }

    private void OnActorLineStart(IActor actor, ParsedRule rule, ParsedAction action) {
        // Clear any remaining userinputNeed
        _userInputData.UserInput.Clear();
        // Both are cleared here, so user responses and reply_to values count only toward picking
        // the line that follows the one that set them.
        _globalData.PreviousLine.Clear();
        actor.ConversationContext = !string.IsNullOrEmpty(action.IntentContext) ? action.IntentContext : rule.Id;
        action.ExecuteBefore?.Invoke(new ExecutionState(this, actor, rule, action));
        actor.SetVisibleUserInputs(_emptyUserChoices, action.ClearPreviousUserChoices);
    }

    private void OnActorLineComplete(IActor actor, ParsedRule rule, ParsedAction action, bool success) {
        if (success) {
            var visibleChoices = new List<UserChoice>();
            foreach (var choice in action.UserChoice) {
                // A choice with no show conditions is always shown. Otherwise its conditions are
                // checked against the shared array as it stands now, without the actor's values.
                if (choice.ParsedShowCondition.Length < 1 ||
                    EvalRule(choice.ParsedShowCondition, _flatDataList)) {
                    visibleChoices.Add(choice);
                }
            }

            actor.SetVisibleUserInputs(visibleChoices, action.ClearPreviousUserChoices);

            // Each successful completion calls AddValue with 1, globally and per actor, both by
            // rule id and by tag. The names keep the id's original case.
            var lineComplete = VariableStringMapper[$"line_complete_{rule.Id}"];
            _globalData.AddValue(lineComplete, 1);

            var actorLineComplete = VariableStringMapper[$"actor_line_complete_{rule.Id}"];
            actor.GetDataProvider().AddValue(actorLineComplete, 1);
            if (!string.IsNullOrEmpty(rule.Tag)) {
                var lineCompleteTag = VariableStringMapper[$"line_complete_tag_{rule.Tag}"];
                _globalData.AddValue(lineCompleteTag, 1);

                var actorLineCompleteTag = VariableStringMapper[$"actor_line_complete_tag_{rule.Tag}"];
                actor.GetDataProvider().AddValue(actorLineCompleteTag, 1);
            }

            var replyTo = !string.IsNullOrEmpty(rule.Tag) ? rule.Tag : rule.Id;
            // reply_to uses the tag when present, so rules sharing a tag answer one another; it is
            // cleared at the next line start.
            _globalData.PreviousLine.Set(VariableStringMapper[$"reply_to_{replyTo}"], 1);
            action.ExecuteAfter?.Invoke(new ExecutionState(this, actor, rule, action));
        }
    }

    private List<ParsedRule> GetValidRules(float[] flatData) {
        // Returns null when no rule matches; otherwise only the matches tied at the highest
        // condition count. Rules with zero conditions always match, so they are returned only when
        // no rule with conditions did.
        List<ParsedRule> validRules = null;
        for (var i = 0; i < _parsedRules.Count; i++) {
            var rule = _parsedRules[i];
            // we sort the rules by number of conditions, 
            // so if we already have a valid rule at a higher condition count, we can break early. 
            if (validRules != null && validRules.Count > 0 && rule.ParsedConditions.Length < validRules[0].ParsedConditions.Length) {
                break;
            }

            if (EvalRule(rule, flatData)) {
                if ( validRules == null ) {
                    validRules = new List<ParsedRule>();
                }
                validRules.Add(rule);
            }
        }
        
        return validRules;
    }
    
    private bool EvalRule(ParsedRule rule, float[] flatData) {
        return EvalRule(rule.ParsedConditions, flatData);
    }

    private bool EvalRule(ParsedCondition[] parsedConditions, float[] flatData) {
        for (var i = 0; i < parsedConditions.Length; i++) {
            var condition = parsedConditions[i];
            // All conditions must pass, and an empty array passes. Example: "x>=3" gives offset -3
            // and range [0, +inf], so x = 5 gives 2 and passes, while x = 2 gives -1 and fails.
            var value = flatData[condition.VariableId.Value];

            value += condition.ValueOffset;
            // Written as a negated range test, so a NaN value, which fails every comparison, also
            // fails the condition.
            if (!(value >= condition.LowerBound && condition.UpperBound >= value)) {
                return false;
            }
        }

        return true;
    }

    [ContextMenu("Log Info")]
    public void LogValidRules() {
        // Debug dump: the currently valid rules with their raw conditions, then every variable
        // whose value is not zero, named through the mapper.
        var message = "rules : ";
        var validRules = GetValidRules(_flatDataList);

        if (validRules != null) {
            foreach (var rule in validRules) {
                message += $"{rule.Id} " + JSONSerializer.Serialize(typeof(string[]), rule.Conditions);
            }
        }

        for (var index = 0; index < _flatDataList.Length; index++) {
            var v = _flatDataList[index];
            if (v > float.Epsilon || v < -float.Epsilon) {
                message += $"\n{VariableStringMapper.GetString(index)} : {v}";
            }
        }

        Debug.Log(message);
    }

    private ParsedCondition ParseConditionRange(string condition) {
        // The defaults describe a bare name: with comparisonValue 1 and range [0, +inf], "x"
        // passes when x >= 1.
        var parsedCondition = new ParsedCondition {LowerBound = 0, UpperBound = Single.PositiveInfinity, Variable = condition};
        float comparisonValue = 1;
        {
            // Only the first operator found counts, checked in the order >, <, =. The text before
            // it is the variable name, untrimmed, so "x > 3" names the variable "x ".
            if (condition.Contains(">")) {
                var split = condition.Split('>');
                parsedCondition.Variable = split[0];
                if (split[1].StartsWith("=")) {
                    split[1] = split[1].Trim('=');
                    parsedCondition.LowerBound = 0;
                } else {
                    // Single.Epsilon is the smallest positive float, so "x>3" passes for any value
                    // still above 0 after subtracting 3.
                    parsedCondition.LowerBound = Single.Epsilon;
                }

                // Single.Parse throws FormatException on a bad number, and ReloadJson does not
                // catch it.
                comparisonValue = Single.Parse(split[1], CultureInfo.InvariantCulture);
            } else if (condition.Contains("<")) {
                
                var split = condition.Split('<');
                parsedCondition.Variable = split[0];
                if (split[1].StartsWith("=")) {
                    split[1] = split[1].Trim('=');
                    parsedCondition.UpperBound = 0;
                } else {
                    // Mirrors the > case: "x<3" allows value - 3 in [-inf, -Epsilon], and "x<=3"
                    // allows it in [-inf, 0].
                    parsedCondition.UpperBound = -Single.Epsilon;
                }

                parsedCondition.LowerBound = Single.NegativeInfinity;
                comparisonValue = Single.Parse(split[1], CultureInfo.InvariantCulture);
            } else if (condition.Contains("=")) {
                var split = condition.Split('=');
                parsedCondition.Variable = split[0];
                comparisonValue = Single.Parse(split[1], CultureInfo.InvariantCulture);
                // "x=3" requires value - 3 to be exactly 0, so it matches only an exact 3.
                parsedCondition.LowerBound = 0;
                parsedCondition.UpperBound = 0;
            }

            parsedCondition.VariableId = VariableStringMapper[parsedCondition.Variable];
            parsedCondition.ValueOffset = -comparisonValue;
            return parsedCondition;
        }
    }
    
    private ParsedCondition[] ParseAll(string[] conditions) {
        // A null condition list becomes an empty array, which EvalRule treats as always true.
        if ( conditions == null) { 
            return new ParsedCondition[0];
        }

        var parsedConditions = new ParsedCondition[conditions.Length];
        for (var i = 0; i < conditions.Length; i++) {
            parsedConditions[i] = ParseConditionRange(conditions[i]);
        }
        
        return parsedConditions;
    }
}
