/*
 * Lists simulator models as an enum with implicit values counted from zero in declaration order.
 */
namespace InstructorApplication.Misc;

/// <summary>
/// The first member is 0 and the last is 19; blank lines add no values.
/// </summary>
public enum IoTSimulator {
    ALS_Simulator,

    Blood_Pressure_Trainer,

    MegaCode_Kelly_Advanced,

    MegaCode_Kelly_Basic,

    MegaCode_Kid,

    Nursing_Anne,

    Nursing_Anne_Simulator,

    Nursing_Baby,

    Premature_Anne,

    Resusci_Anne_Advanced_Skilltrainer,

    Resusci_Anne_QCPR,

    Resusci_Anne_Simulator,

    Resusci_Baby_QCPR_Mk_II,

    SimBaby,

    SimJunior,

    SimMan_ALS,

    SimMom,

    SimNewB,

    SimNewB_Classic,

    Sounds_Trainer,

}
