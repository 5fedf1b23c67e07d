/*
 * Combinable bit-flag session modes, for example Scenario | RQID equals 6.
 */
using System;

namespace InstructorApplication;

[Flags]
enum SessionModeEnum {
    PatientCase = 1, 
    Scenario = 2,
    RQID = 4,
    QCPR = 16 
}
