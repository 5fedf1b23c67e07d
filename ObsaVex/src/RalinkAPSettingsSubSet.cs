/*
 * Reads wireless access-point settings from a network adapter's registry entry into string fields,
 * and moves them to and from one XML element. The adapter entry is the first numbered subkey of a
 * fixed adapter-class key under HKLM that has an SSID value and whose NetCfgInstanceId matches a
 * present network interface. In infrastructure mode, OpMode "0", several values are taken from its
 * Profile\Station\DEFAULT subkey instead. GetChannel and ReadSubsetFromRegistry read the registry
 * directly rather than these fields.
 */
using System;
using System.Text;
using System.Net;
using Microsoft.Win32;
using System.Xml;
using System.Xml.Serialization;
using NetClientLib;

namespace ObsaVex
{
	/// <summary>
	/// The main reason for this class is to enable reading and parsing of parameters
	/// that are spread over two subkeys.
	/// </summary>
	public class RalinkAPSettingsSubSet
	{
		/// <summary>
		/// Values are kept as text. A value missing from the registry reads as "0". SecurityKey and
		/// the IP fields are filled only from XML or by the fallback branch of
		/// ReadSettingsFromRegistry.
		/// </summary>
		string NetworkType;
		string DeviceDescription;
		string CountryRegion;
		string CountryRegionABand;
		string OpMode;
		string WirelessMode;
		string Channel;
		string SSID;
		string HideSSID;
		string Radio;
		string AuthenType;
		string Encryption;
		string SecurityKey;
		string IPAddress;
		string DHCPEnabled;
		string SubnetMask;
		string DefaultGateway;
		string NameServer;


        string adapterId = null;

        /// <summary>
        /// The path is relative to the adapter's subkey.
        /// </summary>
        const string DefaultProfileRegistryPath = @"Profile\Station\DEFAULT";

		public RalinkAPSettingsSubSet()
		{
		}
		
		public string GetDeviceDescription()
		{
			return DeviceDescription;
		}

		public bool IsOPMode()
		{
			// True only for the exact text "1"; before any read, OpMode is null and this returns
			// false.
			return OpMode=="1";
		}

		public uint GetChannel()
		{
			// this will do that now, because when it is read from the computer, it
			// doesn't look to see if there's a profile, and then takes out what it needs
			// from there.
			var channel = ReadSubsetFromRegistry(new string[]{"Channel"});

		    try
		    {
		        string ch;
		        if (channel.TryGetValue("Channel", out ch))
		        {
	                // Any missing adapter, missing value or unparsable text yields 0, because a
	                // missing value reads as "0" and parse errors are caught.
	                return uint.Parse(ch);
		        }
		        return 0;
		    }
		    catch (Exception)
		    {
		        return 0;
		    }
		}

        public void SetChannel(uint newChannel)
        {
            // Changes only the field, which export then writes; the registry is not touched.
            Channel = newChannel.ToString();
        }

		public void ExportCompleteProfile(XmlWriter xw)
 		{
			// The element order must match ReadSettingsFromXML, which reads the elements strictly
			// in sequence. DeviceDescription is written under the name ActiveDevice.
			xw.WriteStartElement("RalinkAPSettings");

			xw.WriteElementString("NetworkType", NetworkType);
			xw.WriteElementString("ActiveDevice", DeviceDescription);
			xw.WriteElementString("CountryRegion", CountryRegion);
			xw.WriteElementString("CountryRegionABand", CountryRegionABand);
			xw.WriteElementString("OpMode", OpMode);
			xw.WriteElementString("WirelessMode", WirelessMode);
			xw.WriteElementString("Channel", Channel);
			xw.WriteElementString("SSID", SSID);
			xw.WriteElementString("HideSSID", HideSSID);
			xw.WriteElementString("Radio", Radio);
			xw.WriteElementString("AuthenType", AuthenType);
			xw.WriteElementString("Encryption", Encryption);
			xw.WriteElementString("SecurityKey", SecurityKey);
			xw.WriteElementString("IPAddress", IPAddress);
			xw.WriteElementString("DHCPEnabled", DHCPEnabled);
			xw.WriteElementString("SubnetMask", SubnetMask);
			xw.WriteElementString("DefaultGateway", DefaultGateway);
			xw.WriteElementString("NameServer", NameServer);
         
			xw.WriteEndElement(); 
		}

