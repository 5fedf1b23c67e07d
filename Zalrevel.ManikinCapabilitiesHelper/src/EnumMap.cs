using System.Collections.Generic;
using System.Linq;

namespace Zalrevel.ManikinCapabilitiesHelper
{
    /// <summary>
    /// The choices of one response for one manikin, mapping each choice name to the value sent for it.
    /// </summary>
    class EnumMap : IEnumMap
    {
        readonly List<ChoiceItem> choices;

        public EnumMap(List<ChoiceItem> choices)
        {
            this.choices = choices;
        }

        /// <summary>The value of the named choice; null when there is no such choice.</summary>
        public string LookUp(string key)
        {
            return choices.FirstOrDefault(c => c.Name == key)?.Value;
        }

        /// <summary>The name of the first choice sent as this value; null when none is.</summary>
        public string ReverseLookUp(string value)
        {
            return choices.FirstOrDefault(c => c.Value == value)?.Name;
        }

        public List<ChoiceItem> GetChoices()
        {
            return new List<ChoiceItem>(choices);
        }

        public bool IsEmpty => choices.Count == 0;

        public bool ValueExist(string value)
        {
            return choices.Any(c => c.Value == value);
        }
    }
}
