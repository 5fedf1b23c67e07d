namespace ManikinCapabilitiesHelperCsNet
{
    /// <summary>
    /// Numeric limits of a response for one manikin, its default, and the decimals its values are shown with.
    /// </summary>
    public class ResponseRange
    {
        public double Min { get; set; }

        public double Max { get; set; }

        public double Default { get; set; }

        public int Decimals { get; set; }
    }
}
