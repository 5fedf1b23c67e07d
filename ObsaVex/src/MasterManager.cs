/*
 * Tracks which client process is the session master, and the master's wall clock, through
 * server-authoritative mirrored parameters. A lazily created single instance registers those
 * parameters in its constructor and listens on the master id and master local time. When the
 * master id equals this process's id, the handler publishes this machine's long time pattern and
 * its local time. Every client that then receives a non-zero local time derives masterUtcOffset
 * from it. getMastersNow and getMastersNowAsString use that offset, and the debrief-system
 * properties interpret the TypeOfDebriefSystem string.
 */
using System;
using System.Globalization;
using System.Diagnostics;
using System.ComponentModel;

using UnifiedTools_CS;
using NetDataLib;
using NetClientLib;

using NetParamLibCS;
using AvsParametersLib;

namespace ObsaVex
{
	public class MasterManager
	{
        /// <summary>
        /// The last three names match the exact strings compared by IsUsingSessionViewer,
        /// IsUsingSimViewServer and IsUsingSimCaptureServer.
        /// </summary>
        public enum DebriefSystemTypeEnum { None, SessionViewer, SimViewServer, SimCapture };

        public NetParamLibCS.ParameterDocValue<String> masterClientDoc;
        public NetParamLibCS.ParameterDocValue<Int32> masterLocalTime;
        public NetParamLibCS.ParameterDocValue<string> masterTimeFormat;
        public NetParamLibCS.ParameterDocValue<string> avs2ServerNameDoc;
        public NetParamLibCS.ParameterDocValue<string> typeOfDebriefingSystem;
        public NetParamLibCS.ParameterDocValue<Int32> recordingEventDoc;
        public NetParamLibCS.ParameterDocValue<string> avs2SessionID;

        private static MasterManager instance = null;
		/// <summary>
		/// Creates the instance on the first call and returns that same instance afterwards, so the
		/// parameters are registered only once.
		/// </summary>
		public static MasterManager get()
		{
			if(instance == null)
			{
				instance = new MasterManager();
			}
			return instance;
		}

		/// <summary>
		/// Seconds to add to UTC to get the master's wall clock; it starts equal to the local
		/// offset until a master local time arrives.
		/// </summary>
		private int masterUtcOffset = 0;
		/// <summary>
		/// Seconds between this machine's local time and UTC, set once in the constructor.
		/// </summary>
		private int localUtcOffset = 0;

		private MasterManager()
		{
			masterClientDoc = (ParameterDocValue<String>)ParameterMaker.sGet().createServerMirrorParameter( SessionManager.ParameterListName, "SAPS_masterId", ParameterType.STRING, SendBehavior.SERVERAUTH );
			masterClientDoc.AddValueListener( new System.ComponentModel.PropertyChangedEventHandler(masterIdChanged) );

            masterLocalTime = (ParameterDocValue<Int32>)ParameterMaker.sGet().createServerMirrorParameter( SessionManager.ParameterListName, "SAPS_masterLocalTime", ParameterType.STRING, SendBehavior.SERVERAUTH );
            masterLocalTime.AddValueListener(new System.ComponentModel.PropertyChangedEventHandler(masterLocalTimeChanged) );

            masterTimeFormat = (ParameterDocValue<String>)ParameterMaker.sGet().createServerMirrorParameter( SessionManager.ParameterListName, "SAPS_masterTimeFormat", ParameterType.STRING, SendBehavior.SERVERAUTH );

            // This block will throw an error if param doesn't exist... not really an error...
            try
            {
                // If this creation throws, typeOfDebriefingSystem stays null, so
                // IsUsingDebriefSystem and the three IsUsing properties return false and
                // GetDebriefSystem returns None.
                typeOfDebriefingSystem = (ParameterDocValue<String>)ParameterMaker.sGet().createServerMirrorParameter( SessionManager.ParameterListName, "TypeOfDebriefSystem", ParameterType.STRING, SendBehavior.SERVERAUTH );
            }
            catch (System.Exception)
            {
            }

            avs2ServerNameDoc = (ParameterDocValue<String>)ParameterMaker.sGet().createServerMirrorParameter(SessionManager.ParameterListName, "SAPS_AVS2ServerName", ParameterType.STRING, SendBehavior.SERVERAUTH);
            recordingEventDoc = (ParameterDocValue<Int32>)ParameterMaker.sGet().createServerMirrorParameter(SessionManager.ParameterListName, "SAPS Video Recording Event", ParameterType.STRING, SendBehavior.SERVERAUTH);
            avs2SessionID = (ParameterDocValue<String>)ParameterMaker.sGet().createServerMirrorParameter(SessionManager.ParameterListName, "SAPS_AVS2SessionID", ParameterType.STRING, SendBehavior.SERVERAUTH);
            // Local minus UTC gives the machine's zone offset, e.g. UTC+2 gives 7200 seconds after
            // rounding.
            TimeSpan offset = DateTime.Now - DateTime.UtcNow;
			localUtcOffset = (int) Math.Round( offset.TotalSeconds );
			// Until a master publishes its time, the master is assumed to be in this machine's
			// zone.
			masterUtcOffset = localUtcOffset;
		}

        #region SAPS event handling
        public event System.Action SessionEndedByOthers;
        #endregion

		public static String getOwnMasterId()
		{
			// Appending the process id makes two processes on the same computer produce different
			// ids.
			return NetDataLib.HostNameInfo.GetActualComputerName() + " " + System.Diagnostics.Process.GetCurrentProcess().Id;
		}

