/*
 * Defines enums for CTG pattern kinds, display regions with explicit values 1 to 3, and preset
 * sources.
 */
using System.Web;
using SapsCommonResources;

namespace FensaRel.Ctg
{
    public enum PatternType
    {
        Preset,
        FHRPattern,
        BVPattern,
        UAPattern,
    }

    public enum CtgDisplayRegion
    {
        US = 3,
        CH = 2,
        NonUS = 1
    }

    public enum CtgPresetSource
    {
        Local,
        Simulation,
        Server
    }
}
