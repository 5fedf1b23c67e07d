/*
 * Records start-up timing figures and reports them as Unix millisecond timestamps.
 * OnApplicationStart and OnApplicationReady stamp the local time. The ready call also reads boot
 * and update-service timings that an earlier process left in a JSON config file, then deletes that
 * file. The getters convert the stored DateTimes on each read.
 */
using Lleap.Common.Configs;
using Lleap.Common.Configs.SharedConfigurations;
using Newtonsoft.Json;
using NetDataLib;
using System;
using System.IO;

namespace ObsaVex
{
    #region Dot Net Legacy data
    
    public class IoTDataCollector
    {                
        public long ApplicationStartUnixTimestampMs
        {
            get => ToUnixTimeMs(_applicationStart);
        }

        public long ApplicationReadyUnixTimestampMs
        {            
            get => ToUnixTimeMs(_applicationReady);
        }

        /// <summary>
        /// The stored time stays at DateTime.MaxValue until the file supplies one, so this reports
        /// 0 when no value was read or when the value lies in the future.
        /// </summary>
        public long LleapSimulatorUpdateServiceStartMs
        {            
            get  { return _lleapSimulatorUpdateServiceStart <= DateTime.Now ? ToUnixTimeMs(_lleapSimulatorUpdateServiceStart) : 0; }
        }

        public long LleapSimulatorUpdateServiceReadyMs
        {            
            get  { return _lleapSimulatorUpdateServiceReady <= DateTime.Now ? ToUnixTimeMs(_lleapSimulatorUpdateServiceReady) : 0; } 
        }

        public long BiosBootTimeMs 
        { 
            get => _biosBootTimeMs;
        }

        public long WindowsBootTimeMs
        {
            get => _windowsBootTimeMs;
        }

        public void OnApplicationStart()
        {
            _applicationStart = DateTime.Now;
        }

        public void OnApplicationReady()
        {
            _applicationReady = DateTime.Now;        
            ReadInformationFromLegacyDotNet();            
        }

        private void ReadInformationFromLegacyDotNet()
        {
            try
            {
                // The inner ConfigStore only locates the data folder. The outer one opens
                // IoTData/legacyDotnet.json under it and logs its messages through Log.Info.
                var store = new ConfigStore(message => { Log.Info(message); }, Path.Combine(new ConfigStore(null, null).Build<IBaseFolders>().DataFolder, "IoTData", "legacyDotnet.json"));            

                var lleapsusStart = store.GetValue("BootTime.lleapsus_start");
                if (!string.IsNullOrEmpty(lleapsusStart))
                {
                    // Stored values are JSON-encoded dates, so they are decoded with JsonConvert.
                    _lleapSimulatorUpdateServiceStart = JsonConvert.DeserializeObject<DateTime>(lleapsusStart);
                }

                var lleapsusReady = store.GetValue("BootTime.lleapsus_ready");
                if (!string.IsNullOrEmpty(lleapsusReady))
                {
                    _lleapSimulatorUpdateServiceReady = JsonConvert.DeserializeObject<DateTime>(lleapsusReady);
                }

                // TryParse writes 0 to the field when the key is missing or not a number.
                long.TryParse(store.GetValue("BootTime.bios_3g_boot_ms"), out _biosBootTimeMs);

                long.TryParse(store.GetValue("BootTime.windows_3g_boot_ms"), out _windowsBootTimeMs);

                // Deleting after reading means only one application start picks up these figures.
                // If any read throws first, the file is left in place.
                File.Delete(store.FilePath);
            }
            catch (Exception e)
            {
                // Failures are logged and swallowed, leaving whatever fields were set before the
                // exception.
                Log.Info($"Failed to read legacy dot net iot data: {e}");
            }            
        }

        private static long ToUnixTimeMs(DateTime dateTime)
        {
            // Local or unspecified times are converted to UTC first. A field that was never set
            // holds default(DateTime) and yields a large negative value, not 0.
            var dateTimeOffset = new DateTimeOffset(dateTime.ToUniversalTime());
            return dateTimeOffset.ToUnixTimeMilliseconds();
        }

        private DateTime _applicationStart;
        private DateTime _applicationReady;
        private DateTime _lleapSimulatorUpdateServiceStart = DateTime.MaxValue;
        private DateTime _lleapSimulatorUpdateServiceReady = DateTime.MaxValue;
        private long _biosBootTimeMs;
        private long _windowsBootTimeMs;
    }

    #endregion

}