		public void clearMasterId()
		{
			// Clears the id whoever owns it, unlike removeMeAsMasterManager.
			if ( masterClientDoc != null ) masterClientDoc.paramValue = "";
		}
		public void removeMeAsMasterManager()
		{
			if ( masterClientDoc != null )
			{
				// Only the process whose id is stored can clear it here; other processes leave it
				// untouched.
				if ( masterClientDoc.paramValue.Equals( getOwnMasterId() ) )
					masterClientDoc.paramValue = "";
			}
		}
		public long getMastersNow()
		{
            DateTime utcNow = DateTime.UtcNow;
			// Seconds since the Unix epoch in UTC; the offset then turns this into the master's
			// wall-clock seconds, e.g. 1000 with an offset of 3600 gives 4600.
			long unixTimeStampNow = (long)Math.Round( (utcNow - new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc )).TotalSeconds );
			return unixTimeStampNow + masterUtcOffset;
		}

        // http://msdn.microsoft.com/en-us/library/1wyb80h2.aspx
        public string getMastersNowAsString(bool forceSkipSeconds, bool forceUseSeconds)
        {
            // Falls back to 24-hour hours and minutes when the format parameter is empty.
            string formatStr = "HH:mm";

            if (masterTimeFormat != null && masterTimeFormat.paramValue.Length > 0)
            {
                // time
                if (masterTimeFormat.paramValue.Contains("h"))
                {
                    formatStr = "hh:";
                }
                else
                {
                    formatStr = "HH:";
                }
                formatStr += "mm";

                // seconds
                if(forceUseSeconds || (!forceSkipSeconds && masterTimeFormat.paramValue.Contains("s")))
                {
                    formatStr += ":ss";
                }

                // time indicator
                if (masterTimeFormat.paramValue.Contains("t"))
                {
                    formatStr += " tt";
                }
            }

            // Adding the offset to UtcNow yields the master's wall time, which is formatted as is
            // without any zone conversion.
            DateTime masterDT = DateTime.UtcNow + TimeSpan.FromSeconds(masterUtcOffset);
            return masterDT.ToString(formatStr);
        }

        public bool IsUsingDebriefSystem()
        {
            // Any non-empty value counts, even one that matches none of the three known names.
            return typeOfDebriefingSystem != null && typeOfDebriefingSystem.paramValue.Length > 0;
        }

        public bool IsUsingSimCaptureServer { get { return typeOfDebriefingSystem != null && typeOfDebriefingSystem.paramValue == "SimCapture"; } }
        public bool IsUsingSimViewServer { get { return typeOfDebriefingSystem != null && typeOfDebriefingSystem.paramValue == "SimViewServer"; } }
        public bool IsUsingSessionViewer { get { return typeOfDebriefingSystem != null && typeOfDebriefingSystem.paramValue == "SessionViewer"; } }
        /// <summary>
        /// The three names are distinct strings, so at most one check can match; a non-empty
        /// unknown name returns None even though IsUsingDebriefSystem is true.
        /// </summary>
        public DebriefSystemTypeEnum GetDebriefSystem()
        {
            if (IsUsingSessionViewer)
            {
                return DebriefSystemTypeEnum.SessionViewer;
            }
            else
                if (IsUsingSimViewServer)
            {
                return DebriefSystemTypeEnum.SimViewServer;
            }
            else
                if (IsUsingSimCaptureServer)
            {
                return DebriefSystemTypeEnum.SimCapture;
            }
            
            return DebriefSystemTypeEnum.None;
        }

        /// <summary>
        /// Runs when the master id changes. The master publishes its time format and local time,
        /// while any other client treats an emptied id as the end of the session.
        /// </summary>
        private void masterIdChanged( object sender, System.EventArgs args )
        {
            if ( masterClientDoc != null )
            {
                if ( masterClientDoc.paramValue.Equals( getOwnMasterId() ) )
                {
                    DateTimeFormatInfo userPreferences = DateTimeFormatInfo.CurrentInfo;
                    // This will check if the PC is using the 12 or 24 hour format
                    
                    masterTimeFormat.paramValue = userPreferences.LongTimePattern;

                    // Subtracting a UTC-kind epoch from local Now ignores the kinds, so the result
                    // is local wall-clock seconds, e.g. Unix time plus 3600 in UTC+1.
                    TimeSpan offset = DateTime.Now - new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc );
                    masterLocalTime.paramValue = (Int32) Math.Round( offset.TotalSeconds );
                }
                else
                    if (masterClientDoc.paramValue.Length == 0 && SessionEndedByOthers != null)
                    {
                        SessionEndedByOthers();
                    }
            }
        }

		private void masterLocalTimeChanged( object sender, System.EventArgs args )
        {
            // Zero means no time has been published yet, so masterIdChanged is rerun to let this
            // process publish if it is the master.
            if (masterLocalTime.paramValue == 0)
            {
                masterIdChanged(null, null);
            }
            else
            {
                TimeSpan utcOffset = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                // Master wall-clock seconds minus this machine's UTC seconds, e.g. 4600 received
                // at Unix time 1005 gives an offset of 3595, which also absorbs delivery delay and
                // clock skew.
                masterUtcOffset = masterLocalTime.paramValue - (int)Math.Round(utcOffset.TotalSeconds);
            }
        }
	}
}
