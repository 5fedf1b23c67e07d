// Stand-in for Zalrevel.ScenarioFileLib (more of its Enumerations): the string forms of the convulsion and muscle
// tone enums. Working replacement (logic): as for the other enums, the string form is the value's name.
namespace Zalrevel.ScenarioFileLib
{
    public static partial class Enumerations
    {
        public static string ConvulsionTypeEnumToString(ConvulsionTypeEnum value) => value.ToString();

        public static string MuscleToneTypeEnumToString(MuscleToneTypeEnum value) => value.ToString();
    }
}
