// Stand-in for the outside library SimulatorService (its enum helpers): the string forms of scenario enums, called
// as extension methods by FensaRel's standard-mode panels. Working replacement (logic): each gives the
// ScenarioFileLib string form of the value.
using ScenarioEnums = Zalrevel.ScenarioFileLib.Enumerations;

namespace SimulatorService
{
    public static class EnumExtensions
    {
        public static string AllResponsesEnumToString(this ScenarioEnums.AllResponsesEnum value)
        {
            return ScenarioEnums.AllResponsesEnumToString(value);
        }

        public static string UrineFlowEnumToString(this ScenarioEnums.UrineFlowEnum value)
        {
            return ScenarioEnums.UrineFlowEnumToString(value);
        }
    }
}
