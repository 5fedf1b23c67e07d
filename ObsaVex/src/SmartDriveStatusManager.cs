/*
 * Reads health data from the first drive that the SMART library reports, adds a file-system dirty
 * flag taken from fsutil, saves the result as JSON and returns it. CollectData fills a
 * SmartDiskData by looking up each attribute by its exact name through GetAttributeValue. The file
 * it writes is the one GetStorageFile names for the same optional base folder. If no drive is
 * found, it returns null and writes no file. Any exception is logged and also gives null.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using Krugertech.IO.Smart;
using Newtonsoft.Json;
using NRL = NetRpcLib;

namespace ObsaVex
{
    public class SmartDriveStatusManager
    {
        /// <summary>
        /// Path.Combine with a single part returns that part unchanged, so this is the relative
        /// path "Status".
        /// </summary>
        public static string GetAccessFolder()
        {
            return Path.Combine("Status");
        }

        /// <summary>
        /// A null baseFolder falls back to the FolderManager data folder. CollectData uses the same
        /// rule, so both resolve to the same file. An empty string is not null and is used as
        /// given.
        /// </summary>
        public static string GetStorageFile(string baseFolder = null)
        {
            return Path.Combine(baseFolder == null ? FolderManager.Get().GetDataFolder() : baseFolder, "smartdrive.json");
        }

        /// <summary>
        /// Returns the value of the first attribute whose name matches exactly, with case counting.
        /// It gives Current when the attribute has data, and null when it has no data or no name
        /// matches.
        /// </summary>
        static int? GetAttributeValue(Krugertech.IO.Smart.Drive drive, String name) {
            foreach (Krugertech.IO.Smart.SmartAttribute attr in drive.SmartAttributes)
            {
                if (attr.Name != null && attr.Name.Equals(name))
                {
                    return attr.HasData ? attr.Current : (int?) null;
                }
            }
        return null;
    }
    
        public static SmartDiskData CollectData(string baseFolder = null)
        {
            var result = new SmartDiskData();
            try {
                Krugertech.IO.Smart.DriveCollection drives = Krugertech.IO.Smart.SmartDrive.GetDrives();
                if (drives != null && drives.Count > 0) {
                	// Only the first drive in the collection is read. Any other drives are
                	// ignored.
                	Krugertech.IO.Smart.Drive drive = drives[0];

                    // model_family is a fixed literal and firmware_version is left null. Neither
                    // is read from the drive.
                    result.model_family = "Innodisk 3ME4";
                    result.device_model = drive.Model;
                    result.serial_number = drive.Serial;
                    result.uuid = drive.DeviceID;
                    result.firmware_version = null;
                    result.smart_support_is = SmartDiskData.SMART_SUPPORT_AVAILABLE;
                    result.smart_support_enabled = true;
                    // A name that does not match the library's attribute text leaves its field
                    // null. SendSystemDiskEvent later turns such nulls into -1.
                    result.power_on_hours = GetAttributeValue(drive, "Power-on hours count");
                    result.remaining_lifetime_perc = GetAttributeValue(drive, "Device life");
                    result.total_bad_block_count = GetAttributeValue(drive, "Total bad block count");
                    result.host_writes_32MiB = GetAttributeValue(drive, "Life time writes");
                    result.temperature_celsius = GetAttributeValue(drive, "Temperature");
                    result.spare_block_count = GetAttributeValue(drive, "Available reserved space");
                    result.time_collected = DateTime.Now;
                    result.is_ok = drive.IsOK;
                    result.unsafe_shutdown_count = GetAttributeValue(drive, "Unsafe shutdown count");
                    // Runs fsutil through cmd /c with no window and captures its standard output.
                    using (Process proc = new Process())
                    {
                        var startInfo = new ProcessStartInfo();
                        startInfo.UseShellExecute = false;
                        startInfo.RedirectStandardOutput = true;
                        startInfo.FileName = "CMD.exe";
                        startInfo.CreateNoWindow = true;
                        startInfo.Arguments = "/c fsutil dirty query c:";
                        proc.StartInfo = startInfo;

                        proc.Start();
                        // Output is read to the end before WaitForExit, so the child cannot stall
                        // on a full output pipe while this thread waits.
                        String output = proc.StandardOutput.ReadToEnd();
                        proc.WaitForExit();

                        NetDataLib.Log.Info("fsutil dirty query c: => " + output);

                        // "is NOT Dirty" maps to false and "is Dirty" maps to true. Any other
                        // text, such as an error message, maps to null.
                        result.is_repair_required = output.Contains("is NOT Dirty") ? false : (output.Contains("is Dirty") ? true : (bool?) null);
                    }

                    FolderManager fm = FolderManager.Get();
                    string dataFolder = baseFolder == null ? fm.GetDataFolder() : baseFolder;
                    // The folder is created first so that WriteAllText does not fail on a missing
                    // directory.
                    if (Directory.Exists(dataFolder) == false) {
                        Directory.CreateDirectory(dataFolder);
                    }

                    // The previous smartdrive.json is overwritten on each successful call.
                    File.WriteAllText(GetStorageFile(baseFolder), JsonConvert.SerializeObject(result));
                    return result;
    	        }
            }
            catch (Exception ex)
            {
                NetDataLib.Log.Error(ex, "Error getting smart data");
            }
            return null;
        }

        /// <summary>
        /// Newtonsoft writes property names unchanged, so the JSON keys are exactly these
        /// snake_case names. The nullable fields stay null when a value could not be read.
        /// </summary>
        public class SmartDiskData
        {
            /// <summary>
            /// SendSystemDiskEvent compares smart_support_is against this constant to set
            /// HaveSmartSupport.
            /// </summary>
            public const string SMART_SUPPORT_AVAILABLE = "available";
            public const string SMART_SUPPORT_UNAVAILABLE = "unavailable";

            public DateTime time_collected { get; set; }
            public bool is_ok { get; set; }

            public int? unsafe_shutdown_count { get; set; }
            public String model_family { get; set; }
            public String device_model { get; set; }
            public String serial_number { get; set; }
            public String uuid { get; set; }
            public String firmware_version { get; set; }
            public String smart_support_is { get; set; }
            public bool? smart_support_enabled { get; set; }
            public int? power_on_hours { get; set; }
            public int? remaining_lifetime_perc { get; set; }
            public int? total_bad_block_count { get; set; }
            public int? host_writes_32MiB { get; set; }
            public int? temperature_celsius { get; set; }
            public int? spare_block_count { get; set; }
            public bool? is_repair_required { get; set; }
        }
    }
}
