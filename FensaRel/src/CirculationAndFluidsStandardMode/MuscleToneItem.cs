using static Zalrevel.ScenarioFileLib.Enumerations;

namespace FensaRel.CirculationAndFluidsStandardMode
{
    /// <summary>
    /// Represents an item in the Muscle Tone dropdown (ComboBox)
    /// </summary>
    public class MuscleToneItem
    {
        /// <summary>
        /// Display text shown in the muscle tone ComboBox; Type is the value stored in the
        /// scenario.
        /// </summary>
        public string Name { get; set; }
        public MuscleToneTypeEnum Type { get; set; }
    }
}
