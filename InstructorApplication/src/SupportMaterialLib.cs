/*
 * Decides whether the current session has support material and opens it, preferring a patient-case
 * file over material stored in SimStore under the session's current guid. HasOtherSupportMaterial
 * returns the patient-case file path, or an empty string when not in patient-case mode or when the
 * file does not exist.
 */
using ElteNoPublic.Tools;
using SimStore;
using System;
using System.IO;
using System.Linq;
using NetParamLibCS;
using NetClientLib;
using ObsaVex;

namespace InstructorApplication
{
    static class SupportMaterialLib
    {
        public static bool HasSupportMaterial( bool isPatientCaseMode )
        {
            return SimStoreManager.Instance.HasSupportMaterial( SessionManager.@get().CurrentSimStoreGuid ) || HasOtherSupportMaterial( isPatientCaseMode ) != "";
        }

        static string HasOtherSupportMaterial( bool isPatientCaseMode )
        {
            if( isPatientCaseMode )
            {
                var dir = FolderManager.Get().GetUserPatientsDirectory();
                var name = Path.GetFileNameWithoutExtension( Global.SessionLib.ScenarioName );
                // A scenario named "Case1.xml" gives the file Case1.swf in the user patients
                // directory.
                var path = dir + Path.DirectorySeparatorChar + name + ".swf"; // Hot dog, it may be not a flash file, but used like one
                return File.Exists( path ) ? path : string.Empty;
            }
            return "";
        }

        public static void ShowSupportMaterial( bool isPatientCaseMode )
        {
            var filePath = HasOtherSupportMaterial( isPatientCaseMode );
            // A network-path file is copied to a temporary name first; if the copy fails, the
            // original path is used unchanged. An empty path matches neither test and skips the
            // copy.
            if( filePath.Contains( "$" ) || filePath.StartsWith( @"\\" ) ) // Copy file if accessible over the network
            {
                var temp = FolderManager.GetTempName( filePath );
                try
                {
                    File.Copy( filePath, temp );
                    filePath = temp;
                }
                catch { }
            }

            if( filePath != "" )
            {
                Log.Info( "Show Other Support Material: {0}", filePath );
                SimStoreManager.Instance.SupportMaterialByFilename( filePath );
            }
            else if( SimStoreManager.Instance.HasSupportMaterial( SessionManager.@get().CurrentSimStoreGuid ) )
            {
                Log.Info( "Show Support Material: {0}", filePath );
                SimStoreManager.Instance.SupportMaterialByGuid( SessionManager.@get().CurrentSimStoreGuid );
            }
        }
    }
}
