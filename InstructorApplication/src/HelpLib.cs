/*
 * Starts the documentation viewer found through the machine-wide registry, and shows the program's
 * title, version and build date in a message box owned by the main window. ShowHelp does not let
 * an exception out: a missing installation is logged as information, and any failure while reading
 * the registry or starting the process is logged as an error.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using ElteNoPublic.Tools;
using Microsoft.Win32;
using SapsCommonResources;

namespace InstructorApplication
{
    /// <summary>
    /// Help (the documentation viewer, opened at the instructor application's help) and About (name, version and
    /// build date of the program).
    /// </summary>
    static class HelpLib
    {
        /// <summary>
        /// A subkey under HKEY_LOCAL_MACHINE.
        /// </summary>
        const string DocumentationViewerKey = "Software\\Zalrevel Medical\\Zalrevel Documentation Viewer";

        public static void ShowHelp()
        {
            try
            {
                // The key is opened read-only. OpenSubKey gives null when the key is absent, so
                // the null-conditional reads below leave applicationPath null and lead to the
                // not-installed branch.
                using( RegistryKey key = Registry.LocalMachine.OpenSubKey( DocumentationViewerKey, false ) )
                {
                    // The launch path is used when present, otherwise the viewer in the installation path.
                    string applicationPath = key?.GetValue( "LaunchPath" ) as string;
                    // When LaunchPath is empty and Path holds a folder D, the viewer becomes
                    // D\DocumentationViewer.exe. A Path value that is not a string is ignored.
                    if( string.IsNullOrEmpty( applicationPath ) && key?.GetValue( "Path" ) is string path )
                        applicationPath = Path.Combine( path, "DocumentationViewer.exe" );
                    if( string.IsNullOrEmpty( applicationPath ) )
                    {
                        Log.Info( "Help: documentation viewer not installed" );
                        return;
                    }
                    // With UseShellExecute the path is started through the shell.
                    Process.Start( new ProcessStartInfo { FileName = applicationPath, Arguments = "doc=instructorApplicationHelp", UseShellExecute = true } );
                }
            }
            catch( Exception e )
            {
                // Catches registry access errors as well as Process.Start failures, such as a
                // stored path that no longer exists.
                Log.Error( e, "Help: documentation viewer could not be started" );
            }
        }

        public static void ShowAbout()
        {
            // The title is read once and used both as the first line of the text and as the
            // caption.
            string title = AssemblyInfo.GetAssemblyInfo( AssemblyInfoEnum.Title );
            MessageBox.Show( Application.Current.MainWindow,
                             title + Environment.NewLine +
                             AssemblyInfo.GetAssemblyInfo( AssemblyInfoEnum.Version ) + Environment.NewLine +
                             AssemblyInfo.GetAssemblyInfo( AssemblyInfoEnum.BuildDate ),
                             title, MessageBoxButton.OK );
        }
    }
}
