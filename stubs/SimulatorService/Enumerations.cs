// Stand-in for the outside library SimulatorService (its Enumerations namespace): the enums FensaRel's panels
// pass to the services. Plain stand-in (simulator).
namespace SimulatorService.Enumerations
{
    /// <summary>Lung recruitment (open-breaths) modes; 4 and 7 are the values the airway sliders' XAML sends.</summary>
    public enum LungRecruitmentEnum
    {
        Off = 0,
        BagCompliance = 1,
        CaseSpecific = 4,
        Permanent = 7,
    }
}
