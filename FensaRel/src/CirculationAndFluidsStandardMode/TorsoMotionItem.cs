namespace FensaRel.CirculationAndFluidsStandardMode
{
    /// <summary>
    /// Represents an item in the Torso Motion dropdown (ComboBox)
    /// </summary>
    public class TorsoMotionItem
    {
        public string Name { get; set; }
        /// <summary>
        /// Numeric torso motion value paired with the display Name shown in the ComboBox.
        /// </summary>
        public int Value { get; set; }
    }
}
