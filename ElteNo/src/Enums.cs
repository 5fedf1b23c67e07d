/*
 * Declares two enumerations whose values are implicit and count up from zero, so inserting or
 * reordering members renumbers every later member.
 */
using System;

namespace ElteNo {
  public enum One23Category { T, M, X }

  /// <summary>
  /// An unset ItemCategory is Check (0), not the member named Default, which is 28.
  /// </summary>
  public enum ItemCategory {
    Check,
    Drug,
    Intubate,
    Blood,
    Treatment,
    Transfer,
    Automatic,
    Initial_Assessment,
    Airway,
    Breathing,
    Circulation,
    Disability,
    Environment,
    Medication,
    Other,

    Intubation,
    Oxygen_Therapy,
    Ecg,
    Capnometer,
    Blood_pressure,
    Blood_sample,
    Spineboard,
    Cricoid,
    Suction,
    Urinary_catheter,
    Bed,
    Marking,
    Empty,
    Default
  }
}