		public static string GetDriverDesc()
		{
			// Null when no matching adapter is found, or when DriverDesc is missing or is not a
			// string.
			var key = FindRegistryKeyWithAPSettings();

			if (key == null)
				return null;

			return key.GetValue("DriverDesc") as string;
		}

		private static RegistryKey FindRegistryKeyWithAPSettings()
		{
			RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Class\{4D36E972-E325-11CE-BFC1-08002bE10318}");
			System.Net.NetworkInformation.NetworkInterface[] networkInterfaces = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();

			// Subkeys are tried as four-digit zero-padded indices (index 7 gives "0007"), and the
			// search stops at the first index that does not exist. A gap therefore ends the
			// search. If the class key itself cannot be opened, key is null and the first
			// OpenSubKey throws.
			for (int keyindex = 0; ; keyindex++)
			{
				// The subkey is opened read-only, so no write access to HKLM is needed.
				RegistryKey subKey = key.OpenSubKey(keyindex.ToString("d4"), false);
				if (subKey == null)
					break;
			
				if (subKey.GetValue("SSID") != null)
				{
					
					string CfgId = subKey.GetValue("NetCfgInstanceId") as string;

					foreach (System.Net.NetworkInformation.NetworkInterface interf in networkInterfaces)
					{
						// Returns the first qualifying subkey, compared with ordinal,
						// case-sensitive string equality.
						if (interf.Id.ToString() == CfgId)
						{
                            return subKey;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// This function reads a couple specific subkeys, without connecting to localholst
		/// </summary>
		public System.Collections.Generic.Dictionary<string, string> ReadSubsetFromRegistry(string[] keys)
		{
            RegistryKey key = FindRegistryKeyWithAPSettings();
			System.Collections.Generic.Dictionary<string, string> map = new System.Collections.Generic.Dictionary<string, string>();

			if (key != null)
			{
				foreach (string keyName in keys)
				{
					// Dictionary.Add throws on a duplicate name in keys. With no adapter, the map
					// comes back empty.
					map.Add(keyName, key.GetValue(keyName,0).ToString());
				}		
			}

			return map;
		}

        private RegistryKey GetOrCreateDefaultProfileRegistryKey(RegistryKey rootKey, bool writeable, bool adhoc)
        {
            // Only opens the subkey and creates nothing. The result is null when the subkey is
            // missing.
            return rootKey.OpenSubKey(DefaultProfileRegistryPath, writeable);
        }

        private string AsciiString2Hex(string str)
        {
            StringBuilder sb = new StringBuilder();
            foreach (Char c in str) 
            {
                 // Each character becomes at least two lowercase hex digits; "AB" gives "4142".
                 // Characters above 0xFF produce more digits.
                 sb.Append( string.Format("{0:x2}",Convert.ToUInt32(Convert.ToInt64(c))));
            } 
            return sb.ToString();
        }

        private string HexString2Ascii(string str)
        {
            StringBuilder sb = new StringBuilder();
            // Reads two hex digits at a time, so a trailing odd digit is ignored ("4142F" gives
            // "AB"). Any pair that is not hex returns null.
            for (int i = 0; i <= str.Length - 2; i+=2)
            {
                int value=0;
                if (!int.TryParse(str.Substring(i,2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out value))
                {
                    return null;
                }

                sb.Append(Convert.ToString(Convert.ToChar(value)));
            }
            return sb.ToString();
        }

		/// <summary>
		/// We want to read the complete subset of subkeys.
		/// </summary>
		public void ReadSettingsFromRegistry()
		{
            RegistryKey key = FindRegistryKeyWithAPSettings();
			// With no adapter found, every field keeps its previous value.
			if (key == null)
				return;

		    NetworkType = key.GetValue("NetworkType", 0).ToString();
		    DeviceDescription = key.GetValue("DriverDesc", 0).ToString();
		    CountryRegion = key.GetValue("CountryRegion", 0).ToString();
		    CountryRegionABand = key.GetValue("CountryRegionABand", 0).ToString();
		    OpMode = key.GetValue("OpMode", 0).ToString();
		    WirelessMode = key.GetValue("WirelessMode", 0).ToString();
		    Channel = key.GetValue("Channel", 0).ToString();
		    SSID = key.GetValue("SSID", 0).ToString();
		    HideSSID = key.GetValue("HideSSID", 0).ToString();
		    Radio = key.GetValue("Radio", 0).ToString();
		    AuthenType = key.GetValue("AuthenType", 0).ToString();
		    Encryption = key.GetValue("Encryption", 0).ToString();
            adapterId = key.GetValue("NetCfgInstanceId") as string;

		    // Infrastructure mode overlays SSID, Encryption, AuthenType, NetworkType and Channel
		    // with values from the DEFAULT profile subkey.
		    if (OpMode == "0") // if infrastructure mode
		    {
                RegistryKey defaultProfileKey = GetOrCreateDefaultProfileRegistryKey(key, false, false);
                if (defaultProfileKey != null)
		        {
		            SSID = defaultProfileKey.GetValue("SSID", "").ToString();
		            Encryption = defaultProfileKey.GetValue("Encryption", 0).ToString();
		            AuthenType = defaultProfileKey.GetValue("AuthenType", 0).ToString();
		            NetworkType = defaultProfileKey.GetValue("NetworkType", 1).ToString();
		            // A missing Channel value keeps the channel already read from the adapter key.
		            Channel = defaultProfileKey.GetValue("Channel", Channel).ToString();

                    // An empty SSID is replaced by an error text, and the method returns. The
                    // other overlaid values have already been applied.
                    if (SSID == null || SSID.Length == 0)
                    {
                        SSID = "Error: DEFAULT Ralink profile missing on server";
                        return;
                    }
                }
                else
                {
                    // Without the DEFAULT subkey, an error text and fixed fallback values are
                    // used, including channel 6 and NetworkType 1.
                    SSID = "Error: Unable to create DEFAULT Ralink profile on server";
		            Encryption = "0";
		            AuthenType = "0";
		            SecurityKey = "";
		            NetworkType = "1";
		            Channel = "6";
                }
		    }
        }

		/// <summary>
		/// We want to read the complete subset of subkeys that are enclosed in one xml element.
		/// </summary>
		public void ReadSettingsFromXML(XmlReader xr)
		{
			// Consumes the wrapper element, then expects each child in the exact order export
			// writes them. ReadElementString throws XmlException when a name does not match.
			xr.ReadStartElement();

			NetworkType = xr.ReadElementString("NetworkType").ToString();
			DeviceDescription = xr.ReadElementString("ActiveDevice").ToString();
			CountryRegion = xr.ReadElementString("CountryRegion").ToString();
			CountryRegionABand = xr.ReadElementString("CountryRegionABand").ToString();
			OpMode = xr.ReadElementString("OpMode").ToString();
			WirelessMode = xr.ReadElementString("WirelessMode").ToString();
			Channel = xr.ReadElementString("Channel").ToString();
			SSID = xr.ReadElementString("SSID").ToString();
			HideSSID = xr.ReadElementString("HideSSID").ToString();
			Radio = xr.ReadElementString("Radio").ToString();
			AuthenType = xr.ReadElementString("AuthenType").ToString();
			Encryption = xr.ReadElementString("Encryption").ToString();
			SecurityKey = xr.ReadElementString("SecurityKey").ToString();
			IPAddress = xr.ReadElementString("IPAddress").ToString();
			DHCPEnabled = xr.ReadElementString("DHCPEnabled").ToString();
			SubnetMask = xr.ReadElementString("SubnetMask").ToString();
			DefaultGateway = xr.ReadElementString("DefaultGateway").ToString();
			NameServer = xr.ReadElementString("NameServer").ToString();
			
			xr.ReadEndElement();
        }

	}
}
