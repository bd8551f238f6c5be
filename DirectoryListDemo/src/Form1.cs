/*
 * Runs a Windows Forms window around a DirectoryList control, where buttons, menus and
 * drag-and-drop turn user choices into calls on the list: Build to add paths, Deserialize to load
 * a saved .lst list, Serialize to save, Remove, and Copy. The "Traverse Directories" menu check is
 * the shared setting, and it is read afresh and passed to the list on each add, load or remove.
 * Each handler creates its own dialog, acts only when the user does not cancel, and then disposes
 * the dialog. The search command opens a separate window that works on this same list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using Norsanex.CustomControls;
namespace DirectoryListDemo
{
    public class Form1 : Form
    {
        private Button btnFolder;
        private Button btnFiles;
        private Button btnRemove;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripMenuItem loadBackupListToolStripMenuItem;
        private ToolStripMenuItem saveBackupListToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem1;
        private ToolStripMenuItem exitToolStripMenuItem;
        private ToolStripMenuItem aboutToolStripMenuItem;
        private DirectoryList myList;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem copyFilesToToolStripMenuItem;
        private ToolStripMenuItem searchForToolStripMenuItem1;
        private ToolStripMenuItem optionsToolStripMenuItem;
        private ToolStripMenuItem traverseDirectoriesToolStripMenuItem;
        private IContainer components;
        private SearchForm mySearchForm;
        private int index,count;
        public Form1()
        {
            InitializeComponent();
            
        }
        /// <summary>
        /// Exposes the list control itself, so callers change the live list shown in this form.
        /// </summary>
        public DirectoryList CurrentDirectoryList
        {
            get
            {
                return this.myList;
            }
        }

        /// <summary>
        /// Disposing the container also disposes contextMenuStrip1, which was created with it;
        /// child controls in Controls are disposed by the base Form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout is suspended on the form and both strips while properties are set, then resumed
        /// once at the end, so layout is not recalculated after each change. myList is wired here
        /// to the context menu and to the drag handlers, and it starts with TraverseDirectory false
        /// and its progress bar hidden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.btnFolder = new Button();
            this.btnFiles = new Button();
            this.btnRemove = new Button();
            this.menuStrip1 = new MenuStrip();
            this.fileToolStripMenuItem = new ToolStripMenuItem();
            this.loadBackupListToolStripMenuItem = new ToolStripMenuItem();
            this.saveBackupListToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripMenuItem1 = new ToolStripSeparator();
            this.exitToolStripMenuItem = new ToolStripMenuItem();
            this.optionsToolStripMenuItem = new ToolStripMenuItem();
            this.traverseDirectoriesToolStripMenuItem = new ToolStripMenuItem();
            this.helpToolStripMenuItem = new ToolStripMenuItem();
            this.aboutToolStripMenuItem = new ToolStripMenuItem();
            this.myList = new DirectoryList();
            this.contextMenuStrip1 = new ContextMenuStrip(this.components);
            this.copyFilesToToolStripMenuItem = new ToolStripMenuItem();
            this.searchForToolStripMenuItem1 = new ToolStripMenuItem();
            this.menuStrip1.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnFolder
            // 
            this.btnFolder.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnFolder.Location = new Point(12, 35);
            this.btnFolder.Name = "btnFolder";
            this.btnFolder.Size = new Size(75, 23);
            this.btnFolder.TabIndex = 1;
            this.btnFolder.Text = "Add Folder";
            this.btnFolder.UseVisualStyleBackColor = true;
            this.btnFolder.Click += new EventHandler(this.btnFolder_Click);
            // 
            // btnFiles
            // 
            this.btnFiles.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnFiles.Location = new Point(93, 35);
            this.btnFiles.Name = "btnFiles";
            this.btnFiles.Size = new Size(75, 23);
            this.btnFiles.TabIndex = 3;
            this.btnFiles.Text = "Add Files";
            this.btnFiles.UseVisualStyleBackColor = true;
            this.btnFiles.Click += new EventHandler(this.btnFiles_Click);
            // 
            // btnRemove
            // 
            this.btnRemove.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnRemove.Location = new Point(255, 35);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new Size(75, 23);
            this.btnRemove.TabIndex = 4;
            this.btnRemove.Text = "Remove";
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new EventHandler(this.btnRemove_Click);
            // 
            // menuStrip1
            // 
            this.menuStrip1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.menuStrip1.AutoSize = false;
            this.menuStrip1.Dock = DockStyle.None;
            this.menuStrip1.Items.AddRange(new ToolStripItem[] {
                this.fileToolStripMenuItem,
                this.optionsToolStripMenuItem,
                this.helpToolStripMenuItem});
            this.menuStrip1.Location = new Point(0, -1);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.RenderMode = ToolStripRenderMode.System;
            this.menuStrip1.Size = new Size(330, 24);
            this.menuStrip1.TabIndex = 12;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.loadBackupListToolStripMenuItem,
                this.saveBackupListToolStripMenuItem,
                this.toolStripMenuItem1,
                this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new Size(37, 20);
            this.fileToolStripMenuItem.Text = "&File";
            // 
            // loadBackupListToolStripMenuItem
            // 
            this.loadBackupListToolStripMenuItem.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.loadBackupListToolStripMenuItem.Name = "loadBackupListToolStripMenuItem";
            this.loadBackupListToolStripMenuItem.Size = new Size(172, 22);
            this.loadBackupListToolStripMenuItem.Text = "&Load Backup List...";
            this.loadBackupListToolStripMenuItem.Click += new EventHandler(this.loadBackupListToolStripMenuItem_Click);
            // 
            // saveBackupListToolStripMenuItem
            // 
            this.saveBackupListToolStripMenuItem.Name = "saveBackupListToolStripMenuItem";
            this.saveBackupListToolStripMenuItem.Size = new Size(172, 22);
            this.saveBackupListToolStripMenuItem.Text = "&Save Backup List...";
            this.saveBackupListToolStripMenuItem.Click += new EventHandler(this.saveBackupListToolStripMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new Size(169, 6);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new Size(172, 22);
            this.exitToolStripMenuItem.Text = "Exit";
            this.exitToolStripMenuItem.Click += new EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // optionsToolStripMenuItem
            // 
            this.optionsToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.traverseDirectoriesToolStripMenuItem});
            this.optionsToolStripMenuItem.Name = "optionsToolStripMenuItem";
            this.optionsToolStripMenuItem.Size = new Size(80, 20);
            this.optionsToolStripMenuItem.Text = "Preferences";
            // 
            // traverseDirectoriesToolStripMenuItem
            // 
            this.traverseDirectoriesToolStripMenuItem.Checked = true;
            this.traverseDirectoriesToolStripMenuItem.CheckState = CheckState.Checked;
            this.traverseDirectoriesToolStripMenuItem.Name = "traverseDirectoriesToolStripMenuItem";
            this.traverseDirectoriesToolStripMenuItem.Size = new Size(177, 22);
            this.traverseDirectoriesToolStripMenuItem.Text = "Traverse Directories";
            this.traverseDirectoriesToolStripMenuItem.Click += new EventHandler(this.traverseDirectoriesToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.aboutToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new Size(44, 20);
            this.helpToolStripMenuItem.Text = "&Help";
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new Size(208, 22);
            this.aboutToolStripMenuItem.Text = "About DirectoryListDemo";
            this.aboutToolStripMenuItem.Click += new EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // myList
            // 
            this.myList.AllowDrop = true;
            this.myList.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.myList.ContextMenuStrip = this.contextMenuStrip1;
            this.myList.Location = new Point(14, 64);
            this.myList.Name = "myList";
            this.myList.ShowProgressBar = false;
            this.myList.Size = new Size(316, 250);
            this.myList.TabIndex = 15;
            this.myList.TraverseDirectory = false;
            this.myList.DragDrop += new DragEventHandler(this.myList_DragDrop);
            this.myList.DragEnter += new DragEventHandler(this.myList_DragEnter);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new ToolStripItem[] {
                this.copyFilesToToolStripMenuItem,
                this.searchForToolStripMenuItem1});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new Size(171, 70);
            // 
            // copyFilesToToolStripMenuItem
            // 
            this.copyFilesToToolStripMenuItem.Name = "copyFilesToToolStripMenuItem";
            this.copyFilesToToolStripMenuItem.Size = new Size(170, 22);
            this.copyFilesToToolStripMenuItem.Text = "Copy files to...";
            this.copyFilesToToolStripMenuItem.Click += new EventHandler(this.copyFilesToToolStripMenuItem_Click);
            // 
            // searchForToolStripMenuItem1
            // 
            this.searchForToolStripMenuItem1.Name = "searchForToolStripMenuItem1";
            this.searchForToolStripMenuItem1.Size = new Size(170, 22);
            this.searchForToolStripMenuItem1.Text = "Search folder for...";
            this.searchForToolStripMenuItem1.Click += new EventHandler(this.searchForToolStripMenuItem1_Click);
            // 
            // Form1
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(340, 326);
            this.Controls.Add(this.menuStrip1);
            this.Controls.Add(this.myList);
            this.Controls.Add(this.btnFolder);
            this.Controls.Add(this.btnFiles);
            this.Controls.Add(this.btnRemove);
            this.MainMenuStrip = this.menuStrip1;
            this.MinimumSize = new Size(200, 362);
            this.Name = "Form1";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "DirectoryListDemo";
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private void btnFolder_Click(object sender, EventArgs e)
        {
            // A new dialog is made for each click and disposed at the end of the handler,
            // whichever way it closes.
            FolderBrowserDialog fbdFolder=new FolderBrowserDialog();

            // On Cancel, only the dialog's path is cleared and the list is left untouched.
            if (fbdFolder.ShowDialog() == DialogResult.Cancel)
            {
                fbdFolder.SelectedPath = "";

            }
            else
            {
                String[] fFolder = { fbdFolder.SelectedPath };
                // Build takes an array of paths, so the single chosen folder is wrapped in a
                // one-element array.
                this.myList.Build(fFolder, traverseDirectoriesToolStripMenuItem.Checked);  
                fFolder = null;
            }
            fbdFolder.Dispose();
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            // The traversal preference is pushed to the list before Remove, so removing a folder
            // follows the current menu setting rather than the one used when it was added.
            this.myList.TraverseDirectory=traverseDirectoriesToolStripMenuItem.Checked;
            this.myList.Remove();
        }

        private void loadBackupListToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofdFiles = new OpenFileDialog();
            // The filter limits the picker to .lst files, the same extension that the add-files
            // and drop handlers treat as a saved list.
            ofdFiles.Filter = "Backup List (*.lst)|*.lst";

            if (ofdFiles.ShowDialog() == DialogResult.Cancel)
            {
                ofdFiles.FileName = "";

            }
            else
            {
                // TraverseDirectory is set as well as passed to Deserialize, so the loaded list
                // matches the menu's current traversal setting.
                this.myList.TraverseDirectory = traverseDirectoriesToolStripMenuItem.Checked;
                this.myList.Deserialize(ofdFiles.FileName, traverseDirectoriesToolStripMenuItem.Checked);
            }
            ofdFiles.Dispose();
        }

        private void saveBackupListToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SaveFileDialog sfdSave = new SaveFileDialog();
            sfdSave.Filter = "Backup List (*.lst)|*.lst";

            if (sfdSave.ShowDialog() == DialogResult.Cancel)
            {
                sfdSave.FileName = "";

            }
            else
            {
                // Saving takes no traversal flag; whatever the list currently holds is written to
                // the chosen path.
                this.myList.Serialize(sfdSave.FileName);
            }
            sfdSave.Dispose();
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Closing the main form ends the normal close sequence, including Dispose above.
            this.Close();
        }

        private void btnFiles_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofdFiles = new OpenFileDialog();
            // With Multiselect on, FileNames holds every chosen path and FileName is the first
            // one; the .lst test below uses both.
            ofdFiles.Multiselect = true;
            if (ofdFiles.ShowDialog() == DialogResult.Cancel)
            {
                ofdFiles.FileName = "";

            }
            else
            {
                // A single selected file whose name contains ".lst" after the first character is
                // loaded as a saved list instead of being added; choosing several files always
                // adds them, even .lst ones.
                if (ofdFiles.FileNames.Length==1 && ofdFiles.FileName.IndexOf(".lst")>0)
                {
                    // For example, a lone pick of "C:\data\old.lst.txt" has ".lst" at index 11, so
                    // it is loaded as a list rather than added.
                    this.myList.Deserialize(ofdFiles.FileName, traverseDirectoriesToolStripMenuItem.Checked);
                }
                else
                {
                    this.myList.Build(ofdFiles.FileNames, traverseDirectoriesToolStripMenuItem.Checked);
                }
            }
            ofdFiles.Dispose();
        }

        private void myList_DragEnter(object sender, DragEventArgs e)
        {
            // Only file-system drops get the Copy effect; other data keeps the default effect, so
            // DragDrop is not raised for it and the cast there can assume a string array.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
            } 
        }

        private void myList_DragDrop(object sender, DragEventArgs e)
        {
            String[] droppedPaths = null;
            // GetData returns object; for FileDrop data it is cast to the array of full dropped
            // paths.
            droppedPaths = (String[])e.Data.GetData(DataFormats.FileDrop);
            // Only the first dropped path decides the mode: if it contains ".lst" past position
            // zero, that one list is loaded and any other dropped items are ignored; otherwise
            // every dropped path is added.
            if (droppedPaths[0].IndexOf(".lst") > 0)
            {
                this.myList.Deserialize(droppedPaths[0], traverseDirectoriesToolStripMenuItem.Checked);
            }        
            else
            {
                this.myList.Build(droppedPaths, traverseDirectoriesToolStripMenuItem.Checked);      
            }
            droppedPaths = null;
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MessageBox.Show("DirectoryListDemo 2.0 : author@mail.example", "About DirectoryListDemo", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button2);
        }

        private void copyFilesToToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Copyfilesform copyForm = null;
            // Copying is offered only when the list holds at least one item; otherwise a warning
            // is shown and no dialog opens.
            if (myList.Items.Count > 0)
            {
                copyForm = new Copyfilesform();
                // The copy runs only when the dialog closes with OK; its destination and four
                // option flags are read from the dialog's properties before it is disposed.
                if (copyForm.ShowDialog() == DialogResult.OK)
                {
                    myList.Copy(
                        copyForm.Destination,
                        copyForm.Overwrite,
                        copyForm.Backup,
                        copyForm.Consolidate,
                        copyForm.DirectoryCopy);
                }
                // The dialog is disposed whether or not the copy ran.
                copyForm.Dispose();
            }
            else
            {
                MessageBox.Show("You need to add files first!", "Warning!", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Toggles the "Traverse Directories" check by hand; the menu item does not flip itself on
        /// click. It starts checked, although the list's own TraverseDirectory starts false; each
        /// add, load or remove reads this check.
        /// </summary>
        private void traverseDirectoriesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Each click flips the check once, so two clicks return it to its starting state.
            if (traverseDirectoriesToolStripMenuItem.Checked)
            {
                traverseDirectoriesToolStripMenuItem.Checked = false;
            }else
            {
                traverseDirectoriesToolStripMenuItem.Checked = true;
            }
        }

        private void searchForToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            // Search needs at least one listed folder; files alone do not count.
            if (myList.FolderCount > 0)
            {
                // A new modeless search window is made on each request and the field keeps only
                // the latest one; it works on this same list object, not a copy.
                mySearchForm = new SearchForm();
                mySearchForm.CurrentDirectoryList = myList;
                // Show, not ShowDialog, keeps this form usable while the search window is open.
                mySearchForm.Show();
            }
            else
            {
                MessageBox.Show("There must be a folder to search!", "Warning!", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }
    }
}
