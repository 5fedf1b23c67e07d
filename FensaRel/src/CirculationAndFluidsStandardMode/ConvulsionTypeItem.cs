using static Zalrevel.ScenarioFileLib.Enumerations;

namespace FensaRel.CirculationAndFluidsStandardMode
{
    /// <summary>
    /// Represents an item in the Convulsion Type dropdown (ComboBox)
    /// </summary>
    public class ConvulsionTypeItem
    {
        /// <summary>
        /// Display text shown in the convulsion type ComboBox; Type is the value stored in the
        /// scenario.
        /// </summary>
        public string Name { get; set; }
        public ConvulsionTypeEnum Type { get; set; }
    }
}
