namespace Zalrevel.ManikinCapabilitiesHelper
{
    /// <summary>
    /// Optional features a simulator may have, which a scenario setting can depend on.
    /// </summary>
    public enum SimulatorFeaturesEnum
    {
        ReplaceableHeadSkin,
        Fertile
    }
}
