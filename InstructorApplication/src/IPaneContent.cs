namespace InstructorApplication;

/// <summary>
/// Exposes the object that a pane shows.
/// </summary>
interface IPaneContent {
    /// <summary>
    /// Content
    /// </summary>
    object Content { get; }
}
