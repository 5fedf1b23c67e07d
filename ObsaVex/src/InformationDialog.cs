/*
 * A fixed-size window shows a title, a text label and an optional scrollable list of strings, with
 * either an OK button or Yes and No buttons. The parameterized constructor builds the designer
 * layout through the default constructor, fills the controls and chooses which buttons show. The
 * click handlers record the pressed button in DialogResult and close, so the caller reads the
 * choice from ShowDialog's return value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ObsaVex
{
    public class InformationDialog : Form
    {
        public InformationDialog()
        {
            InitializeComponent();
        }

        public InformationDialog(string title, string text,List<string> list, MessageBoxButtons buttons) : this() 
        {
            // Preset so that closing the window other than through a button reports Cancel.
            DialogResult = DialogResult.Cancel;

            Text = title;

            // A null list hides the list box, while an empty list leaves an empty list box
            // visible.
            if (list!=null)  
            {
                foreach (string item in list)
                    listBox1.Items.Add(item);
            }
            else
            {
                listBox1.Visible = false;
            }

            textLabel.Text = text;

            // OK and YesNo are handled. OKCancel, RetryCancel and YesNoCancel throw, and any other
            // value keeps all three buttons at their designer visibility.
            switch (buttons)
            {
                case MessageBoxButtons.OK:
                    OKButton.Visible = true;
                    YesButton.Visible = false;
                    NoButton.Visible = false;
                    break;
                case MessageBoxButtons.OKCancel:
                    throw new Exception("Cancel not supported");
                case MessageBoxButtons.RetryCancel:
                    throw new Exception("Retry and cancel not supported");
                case MessageBoxButtons.YesNo:
                    OKButton.Visible = false;
                    YesButton.Visible = true;
                    NoButton.Visible = true;
                    break;
                case MessageBoxButtons.YesNoCancel:
                    throw new Exception("Cancel not supported");
            }
            
            BringToFront();

            TopMost = true;
        }

        /// <summary>
        /// This hides Form.ShowDialog rather than overriding it, so it runs only when called
        /// through an InformationDialog reference. The form is briefly shown so it can be raised
        /// and made topmost, then hidden again, because Form.ShowDialog throws on a form that is
        /// already visible.
        /// </summary>
        public new DialogResult ShowDialog()
        {
            Show();
            BringToFront();
            TopMost = true;
            Hide();
            return base.ShowDialog();
        }

        private void YesButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Yes;
            Close();
        }

        private void OKButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }


        private void NoButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.No;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.textLabel = new System.Windows.Forms.Label();
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.YesButton = new System.Windows.Forms.Button();
            this.NoButton = new System.Windows.Forms.Button();
            this.OKButton = new System.Windows.Forms.Button();
            this.buttonPanel = new System.Windows.Forms.Panel();
            this.buttonPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // textLabel
            // 
            this.textLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.textLabel.Location = new System.Drawing.Point(0, 0);
            this.textLabel.Margin = new System.Windows.Forms.Padding(13, 10, 3, 0);
            this.textLabel.Name = "textLabel";
            this.textLabel.Padding = new System.Windows.Forms.Padding(10, 5, 10, 0);
            this.textLabel.Size = new System.Drawing.Size(755, 74);
            this.textLabel.TabIndex = 0;
            this.textLabel.Text = "textLabel";
            // 
            // listBox1
            // 
            this.listBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.listBox1.FormattingEnabled = true;
            this.listBox1.HorizontalScrollbar = true;
            this.listBox1.Location = new System.Drawing.Point(12, 78);
            this.listBox1.Name = "listBox1";
            this.listBox1.ScrollAlwaysVisible = true;
            this.listBox1.Size = new System.Drawing.Size(731, 173);
            this.listBox1.TabIndex = 1;
            // 
            // YesButton
            // 
            this.YesButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.YesButton.Location = new System.Drawing.Point(1, 5);
            this.YesButton.Name = "YesButton";
            this.YesButton.Size = new System.Drawing.Size(75, 23);
            this.YesButton.TabIndex = 2;
            this.YesButton.Text = "Yes";
            this.YesButton.UseVisualStyleBackColor = true;
            this.YesButton.Click += new System.EventHandler(this.YesButton_Click);
            // 
            // NoButton
            // 
            this.NoButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.NoButton.Location = new System.Drawing.Point(195, 5);
            this.NoButton.Name = "NoButton";
            this.NoButton.Size = new System.Drawing.Size(75, 23);
            this.NoButton.TabIndex = 3;
            this.NoButton.Text = "No";
            this.NoButton.UseVisualStyleBackColor = true;
            this.NoButton.Click += new System.EventHandler(this.NoButton_Click);
            // 
            // OKButton
            // 
            this.OKButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.OKButton.Location = new System.Drawing.Point(98, 5);
            this.OKButton.Name = "OKButton";
            this.OKButton.Size = new System.Drawing.Size(75, 23);
            this.OKButton.TabIndex = 4;
            this.OKButton.Text = "OK";
            this.OKButton.UseVisualStyleBackColor = true;
            this.OKButton.Click += new System.EventHandler(this.OKButton_Click);
            // 
            // buttonPanel
            // 
            this.buttonPanel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.buttonPanel.Controls.Add(this.NoButton);
            this.buttonPanel.Controls.Add(this.OKButton);
            this.buttonPanel.Controls.Add(this.YesButton);
            this.buttonPanel.Location = new System.Drawing.Point(241, 257);
            this.buttonPanel.Name = "buttonPanel";
            this.buttonPanel.Size = new System.Drawing.Size(271, 36);
            this.buttonPanel.TabIndex = 5;
            // 
            // InformationDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(755, 295);
            this.Controls.Add(this.buttonPanel);
            this.Controls.Add(this.listBox1);
            this.Controls.Add(this.textLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "InformationDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "InformationDialog";
            this.buttonPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        private System.ComponentModel.IContainer components;
        private Label textLabel;
        private ListBox listBox1;
        private Button YesButton;
        private Button NoButton;
        private Button OKButton;
        private Panel buttonPanel;
    }
}
