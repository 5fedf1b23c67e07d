namespace InstructorApplication;

/// <summary>
/// Supplies the item size and iconic state that event items use. Update passes whether attention is
/// needed.
/// </summary>
public interface IStateEventParent {
    /// <summary>
    /// Item Width
    /// </summary>
    double ItemWidth { get; }

    /// <summary>
    /// Item Height
    /// </summary>
    double ItemHeight { get; }

    /// <summary>
    /// Is Iconic
    /// </summary>
    bool IsIconic { get; }

    /// <summary>
    /// Update
    /// </summary>
    void Update(bool attention);
}
