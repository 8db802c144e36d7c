/*
 * Turns a JSON array of command strings such as RuleEngine.SetVar("x", 2) into one ExecuteCommand
 * delegate that runs them in array order. Each string names a field of ExecutionState (Actor when
 * omitted), a method on that field's type and comma-separated literal arguments. The method is
 * resolved by reflection when the JSON is read and invoked on the field's value when the delegate
 * runs. Only reading is supported.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class ExecuteCommandJsonConverter : JsonConverter {
    /// <summary>
    /// An optional "target." prefix, a method name, and an optional parenthesised argument list
    /// that cannot contain ')'.
    /// </summary>
    private readonly Regex _regex = new Regex("(?:\\s*(?<target>\\w+)\\s*\\.)?\\s*(?<method>\\w+)\\s*(?:\\((?<params>[^)]+)\\))?");
    
    public ExecuteCommandJsonConverter() {
    }
    
    public override bool CanWrite {
        get { return false; }
    }

    private void DefaultExecuteCommand(ExecutionState state) {
        // NOP
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
        JsonSerializer serializer) {
        ExecuteCommand retCommand = null;    
        if ( reader.TokenType != JsonToken.Null ) {
            var arr = JArray.Load(reader);
            foreach (var token in arr) {
                var cmd = ParseSingle(token.ToObject<string>());
                if ( retCommand == null ) {
                    retCommand = cmd;
                } else {
                    retCommand += cmd;
                }
            }
        }

        // A null token or an empty array yields a do-nothing delegate, so callers can invoke the
        // result without a null check.
        return retCommand ?? (ExecuteCommand)DefaultExecuteCommand;
    }

    private ExecuteCommand ParseSingle(string command) {
        var match = _regex.Match(command);
        var target = match.Groups["target"].Value;
        target = !string.IsNullOrEmpty(target) ? target : "Actor";
        var method = match.Groups["method"].Value;
        var paramsString = match.Groups["params"];
        // Arguments are split on every comma, so a string argument cannot itself contain one.
        var parms = paramsString.Length > 0 ? paramsString.Value.Split(',') : new string[0];
        
        var targetFieldInfo = typeof(ExecutionState).GetField(target);
        var methods = targetFieldInfo.FieldType.GetMethods();
        MethodInfo methodInfo = null;
        var castParams = new object[parms.Length];
        // Tries each method with the same (case-sensitive) name and argument count, and keeps one
        // only if every argument converts to its parameter type. For example, with ("score", 2),
        // SetVar(string, bool) is dropped because " 2" is not a bool, and SetVar(string, float) is
        // taken.
        foreach (var m in methods) {
            var mParams = m.GetParameters();
            if ( m.Name.Equals(method) && mParams.Length == parms.Length ) {
                methodInfo = m;
                for (int i =0; i < mParams.Length; ++i) {
                    var mParam = mParams[i];
                    var type = mParam.ParameterType;
                    if (typeof(bool).IsAssignableFrom(type)) {
                        if (bool.TryParse(parms[i], out var val)) {
                            castParams[i] = val;
                        } else {
                            methodInfo = null;
                        }
                    } else if (typeof(float).IsAssignableFrom(type)) {
                        if (float.TryParse(parms[i], NumberStyles.Float, CultureInfo.InvariantCulture, out var val)) {
                            castParams[i] = val;
                        } else {
                            methodInfo = null;
                        }
                    } else if (typeof(int).IsAssignableFrom(type)) {
                        if (int.TryParse(parms[i], out var val)) {
                            castParams[i] = val;
                        } else {
                            methodInfo = null;
                        }
                    } else if (typeof(string).IsAssignableFrom(type)) {
                        // Strings are trimmed and lose surrounding double quotes; no other
                        // unescaping is done.
                        castParams[i] = parms[i].Trim().Trim('\"');
                    }else {
                        methodInfo = null;
                    }
                }

                if ( methodInfo != null ) {
                    break;
                }
            }
        }

        if (methodInfo == null) {
            // Thrown as JsonReaderException so RuleEngine.ReloadJson logs it and skips that rules
            // file.
            throw new JsonReaderException($"{target}.{method} for params \"{paramsString}\"  not found");
        }

        var mparams = methodInfo.GetParameters();
        if ( mparams.Length != parms.Length ) {
            throw new JsonReaderException($"{target}.{method} paramters do not match {paramsString}");
        }
		// The field is read from the state each time the delegate runs, and every call gets the
		// same converted argument array.
		return (state) => {
            methodInfo.Invoke(targetFieldInfo.GetValue(state), castParams);
	    };
    }

    public override bool CanConvert(Type objectType) {
        return objectType.IsInstanceOfType(typeof(ExecuteCommand));
    }
}
