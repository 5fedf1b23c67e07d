/*
 * Holds two process-wide lists of scenario names in public static fields that any code can change.
 */
using System.Collections.Generic;

namespace FensaRel.LoginManagers
{
    public static class CustomScenarioFilter
    {
        public static List<string> ForcedScenarios = new List<string>();
        public static List<string> FoundScenarios = new List<string>();        
    }
}
