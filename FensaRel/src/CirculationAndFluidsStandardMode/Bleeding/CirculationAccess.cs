/*
 * Bundles a manikin's capabilities model, its circulation and fluids manager and its manikin name
 * into one object, so the three can be passed around together.
 */
namespace FensaRel.CirculationAndFluidsStandardMode.Bleeding
{
    public class CirculationAccess
    {
        public Circulation_FluidsManager Circulation { get; set; }
        public Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum Manikin { get; set; }
        public Zalrevel.ManikinCapabilitiesHelper.ManikinCapabilitiesModel Capabilities { get; set; }

        /// <summary>
        /// Stores the three arguments as given, without null checks; the public setters let callers
        /// replace any of them later.
        /// </summary>
        public CirculationAccess(Zalrevel.ManikinCapabilitiesHelper.ManikinCapabilitiesModel capabilities, Circulation_FluidsManager circulation, Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum manikin)
        {
            Capabilities = capabilities;
            Circulation = circulation;
            Manikin = manikin;
        }
    }
}
