namespace Zalrevel.ManikinCapabilitiesHelper
{
    /// <summary>
    /// Physical data for a manikin.
    /// </summary>
    public struct ManikinPhysicalData
    {
        /// <summary>
        /// Body description of a simulator; lengthCm is whole centimetres, while weight and age may
        /// be fractional.
        /// </summary>
        public double weightKg;
        public double ageYear;
        public int lengthCm;
        public bool isMale;
    }

}
