namespace InstructorApplication;

/// <summary>
/// Recording Event
/// </summary>
enum RecordingEvent {
    /// <summary>
    /// Undefined
    /// </summary>
    UNDEFINED,

    /// <summary>
    /// Init
    /// </summary>
    INIT,

    /// <summary>
    /// Record
    /// </summary>
    RECORD,
    
    /// <summary>
    /// Restart
    /// </summary>
    RESTART,

    /// <summary>
    /// Stop
    /// </summary>
    STOP,

    /// <summary>
    /// Stop ignore
    /// </summary>
    STOP_IGNORE,

    /// <summary>
    /// Pause
    /// </summary>
    PAUSE,

    /// <summary>
    /// Resume
    /// </summary>
    RESUME,

    /// <summary>
    /// Debrief
    /// </summary>
    DEBRIEF
}
