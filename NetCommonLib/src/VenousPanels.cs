/*
 * Names venous test panels as single-bit values, so several panels can be combined with bitwise
 * OR.
 */
namespace NetCommonLib
{
    public enum VenousPanels
    {
        NO_PANEL = 0x00000000,
        COMPREHENSIVE_METABOLIC_PANEL = 0x00000001,
        BASIC_METABOLIC_PANEL = 0x00000002,
        ELECTROLYTE_PANEL = 0x00000004,
        LIVER_PANEL = 0x00000008,
        LIPID_PANEL = 0x00000010,
        COMPLETE_BLOOD_COUNT = 0x00000020,
        COAGULATION_PANEL = 0x00000040,
        /// <summary>
        /// Sets all low 16 bits, including bits that no named panel uses.
        /// </summary>
        ALL_PANELS = 0x0000FFFF
    }
}
