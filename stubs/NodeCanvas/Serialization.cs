// Stand-in for ParadoxNotion.Serialization: JSONSerializer.Serialize through Newtonsoft.Json, and SerializedMethodInfo keeping a method by type, name and parameter types.
using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace ParadoxNotion.Serialization
{
    public static class JSONSerializer
    {
        public static string Serialize(Type type, object value) { return JsonConvert.SerializeObject(value, type, null); }
    }

    [Serializable]
    public class SerializedMethodInfo
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        private string _type;
        private string _method;
        private string[] _parameters;
        [NonSerialized] private MethodInfo _info;
        [NonSerialized] private bool _resolved, _changed;

        public SerializedMethodInfo(MethodInfo method)
        {
            _info = method;
            _resolved = true;
            _type = method.DeclaringType.AssemblyQualifiedName;
            _method = method.Name;
            _parameters = method.GetParameters().Select(p => p.ParameterType.AssemblyQualifiedName).ToArray();
        }

        public MethodInfo Get()
        {
            if (_resolved) return _info;
            _resolved = true;
            var type = Type.GetType(_type);
            if (type == null) return null;
            var types = (_parameters ?? new string[0]).Select(Type.GetType).ToArray();
            _info = types.Contains(null) ? null : type.GetMethod(_method, Flags, null, types, null);
            if (_info == null)
            {
                _info = type.GetMethods(Flags).FirstOrDefault(m => m.Name == _method);
                _changed = _info != null;
            }
            return _info;
        }

        public bool HasChanged()
        {
            Get();
            return _changed;
        }

        public string GetMethodString()
        {
            return Short(_type) + "." + _method + "(" + string.Join(", ", (_parameters ?? new string[0]).Select(Short)) + ")";
        }

        private static string Short(string name) { return name == null ? "?" : Type.GetType(name)?.Name ?? name.Split(',')[0]; }
    }
}
