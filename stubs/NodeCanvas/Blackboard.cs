// Stand-in for NodeCanvas's blackboard: Blackboard (a component holding variables by name, copied by Instantiate), Variable, and BBParameter (own value, or bound by name to a blackboard variable).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace NodeCanvas.Framework
{
    public class Blackboard : MonoBehaviour
    {
        [SerializeField] private List<Variable> _variables = new List<Variable>();

        public Dictionary<string, Variable> variables
        {
            // Each read builds a new dictionary from the list, so adding to or removing from it
            // changes nothing on the blackboard, unlike NodeCanvas, which hands back its live
            // dictionary; use AddVariable or the setter instead.
            get { return _variables.ToDictionary(v => v.name); }
            set { _variables = value == null ? new List<Variable>() : value.Values.ToList(); }
        }

        public Variable GetVariable(string varName) { return _variables.Find(v => v.name == varName); }

        public Variable AddVariable(string varName, object value)
        {
            var variable = AddVariable(varName, value == null ? typeof(object) : value.GetType());
            variable.value = value;
            return variable;
        }

        internal Variable AddVariable(string varName, Type type)
        {
            var variable = (Variable)Activator.CreateInstance(typeof(Variable<>).MakeGenericType(type));
            variable.name = varName;
            variable.value = type.IsValueType ? Activator.CreateInstance(type) : null;
            _variables.RemoveAll(v => v.name == varName);
            _variables.Add(variable);
            return variable;
        }
    }

    [Serializable]
    public class Variable
    {
        [SerializeField] private string _name;
        [SerializeField] private object _value;
        public bool isProtected;

        public string name { get { return _name; } set { _name = value; } }
        public virtual Type varType { get { return typeof(object); } }

        public object value
        {
            get { return _value; }
            set
            {
                if (value == null || varType.IsInstanceOfType(value)) _value = value;
                else _value = (Converter(value.GetType(), varType) ?? throw new InvalidCastException("Cannot set " + value.GetType().Name + " to variable '" + _name + "' of type " + varType.Name))(value);
            }
        }

        public Action<object> GetSetConverter(Type type)
        {
            var convert = Converter(type, varType);
            return convert == null ? (Action<object>)null : o => _value = convert(o);
        }

        internal static Func<object, object> Converter(Type from, Type to)
        {
            if (to.IsAssignableFrom(from)) return o => o;
            var convertible = typeof(IConvertible).IsAssignableFrom(from);
            if (to.IsEnum && convertible) return o => Enum.ToObject(to, Convert.ChangeType(o, Enum.GetUnderlyingType(to), CultureInfo.InvariantCulture));
            if (convertible && typeof(IConvertible).IsAssignableFrom(to)) return o => Convert.ChangeType(o, to, CultureInfo.InvariantCulture);
            if (typeof(Component).IsAssignableFrom(to) && from == typeof(GameObject)) return o => ((GameObject)o).GetComponent(to);
            if (typeof(Component).IsAssignableFrom(from) && typeof(Component).IsAssignableFrom(to)) return o => ((Component)o).GetComponent(to);
            if (typeof(Component).IsAssignableFrom(from) && to == typeof(GameObject)) return o => ((Component)o).gameObject;
            return null;
        }
    }

    [Serializable]
    public class Variable<T> : Variable
    {
        public override Type varType { get { return typeof(T); } }
    }

    [Serializable]
    public abstract class BBParameter
    {
        [SerializeField] private string _name;
        [NonSerialized] private Blackboard _bb;

        public string name { get { return _name; } set { _name = value; } }
        public Blackboard bb { get { return _bb; } set { _bb = value; } }
        public abstract Type varType { get; }
        protected abstract object boxedValue { get; }

        protected Variable Bound(bool create)
        {
            if (string.IsNullOrEmpty(_name) || _bb == null) return null;
            return _bb.GetVariable(_name) ?? (create ? _bb.AddVariable(_name, varType) : null);
        }

        public override string ToString()
        {
            if (!string.IsNullOrEmpty(_name)) return "$" + _name;
            var v = boxedValue;
            return v == null ? "null" : v.ToString();
        }
    }

    [Serializable]
    public class BBParameter<T> : BBParameter
    {
        [SerializeField] private T _value;

        public BBParameter() { }
        public BBParameter(T value) { _value = value; }

        public override Type varType { get { return typeof(T); } }
        protected override object boxedValue { get { return value; } }

        public T value
        {
            get
            {
                var variable = Bound(false);
                if (variable == null) return _value;
                var v = variable.value;
                return v == null ? default(T) : v is T t ? t : (T)(Variable.Converter(v.GetType(), typeof(T)) ?? throw new InvalidCastException("Variable '" + name + "' is not a " + typeof(T).Name))(v);
            }
            set
            {
                var variable = Bound(true);
                if (variable == null) _value = value;
                else variable.value = value;
            }
        }

        public static implicit operator BBParameter<T>(T value) { return new BBParameter<T>(value); }
    }
}

namespace NodeCanvas.Framework.Internal
{
    [Serializable]
    public class BBObjectParameter : BBParameter<object>
    {
        [NonSerialized] private Type _type;

        public BBObjectParameter() { }
        public BBObjectParameter(Type type) { _type = type; }

        public override Type varType { get { return _type ?? typeof(object); } }
    }
}
