// Stand-in for NetClientLib (the simulator link): members FensaRel's session and scenario panes call
// (issue 10). Plain stand-in (server): user-defined variables are kept in memory by name; a test sets them
// with SetUserDefinedVariable as the running scenario would.
using System;
using System.Collections.Generic;

namespace NetClientLib
{
    public partial class NetClientManager
    {
        private readonly Dictionary<string, string> userDefinedVariables = new Dictionary<string, string>(StringComparer.Ordinal);
        private readonly Dictionary<string, string[]> userDefinedVariableChoices = new Dictionary<string, string[]>(StringComparer.Ordinal);
        private readonly HashSet<string> userDefinedVariableSubscriptions = new HashSet<string>(StringComparer.Ordinal);

        /// <summary>Sets a user-defined variable of the running scenario, with its choices.</summary>
        public void SetUserDefinedVariable(string name, string value, params string[] choices)
        {
            userDefinedVariables[name] = value;
            userDefinedVariableChoices[name] = choices;
        }

        public void SetUserDefinedVariableSubscription(string name, bool subscribe)
        {
            if (subscribe) userDefinedVariableSubscriptions.Add(name);
            else userDefinedVariableSubscriptions.Remove(name);
        }

        public string[] GetUserDefinedVariableChoices(string name)
        {
            string[] choices;
            return userDefinedVariableChoices.TryGetValue(name, out choices) ? choices : new string[0];
        }

        public string GetUserDefinedVariableValue(string name)
        {
            string value;
            return userDefinedVariables.TryGetValue(name, out value) ? value : "";
        }
    }
}

namespace NetClientLib
{
    public partial class NetClientManager
    {
        /// <summary>Log elements changed by the instructor (graded), by id: the XML last sent.</summary>
        public readonly Dictionary<int, string> ChangedLogElements = new Dictionary<int, string>();

        public void changeLogElement(int id, string logElementXml)
        {
            ChangedLogElements[id] = logElementXml;
        }
    }
}
