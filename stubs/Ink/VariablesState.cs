// Replacement for the ink runtime (Ink.Runtime): the story's global (VAR) variables, as boxed
// int, float, string or bool values.
using System;
using System.Collections.Generic;

namespace Ink.Runtime
{
    public class VariablesState
    {
        internal readonly Dictionary<string, object> Globals = new Dictionary<string, object>();

        internal VariablesState()
        {
        }

        // Null when the variable is not declared; setting an undeclared variable throws.
        public object this[string variableName]
        {
            get
            {
                object value;
                return Globals.TryGetValue(variableName, out value) ? value : null;
            }
            set
            {
                if (!Globals.ContainsKey(variableName))
                {
                    throw new InvalidOperationException("Cannot set ink variable '" + variableName + "': it is not declared in the story.");
                }
                Globals[variableName] = CheckValue(value);
            }
        }

        internal static object CheckValue(object value)
        {
            if (value is double)
            {
                return (float)(double)value;
            }
            if (value is int || value is float || value is string || value is bool)
            {
                return value;
            }
            throw new ArgumentException("ink variables hold int, float, string or bool values, not " + (value == null ? "null" : value.GetType().Name) + ".");
        }
    }
}
