/*
 * A fixed-size modal dialog that collects where and how to copy: a destination folder, typed or
 * picked with a folder browser, an overwrite flag, and one of three copy modes. Each property
 * reads its control's current state directly. OK and Cancel close the dialog through their
 * DialogResult, and Enter and Escape press them.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
namespace DirectoryListDemo
{
    public class Copyfilesform : Form
    {
        private TextBox txtDestination;
        private Button btnBrowse;
        private CheckBox chkOverwrite;
        private RadioButton rbConsolidate;
        private RadioButton rbBackup;
        private RadioButton rbDirectoryCopy;
        private Button btnOK;
        private Button btnCancel;
        private IContainer components;
        public Copyfilesform()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The chosen folder, ending with the separator: CopyFiles appends file names and set
        /// folders to it.
        /// </summary>
        public string Destination
        {
            get
            {
                // Every trailing separator is trimmed and exactly one is added back. For example,
                // "C:\out" and "C:\out\\" both give "C:\out\". An empty box gives the separator
                // alone.
                return txtDestination.Text.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            }
        }

        public bool Overwrite
        {
            get
            {
                return chkOverwrite.Checked;
            }
        }

        /// <summary>
        /// The three mode buttons share the form as their container, so checking one unchecks the
        /// others. Consolidate starts checked.
        /// </summary>
        public bool Backup
        {
            get
            {
                return rbBackup.Checked;
            }
        }

        public bool Consolidate
        {
            get
            {
                return rbConsolidate.Checked;
            }
        }

        public bool DirectoryCopy
        {
            get
            {
                return rbDirectoryCopy.Checked;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.txtDestination = new TextBox();
            this.btnBrowse = new Button();
            this.chkOverwrite = new CheckBox();
            this.rbConsolidate = new RadioButton();
            this.rbBackup = new RadioButton();
            this.rbDirectoryCopy = new RadioButton();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            // 
            // txtDestination
            // 
            this.txtDestination.Location = new Point(12, 12);
            this.txtDestination.Name = "txtDestination";
            this.txtDestination.Size = new Size(229, 20);
            this.txtDestination.TabIndex = 0;
            // 
            // btnBrowse
            // 
            this.btnBrowse.Location = new Point(247, 10);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new Size(75, 23);
            this.btnBrowse.TabIndex = 1;
            this.btnBrowse.Text = "Browse...";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new EventHandler(this.btnBrowse_Click);
            // 
            // chkOverwrite
            // 
            this.chkOverwrite.Location = new Point(12, 41);
            this.chkOverwrite.Name = "chkOverwrite";
            this.chkOverwrite.Size = new Size(100, 20);
            this.chkOverwrite.TabIndex = 2;
            this.chkOverwrite.Text = "Overwrite";
            // 
            // rbConsolidate
            // 
            this.rbConsolidate.Checked = true;
            this.rbConsolidate.Location = new Point(12, 67);
            this.rbConsolidate.Name = "rbConsolidate";
            this.rbConsolidate.Size = new Size(100, 20);
            this.rbConsolidate.TabIndex = 3;
            this.rbConsolidate.TabStop = true;
            this.rbConsolidate.Text = "Consolidate";
            // 
            // rbBackup
            // 
            this.rbBackup.Location = new Point(118, 67);
            this.rbBackup.Name = "rbBackup";
            this.rbBackup.Size = new Size(90, 20);
            this.rbBackup.TabIndex = 4;
            this.rbBackup.Text = "CD backup";
            // 
            // rbDirectoryCopy
            // 
            this.rbDirectoryCopy.Location = new Point(214, 67);
            this.rbDirectoryCopy.Name = "rbDirectoryCopy";
            this.rbDirectoryCopy.Size = new Size(108, 20);
            this.rbDirectoryCopy.TabIndex = 5;
            this.rbDirectoryCopy.Text = "Directory copy";
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new Point(166, 97);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.TabIndex = 6;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(247, 97);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 7;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // Copyfilesform
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(334, 132);
            this.Controls.Add(this.txtDestination);
            this.Controls.Add(this.btnBrowse);
            this.Controls.Add(this.chkOverwrite);
            this.Controls.Add(this.rbConsolidate);
            this.Controls.Add(this.rbBackup);
            this.Controls.Add(this.rbDirectoryCopy);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Copyfilesform";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Copy files to...";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Cancelling the browser leaves whatever is typed in the box unchanged.
        /// </summary>
        private void btnBrowse_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog fbdFolder = new FolderBrowserDialog();

            if (fbdFolder.ShowDialog() == DialogResult.OK)
            {
                this.txtDestination.Text = fbdFolder.SelectedPath;
            }
            // The browser is created for each click and disposed whether or not a folder was
            // chosen.
            fbdFolder.Dispose();
        }
    }
}
