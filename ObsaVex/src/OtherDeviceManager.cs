/*
 * Turns an OtherDevice value into translated display text, using a fixed translation key for each
 * listed device. getDeviceText is static and never touches the eagerly created singleton returned
 * by get.
 */
using Zalrevel.Events.Models;
using SapsCommonResources;

namespace ObsaVex
{
    public class OtherDeviceManager
    {
        #region var
        /// <summary>
        /// Created by the static initializer, so get always returns the same instance without a
        /// null check.
        /// </summary>
        private static readonly OtherDeviceManager instance = new OtherDeviceManager();
        #endregion

        public static OtherDeviceManager get() => instance;

        public static string getDeviceText(OtherDevice device)
        {
            switch (device)
            {
                // Each key is "OtherDevice" followed by the device name without its "Device"
                // prefix, e.g. DeviceSuction uses "OtherDeviceSuction".
                case OtherDevice.DeviceTubeHolder:                return Translator.gettextTranslate("OtherDeviceTubeHolder", false);
                case OtherDevice.DeviceMagillForceps:             return Translator.gettextTranslate("OtherDeviceMagillForceps", false);
                case OtherDevice.DeviceSuction:                   return Translator.gettextTranslate("OtherDeviceSuction", false);
                case OtherDevice.DeviceNasogastricTube:           return Translator.gettextTranslate("OtherDeviceNasogastricTube", false);
                case OtherDevice.DeviceOrogastricTube:            return Translator.gettextTranslate("OtherDeviceOrogastricTube", false);
                case OtherDevice.DeviceForeignBody:               return Translator.gettextTranslate("OtherDeviceForeignBody", false);
                case OtherDevice.DeviceIncentiveSpirometer:       return Translator.gettextTranslate("OtherDeviceIncentiveSpirometer", false);
                // Unlisted values return this English literal without going through the
                // translator.
                default:                                          return "Unknown device";
            }
        }
    }
}
