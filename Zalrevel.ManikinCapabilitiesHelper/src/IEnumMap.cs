/*
 * Declares a string key-to-value lookup in both directions, plus a choice list, an emptiness flag
 * and a value-presence test.
 */
using System;
using System.Collections.Generic;

namespace Zalrevel.ManikinCapabilitiesHelper
{
    public interface IEnumMap
    {
        String LookUp(string key);
        String ReverseLookUp(string value);

        List<ManikinCapabilitiesHelper.ChoiceItem> GetChoices();

        bool IsEmpty { get; }

        bool ValueExist(string value);
    }
}
