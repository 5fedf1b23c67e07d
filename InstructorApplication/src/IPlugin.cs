namespace InstructorApplication;

/// <summary>
/// Plugins are built by Create, which comes before their Content is shown.
/// </summary>
interface IPlugin {
    /// <summary>
    /// Display Name
    /// </summary>
    string DisplayName { get; }

    /// <summary>
    /// Init Control
    /// </summary>
    void Create();

    /// <summary>
    /// Set up Parameters
    /// </summary>
    void SetupParameters();

    /// <summary>
    /// Prepare to close
    /// </summary>
    void PrepareToClose();

    /// <summary>
    /// Content
    /// </summary>
    object Content { get; }
}
