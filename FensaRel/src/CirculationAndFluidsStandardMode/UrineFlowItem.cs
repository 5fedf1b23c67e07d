namespace FensaRel.CirculationAndFluidsStandardMode
{
    /// <summary>
    /// Represents an item in the Urine Flow dropdown (ComboBox)
    /// </summary>
    public class UrineFlowItem
    {
        public string Name { get; set; }
        /// <summary>
        /// Urine flow value held as a string, paired with the display Name shown in the ComboBox.
        /// </summary>
        public string Value { get; set; }
    }
}
