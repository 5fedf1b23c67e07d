/*
 * Asks the user to confirm quitting, restarting or starting a new session, and can offer to shut
 * down other registered stations or the simulator as well. The constructor chooses the texts and
 * scans registered clients and the manikin type into ShutdownOptions. It then either hides the
 * shutdown controls or, when nothing is left to ask, marks the dialog AutoClose so that Create
 * returns null. OnLoad turns ShutdownOptions into check list rows preset from saved settings. The
 * list click handler keeps each option's Checked in step with its row, OK saves the choices, and
 * callers read IdsToShutDown after the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ObsaVex;
using ElteNoPublic.Base.Forms;
using Lleap.EventHub.Handler.Services;
using LleapEventHubHandler = Lleap.EventHub.Handler.Services.LleapEventHubHandler;

namespace InstructorApplication.Dialogs
{
    /// <summary>
    /// The base constructor gets the event hub service instance; LocalClickEventHandler is
    /// inherited, called by the OK and Cancel handlers and attached to the radio buttons and the
    /// list.
    /// </summary>
    public class ReallyExitDialog : LleapBaseForm
    {
        /// <summary>
        /// Kept as passed to the constructor; it picks the message texts and decides whether a
        /// dialog with no shutdown choice still has to be shown.
        /// </summary>
        private bool _sessionChanged;
        /// <summary>
        /// True once the shutdown controls are hidden; okButton_Click then skips saving the choices
        /// and IdsToShutDown returns null.
        /// </summary>
        private bool _noShutdown;
        /// <summary>
        /// Set only on the early-return path of the constructor, where no shutdown is offered and
        /// the session is unchanged.
        /// </summary>
        private bool _autoClose;
        public bool AutoClose { get { return _autoClose; } }

        /// <summary>
        /// Returns null when the dialog would have nothing to ask: no session change and no
        /// shutdown choice. Callers must treat null as an immediate OK.
        /// </summary>
        public static ReallyExitDialog Create(EventEnum? ev, bool sessionChanged = true)
        {
            ReallyExitDialog dialog = new ReallyExitDialog(ev, sessionChanged);
            // Example: sessionChanged false with ev RestartSession hides the shutdown controls and
            // sets AutoClose, so the caller gets null.
            if (dialog.AutoClose)
            {
                dialog.Close();
                return null;
            }

            return dialog;
        }
        /// <summary>
        /// When there is nothing to ask, the constructor stops early with DialogResult OK and
        /// AutoClose set, and the click handlers are never attached.
        /// </summary>
        protected ReallyExitDialog(EventEnum? ev, bool sessionChanged = true)
            : base(LleapEventHubHandler.LleapEventHubHandlerService.Instance(null))
        {
            // Must run first, because every later step sets the text, visibility or size of
            // controls created here.
            InitializeComponent();
            _noShutdown = false;
            _sessionChanged = sessionChanged;

            // Exactly one of the three branches below fills all four strings from resources.
            string msg = "";
            string title = "";
            string exitButton = "";
            string cancelButton = "";

            // Without a session change the plain quit text is shown, but the buttons still use the
            // quit-without-debrief labels.
            if (sessionChanged)
            {
                // A null ev counts as quitting; RestartSession also falls into the quit texts here
                // and differs only in hiding the shutdown choice later.
                if ((ev.HasValue) && (ev == EventEnum.StartNewSession))
                {
                    title = Properties.Resources.MessageBoxLib_StartNewSessionWithoutGoingToDebriefTitle;
                    // The message variant depends only on whether the master manager reports
                    // IsUsingSimCaptureServer; the title and buttons do not.
                    msg = (ObsaVex.MasterManager.get().IsUsingSimCaptureServer ? Properties.Resources.MessageBoxLib_StartNewSessionWithoutGoingToDebrief2 : Properties.Resources.MessageBoxLib_StartNewSessionWithoutGoingToDebrief);
                    exitButton = Properties.Resources.MessageBoxLib_StartNewSessionWithoutGoingToDebriefButton;
                    cancelButton = Properties.Resources.MessageBoxLib_StartNewSessionWithoutGoingToDebriefCancel;
                }
                else
                {
                    title = Properties.Resources.MessageBoxLib_QuitWithoutGoingToDebriefTitle;
                    msg = (ObsaVex.MasterManager.get().IsUsingSimCaptureServer ? Properties.Resources.MessageBoxLib_QuitWithoutGoingToDebrief2 : Properties.Resources.MessageBoxLib_QuitWithoutGoingToDebrief);
                    exitButton = Properties.Resources.MessageBoxLib_QuitWithoutGoingToDebriefButton;
                    cancelButton = Properties.Resources.MessageBoxLib_QuitWithoutGoingToDebriefCancel;
                }
            }
            else
            {
                title = Properties.Resources.MessageBoxLib_QuitTitle;
                msg = Properties.Resources.MessageBoxLib_QuitMessage;
                exitButton = Properties.Resources.MessageBoxLib_QuitWithoutGoingToDebriefButton;
                cancelButton = Properties.Resources.MessageBoxLib_QuitWithoutGoingToDebriefCancel;
            }

            // The information icon is used in every case, whatever the event.
            iconPictureBox.Image = SystemIcons.Information.ToBitmap();
            this.Text = title;
            descriptionLabel.Text = msg;

            okButton.Text = exitButton;
            // Qualified with this because the local string cancelButton hides the field of the
            // same name.
            this.cancelButton.Text = cancelButton;

            // If reading the stored setting throws, falls back to exiting only, without shutting
            // anything down.
            try
            {
                // Both radio buttons are set from one stored bool, so exactly one of them ends up
                // checked.
                exitLLEAPAndShutdownRadioButton.Checked = Properties.Settings.Default.preselectShutdownWhenExiting;
                exitLLEAPOnlyRadioButton.Checked = !Properties.Settings.Default.preselectShutdownWhenExiting;
                // Called by hand so the choice list's enabled state matches the preselected radio
                // button before the form is shown.
                exitLLEAPAndShutdownRadioButton_CheckedChanged(null, null);
            }
            catch
            {
                exitLLEAPOnlyRadioButton.Checked = true;
            }

            // setup shutdown options depending on type of client.
            NetDataLib.ClientInfo[] clientInfos = NetClientLib.NetClientManager.sGet().getRegisteredClientInfos();

            // Each flag turns into at most one option below, so several clients of the same type
            // still add a single row.
            bool hasNonPMClients = false;
            bool hasPMClients = false;
            bool has3GSimulator = false;
            bool hasLinkboxSimulator = false;
            // Compared without regard to case against both the client IDs and the server host
            // name.
            string ourname = NetDataLib.HostNameInfo.GetBonjourAndAliveDataName();

            foreach (NetDataLib.ClientInfo info in clientInfos)
            {
                try
                {
                    // A ClientId whose second field matches our own host name is this station
                    // itself, so it never becomes a shutdown target.
                    string[] ss = info.ClientId.Split('✂');
                    // An ID with fewer than two fields is skipped. Example: with our name
                    // "STATION1", an ID "x✂station2" counts and "x✂station1" does not.
                    if (ss.Length >= 2 && !ss[1].Equals(ourname, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Client types other than these two are ignored.
                        switch (info.ClientType)
                        {
                            case NetDataLib.ClientType.ctInstructorApplication:
                                hasNonPMClients = true;
                                break;
                            case NetDataLib.ClientType.ctPatientMonitor:
                                hasPMClients = true;
                                break;
                        }
                    }
                }
                catch (Exception e)
                {
                    // A client that throws is logged and skipped, and the loop goes on with the
                    // next one.
                    ElteNoPublic.Tools.Log.Error(e, "Error detecting attached clients");
                }
            }

            // A virtual manikin has no simulator hardware, so no simulator shutdown option is
            // offered for it.
            if (!ObsaVex.SessionManager.get().IsVirtualManikin)
            {
                Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum type = ObsaVex.SessionManager.get().ManikinType;
                switch (type)
                {
                    // if we are running simulator locally, skip local shutdown option.
                    case Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum.Newborn:
                    case Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum.Lite:
                    case Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum.SimBaby:
                    case Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum.RespiratoryNeonate:
                    case Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum.LittleBaby:
                        if (!NetClientLib.NetClientManager.sGet().getServerHostName().Equals(ourname, StringComparison.InvariantCultureIgnoreCase)) // do not shutdown if we self hosts the 3G simulator.
                            has3GSimulator = true;
                        break;
                    // Any manikin type not listed above is treated as a linkbox simulator.
                    default:
                        // Both simulator flags are set inside this one switch, so at most one of
                        // them is ever true.
                        hasLinkboxSimulator = true;
                        break;
                }
            }

            // The order added here fixes the row order in the check list; the click handler relies
            // on row i matching ShutdownOptions[i].
            ShutdownOptions = new List<ShutdownOption>();
            // This gives at most three options, in the fixed order simulator, LLEAP, PM.
            if (has3GSimulator)
                ShutdownOptions.Add(new ShutdownOption(ShutdownOption.ShutdownOptionEnum.Simulator3G));
            if (hasLinkboxSimulator)
                ShutdownOptions.Add(new ShutdownOption(ShutdownOption.ShutdownOptionEnum.SimulatorLinkbox));
            if (hasNonPMClients)
                ShutdownOptions.Add(new ShutdownOption(ShutdownOption.ShutdownOptionEnum.LLEAP));
            if (hasPMClients)
                ShutdownOptions.Add(new ShutdownOption(ShutdownOption.ShutdownOptionEnum.PM));

            // Restarting or starting a new session never offers shutdown, even when targets exist.
            if (ShutdownOptions.Count == 0 || ((ev.HasValue) && ((ev == EventEnum.RestartSession) || (ev == EventEnum.StartNewSession))))
            {
                _noShutdown = true;
                this.exitLLEAPAndShutdownRadioButton.Visible = false;
                this.exitLLEAPOnlyRadioButton.Visible = false;
                this.choicesCheckedListbox.Visible = false;
                // Shrinks the form by the hidden controls' heights less 50 pixels, so the buttons
                // move up but a margin stays.
                this.Height -= (this.exitLLEAPAndShutdownRadioButton.Height + this.exitLLEAPOnlyRadioButton.Height + this.choicesCheckedListbox.Height) - 50;
                // With a session change the dialog is still shown to confirm leaving without
                // debrief, only without the shutdown controls.
                if (!_sessionChanged)
                {
                    this.DialogResult = DialogResult.OK;
                    _autoClose = true;
                    return;
                }
            }

            // The list already has choicesCheckedListbox_Click attached in InitializeComponent, so
            // a list click runs that handler first and this one second.
            exitLLEAPAndShutdownRadioButton.Click += new EventHandler(this.LocalClickEventHandler);
            exitLLEAPOnlyRadioButton.Click += new EventHandler(this.LocalClickEventHandler);
            choicesCheckedListbox.Click += new EventHandler(this.LocalClickEventHandler);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Each row shows the option's Title text.
            choicesCheckedListbox.DisplayMember = "Title";
            choicesCheckedListbox.ValueMember = "Checked";
            // The rows are rebuilt from ShutdownOptions on every load, and n is kept equal to the
            // row index so that row n is ShutdownOptions[n].
            choicesCheckedListbox.Items.Clear();
            {
                int n = 0;
                foreach (ShutdownOption so in ShutdownOptions)
                {
                    // A choice is prechecked only if it was marked with a Shutdown tag the last
                    // time the user confirmed with OK.
                    so.Checked = (Properties.Settings.Default.preselectedShutdownChoices != null && Properties.Settings.Default.preselectedShutdownChoices.Contains("<Shutdown>" + so.ID + "</Shutdown>"));
                    choicesCheckedListbox.Items.Add(so);
                    // The check box and so.Checked start out equal, and the click handler keeps
                    // them that way.
                    choicesCheckedListbox.SetItemChecked(n, so.Checked);
                    n++;
                }
            }
        }

        /// <summary>
        /// Assigned in the constructor before the auto-close return, so it is never null
        /// afterwards; it is empty when no target was found.
        /// </summary>
        public List<ShutdownOption> ShutdownOptions { get; set; }

        /// <summary>
        /// Also called once by the constructor with null arguments, so it must not use sender or e.
        /// </summary>
        private void exitLLEAPAndShutdownRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            choicesCheckedListbox.Enabled = exitLLEAPAndShutdownRadioButton.Checked;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            LocalClickEventHandler(sender, e);
            DialogResult = DialogResult.OK;

            // The choices are stored only when they were shown, so a session restart leaves the
            // saved preferences unchanged.
            if (!_noShutdown)
            {
                // Every option is written, checked or not, e.g.
                // "<Store><Shutdown>PM</Shutdown><Ignore>LLEAP</Ignore></Store>".
                string rememberString = "<Store>";

                foreach (ShutdownOption so in ShutdownOptions)
                {
                    if (so.Checked)
                        rememberString += "<Shutdown>" + so.ID + "</Shutdown>";
                    else
                        rememberString += "<Ignore>" + so.ID + "</Ignore>";
                }
                rememberString += "</Store>";

                // The radio choice is saved even when no box is checked, so the next dialog
                // preselects it again.
                Properties.Settings.Default.preselectShutdownWhenExiting = exitLLEAPAndShutdownRadioButton.Checked;
                Properties.Settings.Default.preselectedShutdownChoices = rememberString;
                // Persists both settings, which the next dialog reads in its constructor and in
                // OnLoad.
                Properties.Settings.Default.Save();
            }

            Close();
        }

        /// <summary>
        /// Returns null rather than an empty list when nothing is to be shut down: exit only was
        /// chosen, no box is checked, or shutdown was not offered.
        /// </summary>
        public List<string> IdsToShutDown()
        {
            // Checked boxes count only while the shutdown radio button is selected. Example: with
            // it selected and PM and LLEAP checked, the result is ["LLEAP", "PM"], in
            // ShutdownOptions order.
            if (!_noShutdown && exitLLEAPAndShutdownRadioButton != null && exitLLEAPAndShutdownRadioButton.Checked)
            {
                List<string> ids = new List<string>();

                foreach (ShutdownOption so in ShutdownOptions)
                {
                    if (so.Checked)
                        ids.Add(so.ID);
                }

                if (ids.Count > 0)
                    return ids;
            }

            return null;
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            LocalClickEventHandler(sender, e);
            // Cancel closes without touching the saved settings, and a later IdsToShutDown still
            // reflects the current boxes.
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Toggles the row under the cursor by hand and mirrors the new state into ShutdownOptions,
        /// which okButton_Click and IdsToShutDown read.
        /// </summary>
        private void choicesCheckedListbox_Click(object sender, EventArgs e)
        {
            // Hit-tests each row against the cursor position, converted to list coordinates, so
            // only the row under the pointer is toggled.
            for (int i = 0; i < choicesCheckedListbox.Items.Count; ++i)
                if (choicesCheckedListbox.GetItemRectangle(i).Contains(choicesCheckedListbox.PointToClient(Cursor.Position))) // manually handle
                    switch (choicesCheckedListbox.GetItemCheckState(i))
                    {
                        case CheckState.Checked:
                            choicesCheckedListbox.SetItemCheckState(i, CheckState.Unchecked);
                            this.ShutdownOptions[i].Checked = false;
                            break;
                        // An indeterminate row is treated like an unchecked one and becomes
                        // checked.
                        case CheckState.Indeterminate:
                        case CheckState.Unchecked:
                            choicesCheckedListbox.SetItemCheckState(i, CheckState.Checked);
                            this.ShutdownOptions[i].Checked = true;
                            break;
                    }
        }


        /// <summary>
        /// One row of the check list: Title is shown, ID is saved in the settings and returned by
        /// IdsToShutDown, and Checked mirrors the row's box.
        /// </summary>
        public class ShutdownOption
        {
            public enum ShutdownOptionEnum
            {
                Simulator3G,
                SimulatorLinkbox,
                PM,
                LLEAP
            }

            public bool Checked { get; set; }
            public string Title { get; set; }
            public string ID { get; set; }

            public ShutdownOption(ShutdownOptionEnum type)
            {
                // The enum name is the ID stored in the settings string, so renaming a member
                // drops its saved preselection.
                this.ID = type.ToString();

                switch (type)
                {
                    // Both simulator kinds share one title, but their IDs differ, so they are
                    // saved and returned separately.
                    case ShutdownOptionEnum.Simulator3G:
                    case ShutdownOptionEnum.SimulatorLinkbox:
                        Title = Properties.Resources.ShutdownOptionEnum_Simulator;
                        break;
                    case ShutdownOptionEnum.PM:
                        Title = Properties.Resources.ShutdownOptionEnum_PM;
                        break;
                    case ShutdownOptionEnum.LLEAP:
                        Title = Properties.Resources.ShutdownOptionEnum_LLEAP;
                        break;
                }
            }
        }

        /// <summary>
        /// Disposes the designer container, if any, before the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The placeholder texts of the buttons and the label are overwritten in the constructor;
        /// the radio button texts set here are kept.
        /// </summary>
        private void InitializeComponent()
        {
            this.iconPictureBox = new System.Windows.Forms.PictureBox();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.choicesCheckedListbox = new System.Windows.Forms.CheckedListBox();
            this.exitLLEAPOnlyRadioButton = new System.Windows.Forms.RadioButton();
            this.exitLLEAPAndShutdownRadioButton = new System.Windows.Forms.RadioButton();
            this.descriptionLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.iconPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // iconPictureBox
            // 
            this.iconPictureBox.Location = new System.Drawing.Point(16, 11);
            this.iconPictureBox.Margin = new System.Windows.Forms.Padding(4);
            this.iconPictureBox.Name = "iconPictureBox";
            this.iconPictureBox.Size = new System.Drawing.Size(64, 54);
            this.iconPictureBox.TabIndex = 0;
            this.iconPictureBox.TabStop = false;
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.okButton.Location = new System.Drawing.Point(311, 241);
            this.okButton.Margin = new System.Windows.Forms.Padding(4);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(100, 28);
            this.okButton.TabIndex = 1;
            this.okButton.Text = "<OKButton>";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.cancelButton.Location = new System.Drawing.Point(419, 241);
            this.cancelButton.Margin = new System.Windows.Forms.Padding(4);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(100, 28);
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = "<CancelButton>";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // choicesCheckedListbox
            // 
            this.choicesCheckedListbox.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(65)))), ((int)(((byte)(66)))), ((int)(((byte)(66)))));
            this.choicesCheckedListbox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.choicesCheckedListbox.CheckOnClick = true;
            this.choicesCheckedListbox.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.choicesCheckedListbox.ForeColor = System.Drawing.Color.White;
            this.choicesCheckedListbox.FormattingEnabled = true;
            this.choicesCheckedListbox.Location = new System.Drawing.Point(119, 158);
            this.choicesCheckedListbox.Margin = new System.Windows.Forms.Padding(4);
            this.choicesCheckedListbox.Name = "choicesCheckedListbox";
            this.choicesCheckedListbox.SelectionMode = System.Windows.Forms.SelectionMode.None;
            this.choicesCheckedListbox.Size = new System.Drawing.Size(415, 60);
            this.choicesCheckedListbox.TabIndex = 3;
            this.choicesCheckedListbox.Click += new System.EventHandler(this.choicesCheckedListbox_Click);
            // 
            // exitLLEAPOnlyRadioButton
            // 
            this.exitLLEAPOnlyRadioButton.AutoSize = true;
            this.exitLLEAPOnlyRadioButton.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.exitLLEAPOnlyRadioButton.ForeColor = System.Drawing.Color.White;
            this.exitLLEAPOnlyRadioButton.Location = new System.Drawing.Point(92, 111);
            this.exitLLEAPOnlyRadioButton.Margin = new System.Windows.Forms.Padding(4);
            this.exitLLEAPOnlyRadioButton.Name = "exitLLEAPOnlyRadioButton";
            this.exitLLEAPOnlyRadioButton.Size = new System.Drawing.Size(128, 23);
            this.exitLLEAPOnlyRadioButton.TabIndex = 4;
            this.exitLLEAPOnlyRadioButton.TabStop = true;
            this.exitLLEAPOnlyRadioButton.Text = "Exit LLEAP only";
            this.exitLLEAPOnlyRadioButton.UseVisualStyleBackColor = true;
            // 
            // exitLLEAPAndShutdownRadioButton
            // 
            this.exitLLEAPAndShutdownRadioButton.AutoSize = true;
            this.exitLLEAPAndShutdownRadioButton.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.exitLLEAPAndShutdownRadioButton.ForeColor = System.Drawing.Color.White;
            this.exitLLEAPAndShutdownRadioButton.Location = new System.Drawing.Point(92, 134);
            this.exitLLEAPAndShutdownRadioButton.Margin = new System.Windows.Forms.Padding(4);
            this.exitLLEAPAndShutdownRadioButton.Name = "exitLLEAPAndShutdownRadioButton";
            this.exitLLEAPAndShutdownRadioButton.Size = new System.Drawing.Size(204, 23);
            this.exitLLEAPAndShutdownRadioButton.TabIndex = 5;
            this.exitLLEAPAndShutdownRadioButton.TabStop = true;
            this.exitLLEAPAndShutdownRadioButton.Text = "Exit LLEAP and shutdown...";
            this.exitLLEAPAndShutdownRadioButton.UseVisualStyleBackColor = true;
            this.exitLLEAPAndShutdownRadioButton.CheckedChanged += new System.EventHandler(this.exitLLEAPAndShutdownRadioButton_CheckedChanged);
            // 
            // descriptionLabel
            // 
            this.descriptionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.descriptionLabel.AutoEllipsis = true;
            this.descriptionLabel.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.descriptionLabel.ForeColor = System.Drawing.Color.White;
            this.descriptionLabel.Location = new System.Drawing.Point(88, 11);
            this.descriptionLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Size = new System.Drawing.Size(431, 96);
            this.descriptionLabel.TabIndex = 6;
            this.descriptionLabel.Text = "<descriptionLabel>";
            // 
            // ReallyExitDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(65)))), ((int)(((byte)(66)))), ((int)(((byte)(66)))));
            this.ClientSize = new System.Drawing.Size(535, 284);
            this.Controls.Add(this.descriptionLabel);
            this.Controls.Add(this.exitLLEAPAndShutdownRadioButton);
            this.Controls.Add(this.exitLLEAPOnlyRadioButton);
            this.Controls.Add(this.choicesCheckedListbox);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.iconPictureBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ReallyExitDialog";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ReallyExitDialog";
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)(this.iconPictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox iconPictureBox;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        /// <summary>
        /// Its row i always stands for ShutdownOptions[i]; OnLoad and choicesCheckedListbox_Click
        /// both rely on this.
        /// </summary>
        private System.Windows.Forms.CheckedListBox choicesCheckedListbox;
        private System.Windows.Forms.RadioButton exitLLEAPOnlyRadioButton;
        private System.Windows.Forms.RadioButton exitLLEAPAndShutdownRadioButton;
        private System.Windows.Forms.Label descriptionLabel;

    }
}
