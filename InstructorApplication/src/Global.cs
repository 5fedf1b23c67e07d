namespace InstructorApplication
{
    /// <summary>
    /// The program-wide libraries, one instance each, created on first use: main-window state, session clock and
    /// stopwatch, status, voice conference and plugins.
    /// </summary>
    static class Global
    {
        public static MainWindowLib MainWindowLib { get; } = new MainWindowLib();
        public static SessionLib SessionLib { get; } = new SessionLib();
        public static StatusLib StatusLib { get; } = new StatusLib();
        public static VcaLib VcaLib { get; } = new VcaLib();
        public static PluginManager PluginManager { get; } = new PluginManager();

        /// <summary>Creates the server parameters of the libraries (called from MainViewModel.SetupParameters).</summary>
        public static void SetupParameters()
        {
            SessionLib.SetupParameters();
            StatusLib.SetupParameters();
            VcaLib.SetupParameters();
        }

        /// <summary>Releases the voice-conference link when the program is ended.</summary>
        public static void Dispose()
        {
            VcaLib.Dispose();
        }
    }
}
