// Replacement for the ink runtime (Ink.Runtime): the story's global (VAR) variables, as boxed
// int or string values.
using System.Collections.Generic;

namespace Ink.Runtime
{
    public class VariablesState
    {
        internal readonly Dictionary<string, object> Globals = new Dictionary<string, object>();

        internal VariablesState()
        {
        }

        // Null when the variable is not declared.
        public object this[string variableName]
        {
            get
            {
                object value;
                return Globals.TryGetValue(variableName, out value) ? value : null;
            }
        }
    }
}
