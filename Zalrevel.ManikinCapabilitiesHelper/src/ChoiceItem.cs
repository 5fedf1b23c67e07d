namespace Zalrevel.ManikinCapabilitiesHelper
{
    /// <summary>
    /// One choice of an enumerated response: its name and the value sent for it (the name itself when the
    /// choice is not mapped).
    /// </summary>
    public class ChoiceItem
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
