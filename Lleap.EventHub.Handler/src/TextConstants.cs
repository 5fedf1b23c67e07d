namespace Lleap.EventHub.Handler
{
    /// <summary>
    ///     Texts of the exceptions and log entries raised by the event hub handler
    /// </summary>
    public static class TextConstants
    {
        /// <summary>
        /// The first call of Instance must pass the assembly, and every later call must not.
        /// </summary>
        public const string MissingAssemblyExceptionText =
            "The event hub handler has not been started: the first call of Instance must provide the application's assembly";

        public const string AssemblyAlreadyProvidedExceptionText =
            "The event hub handler has already been started: later calls of Instance must not provide an assembly";

        /// <summary>
        /// Session starts and ends must alternate, beginning with a start.
        /// </summary>
        public const string ApplicationSessionAlreadyRegisteredText =
            "An application session start has already been sent; send the session end first";

        public const string ApplicationSessionStartNotRegisteredText =
            "No application session start has been sent; send the session start first";

        public const string StringIsNullOrEmptyExceptionText = "The text is null or empty";

        public const string DiagnosticDataNullExceptionText =
            "Caller member name, file path and line number are required";

        public const string GlobalClickEventHandlingExceptionText = "The click event could not be sent";

        public const string BiosNotFoundText = "The BIOS UUID could not be read";
    }
}
