/*
 * Drives the scenario save dialog and the library's custom controls through real WinForms windows.
 * Each dialog test writes small zip scenarios into a fresh temporary folder. Show then opens the
 * dialog modally and, from a timer tick on the UI thread, hands the top open form to a callback.
 * The callback works the named controls by setting text and calling PerformClick, and the results
 * are read back from the dialog's properties and from values captured during the callback. The
 * control tests reach protected mouse and focus handlers through small subclasses instead of real
 * input.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using NUnit.Framework;

namespace OpenSaveLibrary.Tests
{
    public class ScenarioSaveDialogTests
    {
        /// <summary>
        /// Per-test temporary folder. The GUID suffix keeps runs from colliding, SetUp creates the
        /// folder and TearDown deletes it with everything in it.
        /// </summary>
        string dir;

        [SetUp]
        public void SetUp()
        {
            dir = Path.Combine(Path.GetTempPath(), "savedlg_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
        }

        [TearDown]
        public void TearDown()
        {
            Directory.Delete(dir, true);
            // SimStoreScenarios is static, so the entry the preview test adds would otherwise stay
            // visible to every later test.
            Simbox.Client.SimboxManager.SimStoreScenarios.Clear();
        }

        /// <summary>
        /// Builds a minimal scenario zip. The second PutNextEntry closes Scenario.xml with no data,
        /// and Comment.txt receives the comment as ASCII, so any non-ASCII character becomes '?'.
        /// Disposing the ZipOutputStream finishes the archive and closes the file.
        /// </summary>
        void WriteScenario(string name, string comment)
        {
            using (var zip = new ZipOutputStream(File.Create(Path.Combine(dir, name))))
            {
                zip.PutNextEntry(new ZipEntry("Scenario.xml"));
                zip.PutNextEntry(new ZipEntry("Comment.txt"));
                byte[] data = Encoding.ASCII.GetBytes(comment);
                zip.Write(data, 0, data.Length);
            }
        }

        /// <summary>Shows the dialog and, once it is up, runs the user's steps on it.</summary>
        static DialogResult Show(ScenarioSaveDialog dialog, Action<Form> user)
        {
            // A WinForms timer ticks only while a message loop runs, which here means inside the
            // modal loop of ShowDialog. The form therefore exists by the time the user steps run.
            var timer = new Timer { Interval = 100 };
            timer.Tick += delegate
            {
                // Stopping on the first tick runs the steps once. The steps must end by closing
                // the form, or ShowDialog never returns.
                timer.Stop();
                // The dialog is taken to be the most recently opened form in
                // Application.OpenForms.
                user(Application.OpenForms.Cast<Form>().Last());
            };
            timer.Start();
            // The finally block disposes the timer even when ShowDialog throws.
            try { return dialog.ShowDialog(); }
            finally { timer.Dispose(); }
        }

        /// <summary>
        /// Searches every nested control by Name. Single throws when the name is missing or occurs
        /// twice, so a renamed control fails the test at once.
        /// </summary>
        static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Selecting a file in the list makes the dialog load that file's comment into commentBox,
        /// and that text is returned as the preview. An unlisted file gives IndexOf -1, which
        /// clears the selection.
        /// </summary>
        static string Preview(Form form, string file)
        {
            ListBox files = Find<ListBox>(form, "fileList");
            files.SelectedIndex = files.Items.IndexOf(file);
            return Find<TextBox>(form, "commentBox").Text;
        }

        [Test]
        public void ShowDialog_SavesNameCommentAndMenuChoice()
        {
            // The stored comment has a tab and a trailing CRLF, and the expected preview is
            // "line1\r\nline2": the tab is shown as a line break and the trailing newline is
            // dropped.
            WriteScenario("old.sce", "line1\tline2\r\n");
            var dialog = new ScenarioSaveDialog(IntPtr.Zero)
            {
                InitialDirectory = dir, Filter = "Scenario|*.sce", DefaultExtension = "sce", Comment = "start"
            };
            var asked = new List<string>();
            int editClicks = 0;
            // The handler gets the full target path, and returning true accepts it.
            dialog.OKClicked += path => { asked.Add(path); return true; };
            dialog.SaveMenuButtonClick += args => editClicks++;
            string preview = null, shownComment = null;

            DialogResult result = Show(dialog, form =>
            {
                // The initial comment must be read before Preview replaces the box's text with the
                // file's comment.
                shownComment = Find<TextBox>(form, "commentBox").Text;
                preview = Preview(form, "old.sce");
                // "new" has no extension, yet the expected result is dir\new.sce, so
                // DefaultExtension is appended and the name is joined to InitialDirectory.
                Find<TextBox>(form, "fileNameBox").Text = "new";
                // Mixed CRLF and LF line breaks are expected back as "a\tb\tc". Each break of
                // either kind is stored as a tab, the reverse of the preview conversion.
                Find<TextBox>(form, "commentBox").Text = "a\r\nb\nc";
                Find<Button>(form, "editMenuButton").PerformClick();
                Find<Button>(form, "okButton").PerformClick();
            });

            string expected = Path.Combine(dir, "new.sce");
            Assert.That(result, Is.EqualTo(DialogResult.OK));
            Assert.That(shownComment, Is.EqualTo("start"));
            Assert.That(preview, Is.EqualTo("line1\r\nline2"));
            Assert.That(asked, Is.EqualTo(new[] { expected }));
            Assert.That(dialog.FileName, Is.EqualTo(expected));
            Assert.That(dialog.Comment, Is.EqualTo("a\tb\tc"));
            Assert.That(dialog.SaveMenuChecked, Is.True);
            Assert.That(editClicks, Is.EqualTo(1));
            Assert.That(dialog.Filter, Is.EqualTo("Scenario|*.sce"));
            // OpenFile is expected to create the chosen file for writing, and the single byte read
            // back proves it.
            using (Stream s = dialog.OpenFile())
                s.WriteByte(1);
            Assert.That(File.ReadAllBytes(expected), Is.EqualTo(new byte[] { 1 }));
        }

        [Test]
        public void ShowDialog_VetoKeepsItOpenAndCancelReturnsCancel()
        {
            // InitialFile is set but never confirmed, and CheckBoxStartValue gives saveMenuBox its
            // starting state.
            var dialog = new ScenarioSaveDialog(IntPtr.Zero) { InitialDirectory = dir, InitialFile = "x.sce", CheckBoxStartValue = false };
            dialog.OKClicked += path => false;
            bool openAfterVeto = false;

            DialogResult result = Show(dialog, form =>
            {
                // The OKClicked handler returns false, so the click is vetoed. Right after the
                // click the form must still be visible with DialogResult None.
                Find<Button>(form, "okButton").PerformClick();
                openAfterVeto = form.Visible && form.DialogResult == DialogResult.None;
                // The box is checked and then the dialog is cancelled. SaveMenuChecked is expected
                // to stay false and FileName null, so cancelling keeps neither change.
                Find<CheckBox>(form, "saveMenuBox").Checked = true;
                Find<Button>(form, "cancelButton").PerformClick();
            });

            Assert.That(openAfterVeto, Is.True);
            Assert.That(result, Is.EqualTo(DialogResult.Cancel));
            Assert.That(dialog.FileName, Is.Null);
            Assert.That(dialog.SaveMenuChecked, Is.False);
        }

        [Test]
        public void CommentPreview_ReadsSimStoreEncryptedAndSkipsOtherFiles()
        {
            // Four cases: a zip with the other extension, a file that is not a zip, a non-zip
            // whose full path is registered in SimStoreScenarios, and an ordinary zip.
            WriteScenario("enc.esce", "secret\tcomment");
            WriteScenario("two.sce", "x");
            File.WriteAllText(Path.Combine(dir, "plain.sce"), "not a zip");
            File.WriteAllText(Path.Combine(dir, "store.sce"), "store file");
            Simbox.Client.SimboxManager.SimStoreScenarios[Path.Combine(dir, "store.sce")] = "from\tstore";
            // The filter gives two patterns separated by ';' so both extensions appear in
            // fileList.
            var dialog = new ScenarioSaveDialog(IntPtr.Zero) { InitialDirectory = dir, Filter = "All|*.sce;*.esce" };
            var previews = new List<string>();

            Show(dialog, form =>
            {
                foreach (string file in new[] { "enc.esce", "plain.sce", "store.sce", "two.sce" })
                    previews.Add(Preview(form, file));
                Find<Button>(form, "cancelButton").PerformClick();
            });

            // Results follow the loop order. The plain non-zip yields "" rather than an exception,
            // and the registered file's preview comes from the dictionary value, not its contents.
            Assert.That(previews, Is.EqualTo(new[] { "secret\r\ncomment", "", "from\r\nstore", "x" }));
        }
    }

    public class ControlTests
    {
        /// <summary>
        /// Exposes the protected buttonMouseDown/buttonMouseUp handlers so that a press can be
        /// simulated as a down followed by an up without a real mouse.
        /// </summary>
        class Popup : ButtonMultiStatePopup
        {
            public void Press(Control target, MouseButtons button)
            {
                var e = new MouseEventArgs(button, 1, 1, 1, 0);
                buttonMouseDown(target, e);
                buttonMouseUp(target, e);
            }
        }

        [Test]
        public void ButtonMultiStatePopup_TogglesSelectsAndOpensWithRightMouse()
        {
            var popup = new Popup { NumStates = 3 };
            var changes = new List<string>();
            int closed = 0;
            // Reads the sender's State when the event fires. The recorded "0>1" therefore shows
            // the event is raised before State takes the new value.
            popup.StateChanged += (sender, state) => changes.Add(((ButtonMultiStatePopup)sender).State + ">" + state);
            popup.PopupClosed += (sender, state) => closed++;

            // Three left presses with NumStates 3 go 0→1→2 and then wrap back to 0.
            for (int i = 0; i < 3; i++)
                popup.Press(popup.ToolTipControlReference, MouseButtons.Left);
            Assert.That(changes, Is.EqualTo(new[] { "0>1", "1>2", "2>0" }));
            // Assigning the value State already holds raises no event, so the count stays at 3.
            popup.State = 0;
            Assert.That(changes.Count, Is.EqualTo(3));

            int width = popup.Width;
            // With right-mouse opening, a right press widens the control to show the popup. A left
            // press on Buttons[2] then selects state 2, checks only that button, restores the
            // width and raises PopupClosed once.
            popup.Behaviour = Behaviours.OPEN_WITH_RIGHTMOUSE;
            popup.Press(popup.ToolTipControlReference, MouseButtons.Right);
            Assert.That(popup.Width, Is.GreaterThan(width));
            popup.Press(popup.Buttons[2], MouseButtons.Left);
            Assert.That(popup.State, Is.EqualTo(2));
            Assert.That(popup.Buttons.Select(b => b.CurrentState).Take(3),
                Is.EqualTo(new[] { MultiStateButton.states.NORMAL, MultiStateButton.states.NORMAL, MultiStateButton.states.CHECKED }));
            Assert.That(popup.Width, Is.EqualTo(width));
            Assert.That(closed, Is.EqualTo(1));
        }

        [Test]
        public void ButtonMultiStatePopup_WrapsWhenStatesShrinkBelowTheState()
        {
            var popup = new Popup { NumStates = 3, State = 2 };
            // State is still 2 after NumStates shrinks to 2. The next press must wrap to 0 instead
            // of moving on to 3.
            popup.NumStates = 2;
            popup.Press(popup.ToolTipControlReference, MouseButtons.Left);
            Assert.That(popup.State, Is.EqualTo(0));
        }

        [Test]
        public void ButtonMultiStatePopup_ClampsStatesAndDelay()
        {
            // 20 is clamped to MAX_STATES, a delay of 50 is raised to 100 and 9000 is lowered to
            // 5000. After NumStates is set to 2, only two buttons remain visible.
            var popup = new ButtonMultiStatePopup { NumStates = 20, TimerDelay = 50 };
            Assert.That(popup.NumStates, Is.EqualTo(ButtonMultiStatePopup.MAX_STATES));
            popup.NumStates = 2;
            Assert.That(popup.Buttons.Count(b => b.Visible), Is.EqualTo(2));
            Assert.That(popup.TimerDelay, Is.EqualTo(100));
            popup.TimerDelay = 9000;
            Assert.That(popup.TimerDelay, Is.EqualTo(5000));
        }

        [Test]
        public void MultiStateButton_DrawsItsBorderInsideItselfWhereverPlaced()
        {
            // The button sits at (40,30) but is drawn into a 20×20 bitmap. The bottom-right pixel
            // must differ from BackColor, which shows the border is drawn in the button's own
            // coordinates, not offset by its location.
            var button = new MultiStateButton(null) { Bounds = new Rectangle(40, 30, 20, 20) };
            using (var bitmap = new Bitmap(20, 20))
            {
                button.DrawToBitmap(bitmap, new Rectangle(0, 0, 20, 20));
                Color corner = bitmap.GetPixel(19, 19);
                Assert.That(corner.ToArgb(), Is.Not.EqualTo(button.BackColor.ToArgb()));
            }
        }

        class ListBoxProbe : ScenEditListBox
        {
            /// <summary>
            /// Calls the protected OnGotFocus directly. The test expects no GotFocus event, so the
            /// override does not pass the focus event on.
            /// </summary>
            public void GetFocus() { OnGotFocus(EventArgs.Empty); }
        }

        [Test]
        public void ScenEditListBox_IgnoresGettingFocus()
        {
            var list = new ListBoxProbe();
            bool raised = false;
            list.GotFocus += delegate { raised = true; };
            list.GetFocus();
            Assert.That(raised, Is.False);
        }
    }
}
