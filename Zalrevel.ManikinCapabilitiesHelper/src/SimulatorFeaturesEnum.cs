/*
 * Lists simulator features with implicit values counting up from 0; inserting a member renumbers
 * every member after it.
 */
namespace Zalrevel.ManikinCapabilitiesHelper
{
    public enum SimulatorFeaturesEnum
    {
        ReplaceableHeadSkin,
        Fertile,
        /// <summary>
        /// This has value 2, so an unset field of this enum holds ReplaceableHeadSkin, not
        /// NotDefined.
        /// </summary>
        NotDefined,
        Airway,
        ReplaceableFace,
        AdultBleeding,
        MaternalMonitor,
        CephalicModule,
        BreechModule,
        DELIVERY_MODULE_SYSTEM,
        DELIVERY_MODULE_CEPHALIC,
        DELIVERY_MODULE_BREECH,
    }
}
