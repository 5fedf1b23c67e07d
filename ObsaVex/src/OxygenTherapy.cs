using SapsCommonResources;

namespace ObsaVex
{
    /// <summary>
    /// The oxygen devices the simulator reports by RFID; the int value is the device id on the
    /// link.
    /// </summary>
    public enum OxygenTherapy
    {
    }

    public class VentilationAndOxygenTherapyManager
    {
        private static readonly VentilationAndOxygenTherapyManager instance = new VentilationAndOxygenTherapyManager();

        public static VentilationAndOxygenTherapyManager get() { return instance; }

        /// <summary>
        /// Parameter initialiser the program registers at start-up. No server parameter of the
        /// ventilation and oxygen devices is named anywhere in the code, so there is none to mirror.
        /// </summary>
        public void SetupParameters()
        {
        }

        /// <summary>
        /// The text of an oxygen device, under the translation key "OxygenTherapy_&lt;id&gt;" as for
        /// the airway devices.
        /// </summary>
        public static string getOxygenMaskNameByType(OxygenTherapy type)
        {
            return Translator.gettextTranslate("OxygenTherapy_" + (int)type, false);
        }
    }
}
