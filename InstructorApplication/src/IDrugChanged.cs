namespace InstructorApplication;

/// <summary>
/// Describes a change to a drug delivery: the drug, the route, the amount given so far and the time
/// left.
/// </summary>
interface IDrugChanged {
    /// <summary>
    /// Drug ID
    /// </summary>
    string DrugId { get; }

    /// <summary>
    /// Route ID
    /// </summary>
    string RouteId { get; }

    /// <summary>
    /// Dose And Unit So Far
    /// </summary>
    string DoseAndUnitSoFar { get; }

    /// <summary>
    /// Seconds Remaining
    /// </summary>
    int SecondsRemaining { get; }
}
