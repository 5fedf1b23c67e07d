using NetClientLib;

namespace InstructorApplication;

/// <summary>
/// Parameter-driven GUI parts get the network client, then set up their parameters, follow pause
/// changes and prepare for shutdown.
/// </summary>
interface IParameterContainer {
    /// <summary>
    /// Connection Obtained
    /// </summary>
    /// <param name="con">Net Client</param>
    void ConnectionObtained(INetClient con);

    /// <summary>
    /// Setup Parameters
    /// </summary>
    void SetupParameters();

    /// <summary>
    /// Paused state changed
    /// </summary>
    /// <param name="paused">Set to true to see paused states</param>
    void SetPaused(bool paused);

    /// <summary>
    /// Prepare to close
    /// </summary>
    void PrepareToClose();

    /// <summary>
    /// Update GUI controls based on capabilties
    /// </summary>
    void UpdateGUIFromCapabilities();
}
