/*
 * Drives a modal ScenarioSaveDialog with no person at the keyboard. Everything is set up before
 * ShowDialog because ShowDialog blocks until the dialog closes. A Windows Forms timer ticks on the
 * UI thread inside the dialog's message loop, so its handler is what fills in the controls and
 * presses the buttons. The seeded ward.sce is a zip archive holding Comment.txt, which is what the
 * preview shows. After an OK result, FileName, Comment and SaveMenuChecked are read, and OpenFile
 * writes the comment to the chosen file.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using OpenSaveLibrary;

namespace OpenSaveLibraryExample
{
    /// <summary>
    /// Saves a scenario through ScenarioSaveDialog. A folder holds one earlier scenario; after a second a
    /// timer acts as the user: it picks that scenario (its comment shows in the preview), types a new name
    /// and a comment, and presses Save. The chosen file is then written.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            string folder = Path.Combine(Path.GetTempPath(), "OpenSaveLibraryExample");
            // Deleting any folder left from an earlier run leaves ward.sce as the only scenario in
            // the list.
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
            Directory.CreateDirectory(folder);
            // Disposing the ZipOutputStream finishes the archive and closes the file before the
            // dialog reads it.
            using (var zip = new ZipOutputStream(File.Create(Path.Combine(folder, "ward.sce"))))
            {
                zip.PutNextEntry(new ZipEntry("Comment.txt"));
                // The tab separates the comment's two lines, the same tab-separated form in which
                // Comment is printed once the dialog has closed.
                byte[] text = Encoding.ASCII.GetBytes("Night shift\tTwo nurses");
                zip.Write(text, 0, text.Length);
            }

            var dialog = new ScenarioSaveDialog(IntPtr.Zero)
            {
                InitialDirectory = folder, Filter = "Scenario files|*.sce", DefaultExtension = "sce"
            };
            dialog.OKClicked += path => { Console.WriteLine("OK asked for " + path); return true; };
            dialog.SaveMenuButtonClick += args => Console.WriteLine("Edit Menus pressed");

            var user = new Timer { Interval = 1000 };
            user.Tick += delegate
            {
                // Stopping first makes the handler run only once, even though the dialog stays
                // open until OK is pressed.
                user.Stop();
                // No other form is opened, so the last open form is the dialog. Find searches
                // nested child controls and takes the first match; a missing name throws.
                Form form = Application.OpenForms.Cast<Form>().Last();
                Control Find(string name) => form.Controls.Find(name, true)[0];
                ((ListBox)Find("fileList")).SelectedItem = "ward.sce";
                Console.WriteLine("Preview of ward.sce: " + Find("commentBox").Text.Replace("\r\n", " / "));
                Find("fileNameBox").Text = "ward2";
                Find("commentBox").Text = "Night shift\r\nTwo nurses\r\nOne doctor";
                ((Button)Find("editMenuButton")).PerformClick();
                ((Button)Find("okButton")).PerformClick();
            };
            user.Start();

            DialogResult result = dialog.ShowDialog();
            Console.WriteLine("Result: " + result);
            // On any result other than OK, for example a cancelled dialog, nothing is written.
            if (result != DialogResult.OK) return;
            Console.WriteLine("File: " + dialog.FileName);
            Console.WriteLine("Comment (tab separated): " + dialog.Comment.Replace("\t", "<TAB>"));
            Console.WriteLine("Save menus: " + dialog.SaveMenuChecked);
            using (Stream s = dialog.OpenFile())
            {
                // ASCII gives one byte per character and turns any non-ASCII character into '?'.
                byte[] text = Encoding.ASCII.GetBytes(dialog.Comment);
                s.Write(text, 0, text.Length);
            }
            Console.WriteLine("Written: " + new FileInfo(dialog.FileName).Length + " bytes");
        }
    }
}
