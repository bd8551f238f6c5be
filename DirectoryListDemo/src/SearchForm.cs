/*
 * A resizable search window. The user types a wildcard pattern, which starts as *.*, and each
 * press of Search asks the assigned DirectoryList to fill the result list with matching files. The
 * window holds a reference to the list, not a copy, so later adds and removes are seen by the next
 * search.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Norsanex.CustomControls;
namespace DirectoryListDemo
{
    public class SearchForm : Form
    {
        private TextBox txtPattern;
        private Button btnSearch;
        private ListBox lstResults;
        private IContainer components;
        /// <summary>
        /// Null until CurrentDirectoryList is set, and btnSearch_Click uses it without a check, so
        /// it must be assigned before the window is used.
        /// </summary>
        private DirectoryList currentDirectoryList;
        public SearchForm()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The list whose folders are searched; Form1 hands in its live list.
        /// </summary>
        public DirectoryList CurrentDirectoryList
        {
            get
            {
                return this.currentDirectoryList;
            }
            set
            {
                this.currentDirectoryList = value;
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

        /// <summary>
        /// The anchors widen the pattern box and grow the results with the window, while Search
        /// stays at the right edge. Enter presses Search.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.txtPattern = new TextBox();
            this.btnSearch = new Button();
            this.lstResults = new ListBox();
            this.SuspendLayout();
            // 
            // txtPattern
            // 
            this.txtPattern.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.txtPattern.Location = new Point(12, 12);
            this.txtPattern.Name = "txtPattern";
            this.txtPattern.Size = new Size(179, 20);
            this.txtPattern.TabIndex = 0;
            this.txtPattern.Text = "*.*";
            // 
            // btnSearch
            // 
            this.btnSearch.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnSearch.Location = new Point(197, 10);
            this.btnSearch.Name = "btnSearch";
            this.btnSearch.Size = new Size(75, 23);
            this.btnSearch.TabIndex = 1;
            this.btnSearch.Text = "Search";
            this.btnSearch.UseVisualStyleBackColor = true;
            this.btnSearch.Click += new EventHandler(this.btnSearch_Click);
            // 
            // lstResults
            // 
            this.lstResults.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lstResults.Location = new Point(12, 39);
            this.lstResults.Name = "lstResults";
            this.lstResults.Size = new Size(260, 212);
            this.lstResults.TabIndex = 2;
            // 
            // SearchForm
            // 
            this.AcceptButton = this.btnSearch;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(284, 262);
            this.Controls.Add(this.txtPattern);
            this.Controls.Add(this.btnSearch);
            this.Controls.Add(this.lstResults);
            this.Name = "SearchForm";
            this.Text = "Search folder for...";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void btnSearch_Click(object sender, EventArgs e)
        {
            // LB_DIR adds to what the results hold, so they are emptied before each search.
            this.lstResults.Items.Clear();
            // The raw box text goes through unchanged as the pattern, so an empty box is passed as
            // empty.
            this.currentDirectoryList.SearchFor(this.txtPattern.Text, this.lstResults);
        }
    }
}
