// Stand-in for WIN32, the P/Invoke class of the native save-dialog DLL that OpenSaveLibrary calls (a hooked
// Save dialog with a comment preview, a "Save menus" check box and an "Edit Menus..." button).
// Working replacement: a small WinForms form that keeps the calling contract of showSaveFileDialog.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

public static class WIN32
{
    /// <summary>Gets the path of the file selected in the dialog and returns its comment for the preview.</summary>
    public delegate string OpenCallBack(string path);
    /// <summary>Receives one result of the dialog (file name, comment, or a notification).</summary>
    public delegate void OpenResultCallBack(string value);
    /// <summary>Gets the chosen path when OK is pressed; false keeps the dialog open.</summary>
    public delegate bool TrueFalseCallBack(string path);

    /// <summary>
    /// Shows the save dialog and returns 0 for Cancel, 1 for OK. Selecting a listed file fills the comment
    /// box through <paramref name="commentPreview"/>; "Edit Menus" sends "edit" to <paramref name="saveMenu"/>.
    /// OK asks <paramref name="okClicked"/> first, then hands back the path, the comment and, when the check
    /// box is ticked, "check" to <paramref name="saveMenu"/>. <paramref name="filter"/> is NUL separated.
    /// </summary>
    public static int showSaveFileDialog(int hwndOwner, string readOnlyWarningText, string comment, string commentText,
        string saveCheckBoxText, string editMenuButtonText, string initialDir, string initialFile, string filter,
        string defaultExt, OpenCallBack commentPreview, OpenResultCallBack commentResult,
        OpenResultCallBack fileNameResult, OpenResultCallBack saveMenu, TrueFalseCallBack okClicked,
        bool checkBoxStartValue)
    {
        using (SaveForm form = new SaveForm())
        {
            form.readOnlyWarningText = readOnlyWarningText;
            form.defaultExt = (defaultExt ?? "").Trim('\0').TrimStart('.');
            form.commentPreview = commentPreview;
            form.okClicked = okClicked;
            string dir = (initialDir ?? "").Trim('\0');
            form.folder = Directory.Exists(dir) ? dir : Environment.CurrentDirectory;
            form.fileNameBox.Text = (initialFile ?? "").Trim('\0');
            form.commentLabel.Text = commentText;
            form.commentBox.Text = comment ?? "";
            form.saveMenuBox.Text = saveCheckBoxText;
            form.saveMenuBox.Checked = checkBoxStartValue;
            form.editMenuButton.Text = editMenuButtonText;
            form.editMenuButton.Click += delegate { saveMenu("edit"); };
            form.SetFilter(filter ?? "");

            if (form.ShowDialog(Control.FromHandle(new IntPtr(hwndOwner))) != DialogResult.OK)
                return 0;
            fileNameResult(form.chosenPath);
            commentResult(form.commentBox.Text);
            if (form.saveMenuBox.Checked)
                saveMenu("check");
            return 1;
        }
    }

    private sealed class SaveForm : Form
    {
        internal string readOnlyWarningText, defaultExt, folder, chosenPath;
        internal OpenCallBack commentPreview;
        internal TrueFalseCallBack okClicked;
        private readonly List<string> patterns = new List<string>();
        internal readonly ComboBox filterBox = new ComboBox { Name = "filterBox", DropDownStyle = ComboBoxStyle.DropDownList };
        internal readonly ListBox fileList = new ListBox { Name = "fileList" };
        internal readonly TextBox fileNameBox = new TextBox { Name = "fileNameBox" };
        internal readonly Label commentLabel = new Label { Name = "commentLabel" };
        internal readonly TextBox commentBox = new TextBox { Name = "commentBox", Multiline = true };
        internal readonly CheckBox saveMenuBox = new CheckBox { Name = "saveMenuBox" };
        internal readonly Button editMenuButton = new Button { Name = "editMenuButton" };
        private readonly Button okButton = new Button { Name = "okButton", Text = "Save" };
        private readonly Button cancelButton = new Button { Name = "cancelButton", Text = "Cancel", DialogResult = DialogResult.Cancel };

        internal SaveForm()
        {
            Text = "Save As";
            ClientSize = new Size(420, 400);
            StartPosition = FormStartPosition.CenterParent;
            filterBox.SetBounds(10, 10, 400, 24);
            fileList.SetBounds(10, 40, 400, 130);
            fileNameBox.SetBounds(10, 175, 400, 24);
            commentLabel.SetBounds(10, 205, 400, 20);
            commentBox.SetBounds(10, 225, 400, 100);
            saveMenuBox.SetBounds(10, 332, 200, 24);
            editMenuButton.SetBounds(220, 332, 190, 24);
            okButton.SetBounds(220, 365, 90, 26);
            cancelButton.SetBounds(320, 365, 90, 26);
            Controls.AddRange(new Control[] { filterBox, fileList, fileNameBox, commentLabel, commentBox,
                saveMenuBox, editMenuButton, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;
            filterBox.SelectedIndexChanged += delegate { FillFileList(); };
            fileList.SelectedIndexChanged += delegate { FileSelected(); };
            okButton.Click += delegate { OkPressed(); };
        }

        /// <summary>Reads the "text\0pattern\0..." pairs of a native filter.</summary>
        internal void SetFilter(string filter)
        {
            string[] parts = filter.Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i + 1 < parts.Length; i += 2)
            {
                filterBox.Items.Add(parts[i]);
                patterns.Add(parts[i + 1]);
            }
            if (patterns.Count == 0)
            {
                filterBox.Items.Add("*.*");
                patterns.Add("*.*");
            }
            filterBox.SelectedIndex = 0;
        }

        private void FillFileList()
        {
            fileList.Items.Clear();
            foreach (string pattern in patterns[filterBox.SelectedIndex].Split(';'))
                foreach (string file in Directory.GetFiles(folder, pattern.Trim()))
                    fileList.Items.Add(Path.GetFileName(file));
        }

        private void FileSelected()
        {
            if (fileList.SelectedItem == null) return;
            fileNameBox.Text = (string)fileList.SelectedItem;
            commentBox.Text = commentPreview(Path.Combine(folder, fileNameBox.Text));
        }

        private void OkPressed()
        {
            string name = fileNameBox.Text.Trim();
            if (name.Length == 0) return;
            string path = Path.Combine(folder, name);
            if (Path.GetExtension(path).Length == 0 && defaultExt.Length > 0)
                path += "." + defaultExt;
            if (File.Exists(path))
            {
                if ((File.GetAttributes(path) & FileAttributes.ReadOnly) != 0)
                {
                    MessageBox.Show(this, readOnlyWarningText, Text);
                    return;
                }
                if (MessageBox.Show(this, path + " already exists.\nDo you want to replace it?", Text,
                        MessageBoxButtons.YesNo) != DialogResult.Yes)
                    return;
            }
            if (!okClicked(path)) return;
            chosenPath = path;
            DialogResult = DialogResult.OK;
        }
    }
}
