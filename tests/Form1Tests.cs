/*
 * xUnit scenarios that drive the real main window through the Ui harness, one script per feature:
 * start-up layout, adding folders and files, drag and drop, removing, saving and loading lists,
 * copying in each mode, searching, and the about and exit menus. Each script is an iterator. It
 * acts on the form, yields a condition, and resumes only when Ui's timer sees that condition hold.
 * This is how a script can answer a file dialog or message box while the click that opened it is
 * still blocked in that window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EvlaFen.Controls;
using Xunit;

namespace DirectoryListDemo.Tests
{
    /// <summary>
    /// Drives Form1 as the program builds it, one test for each thing the program does, with the
    /// error paths of that thing in the same test.
    /// </summary>
    public class Form1Tests
    {
        /// <summary>
        /// Turns the items into strings so lists of paths can be compared with Assert.Equal.
        /// </summary>
        static string[] Items(ListBox list)
        {
            return list.Items.Cast<object>().Select(i => i.ToString()).ToArray();
        }

        /// <summary>
        /// Shared ending of every add: wait for the count message, check its text, dismiss it, then
        /// wait until the list is enabled again, which the scripts take as the add being over.
        /// </summary>
        static IEnumerable<Func<bool>> Added(Ui ui, string message)
        {
            yield return ui.Message();
            Assert.Equal(message, ui.Text);
            ui.Press("OK");
            yield return () => ui.List.Enabled;
        }

        [Fact]
        public void StartShowsMenusButtonsListAndStatusBar()
        {
            new Ui().Run(Start);
        }

        static IEnumerable<Func<bool>> Start(Ui ui)
        {
            // The status bar is a private field of the DirectoryList, reached by reflection.
            StatusBar bar = Ui.Get<StatusBar>(ui.Form.CurrentDirectoryList, "statusbar");
            StatusBarProgressPanel progress = (StatusBarProgressPanel)bar.Panels[2];
            // The progress bar joins the status bar when the bar first draws its panels.
            yield return () => bar.Controls.Contains(progress.ProgressBar);
            Assert.Equal(new[] { "&File", "Preferences", "&Help" }, ui.Get<MenuStrip>("menuStrip1").Items.Cast<ToolStripItem>().Select(i => i.Text));
            Assert.Equal(new[] { "Add Folder", "Add Files", "Remove" }, new[] { "btnFolder", "btnFiles", "btnRemove" }.Select(b => ui.Get<Button>(b).Text));
            Assert.True(ui.List.Visible);
            // Before any add the panels read "Files : 0" and "Folders : 0". After an add they
            // switch to the "Total Files:" wording checked in later tests.
            Assert.Equal("Files : 0|Folders : 0", ui.Panels);
            Assert.NotNull(bar.Panels[0].Icon);
            Assert.NotNull(bar.Panels[1].Icon);
        }

        [Fact]
        public void AddFolderCountsSubfoldersOnlyWhenTraversing()
        {
            new Ui().Run(AddFolder);
        }

        static IEnumerable<Func<bool>> AddFolder(Ui ui)
        {
            // Three files at depths 0, 1 and 2 under root.
            ui.File("root/a.txt");
            ui.File("root/sub/b.txt");
            ui.File("root/sub/deep/c.txt");
            string root = Path.Combine(ui.Dir, "root");
            ui.Click(ui.Get<Button>("btnFolder"));
            yield return ui.Shown("DialogForm");
            // Choosing nothing cancels the dialog, and the cancelled add must list nothing.
            ui.Choose();
            yield return () => !ui.Current.Visible;
            Assert.Empty(ui.List.Items);
            ui.Click(ui.Get<Button>("btnFolder"));
            yield return ui.Shown("DialogForm");
            ui.Choose(root);
            // With traversal on, all three files are found, and the folders counted are root, sub
            // and deep.
            foreach (Func<bool> step in Added(ui, "3 files added.")) yield return step;
            Assert.Equal("Total Files: 3|Total Folders: 3", ui.Panels);
            ToolStripMenuItem traverse = ui.Get<ToolStripMenuItem>("traverseDirectoriesToolStripMenuItem");
            // One click turns traversal off, so it must start checked.
            traverse.PerformClick();
            Assert.False(traverse.Checked);
            ui.Click(ui.Get<Button>("btnFolder"));
            yield return ui.Shown("DialogForm");
            ui.Choose(root);
            // Only a.txt is found now. Totals add to the previous ones, giving 3 + 1 files and 3 +
            // 1 folders, and the same root is listed twice rather than merged.
            foreach (Func<bool> step in Added(ui, "1 files added.")) yield return step;
            Assert.Equal("Total Files: 4|Total Folders: 4", ui.Panels);
            Assert.Equal(new[] { root, root }, Items(ui.List));
        }

        [Fact]
        public void AddFilesAddsSeveralOrLoadsOneList()
        {
            new Ui().Run(AddFiles);
        }

        static IEnumerable<Func<bool>> AddFiles(Ui ui)
        {
            string a = ui.File("a.txt"), b = ui.File("b.txt"), folder = Path.GetDirectoryName(ui.File("saved/c.txt"));
            string list = Path.Combine(ui.Dir, "saved.lst");
            // A list file is a serialized string array, here holding one folder that contains
            // c.txt.
            Ui.Save(list, new[] { folder });
            ui.Click(ui.Get<Button>("btnFiles"));
            yield return ui.Shown("DialogForm");
            // Two paths at once are typed as quoted names; see Ui.Choose.
            ui.Choose(a, b);
            foreach (Func<bool> step in Added(ui, "2 files added.")) yield return step;
            // Plain files add no folders to the count.
            Assert.Equal("Total Files: 2|Total Folders: 0", ui.Panels);
            ui.Click(ui.Get<Button>("btnFiles"));
            yield return ui.Shown("DialogForm");
            // A single chosen list file is read, and its folder entry is listed instead of the
            // list file itself.
            ui.Choose(list);
            foreach (Func<bool> step in Added(ui, "1 files added.")) yield return step;
            Assert.Equal(new[] { a, b, folder }, Items(ui.List));
        }

        [Fact]
        public void DropAddsPathsLoadsAListAndReportsAMissingOne()
        {
            new Ui().Run(Drop);
        }

        static IEnumerable<Func<bool>> Drop(Ui ui)
        {
            string a = ui.File("a.txt"), folder = Path.GetDirectoryName(ui.File("f/b.txt"));
            string list = Path.Combine(ui.Dir, "drop.lst");
            Ui.Save(list, new[] { a });
            // Text data is refused at DragEnter, so DragDrop is never raised.
            Assert.Equal(DragDropEffects.None, ui.Drop(DataFormats.Text, "not a file"));
            // A file plus a folder holding one file gives 2 files.
            Assert.Equal(DragDropEffects.Copy, ui.Drop(DataFormats.FileDrop, new[] { a, folder }));
            foreach (Func<bool> step in Added(ui, "2 files added.")) yield return step;
            // When the drop holds a list, only the list's entry a is appended, and the folder
            // dropped beside it is not listed again, as the next assertion shows.
            ui.Drop(DataFormats.FileDrop, new[] { list, folder });
            foreach (Func<bool> step in Added(ui, "1 files added.")) yield return step;
            Assert.Equal(new[] { a, folder, a }, Items(ui.List));
            // A path that no longer exists is reported by name, and the list keeps its 3 entries.
            ui.Drop(DataFormats.FileDrop, new[] { Path.Combine(ui.Dir, "gone") });
            yield return ui.Message();
            Assert.Contains("gone", ui.Text);
            ui.Press("OK");
            yield return () => ui.List.Enabled;
            Assert.Equal(3, ui.List.Items.Count);
        }

        [Fact]
        public void RemoveRecountsTheRestWithoutAMessage()
        {
            new Ui().Run(Remove);
        }

        static IEnumerable<Func<bool>> Remove(Ui ui)
        {
            // The folder is f, which holds sub/b.txt, so the drop lists a, f and a again and finds
            // 3 files.
            string a = ui.File("a.txt"), folder = Path.GetDirectoryName(Path.GetDirectoryName(ui.File("f/sub/b.txt")));
            ui.Drop(DataFormats.FileDrop, new[] { a, folder, a });
            foreach (Func<bool> step in Added(ui, "3 files added.")) yield return step;
            // Remove with nothing selected changes nothing. The always-true step just lets a timer
            // tick pass before counting.
            ui.Click(ui.Get<Button>("btnRemove"));
            yield return () => true;
            Assert.Equal(3, ui.List.Items.Count);
            ui.List.SetSelected(0, true);
            ui.List.SetSelected(2, true);
            ui.Click(ui.Get<Button>("btnRemove"));
            // Rows 0 and 2, both a, go. The recount leaves b.txt in f, with f and sub as folders.
            // Removal shows no message, so the wait is on the panels.
            yield return () => ui.Panels == "Total Files: 1|Total Folders: 2";
            Assert.Equal(new[] { folder }, Items(ui.List));
        }

        [Fact]
        public void SaveAndLoadBackupListRefusingOtherContent()
        {
            new Ui().Run(SaveLoad);
        }

        static IEnumerable<Func<bool>> SaveLoad(Ui ui)
        {
            string a = ui.File("a.txt"), folder = Path.GetDirectoryName(ui.File("f/b.txt"));
            string list = Path.Combine(ui.Dir, "backup.lst"), other = Path.Combine(ui.Dir, "other.lst");
            ui.Drop(DataFormats.FileDrop, new[] { a, folder });
            foreach (Func<bool> step in Added(ui, "2 files added.")) yield return step;
            ui.Click(ui.Get<ToolStripMenuItem>("saveBackupListToolStripMenuItem"));
            yield return ui.Shown("DialogForm");
            ui.Choose(list);
            // The saved list is written by the program itself, not by Ui.Save.
            yield return () => File.Exists(list);
            ui.List.SetSelected(0, true);
            ui.List.SetSelected(1, true);
            ui.Click(ui.Get<Button>("btnRemove"));
            // Removing both rows brings the totals back to zero.
            yield return () => ui.Panels == "Total Files: 0|Total Folders: 0";
            ui.Click(ui.Get<ToolStripMenuItem>("loadBackupListToolStripMenuItem"));
            yield return ui.Shown("DialogForm");
            ui.Choose(list);
            // Loading restores both entries. The totals are a and b as files, and f as the only
            // folder, since f has no subfolder.
            foreach (Func<bool> step in Added(ui, "2 files added.")) yield return step;
            Assert.Equal(new[] { a, folder }, Items(ui.List));
            Assert.Equal("Total Files: 2|Total Folders: 1", ui.Panels);
            // This file holds a List<string>, whereas the list files Ui.Save writes elsewhere hold
            // string arrays. Loading it throws a SerializationException, which Ui.Click keeps, and
            // the two listed entries stay.
            Ui.Save(other, new List<string> { a });
            ui.Click(ui.Get<ToolStripMenuItem>("loadBackupListToolStripMenuItem"));
            yield return ui.Shown("DialogForm");
            ui.Choose(other);
            yield return () => ui.Thrown != null;
            Assert.IsType<System.Runtime.Serialization.SerializationException>(ui.Thrown);
            Assert.Equal(2, ui.List.Items.Count);
        }

        [Fact]
        public void CopyFilesInEachModeAndAfterAFailedFile()
        {
            new Ui().Run(Copy);
        }

        static IEnumerable<Func<bool>> Copy(Ui ui)
        {
            // Copying with nothing listed shows a message instead of the dialog.
            ui.Click(ui.Get<ToolStripMenuItem>("copyFilesToToolStripMenuItem"));
            yield return ui.Message();
            Assert.Equal("You need to add files first!", ui.Text);
            ui.Press("OK");
            // a.txt is 2048 bytes, and b.txt and d.txt are 1 byte each. So a full copy is 2050
            // bytes, reported as "2 KB".
            string a = ui.File("root/a.txt", new string('a', 2048)), b = ui.File("root/sub/b.txt"), root = Path.GetDirectoryName(a);
            string deep = Path.GetDirectoryName(ui.File("x/y/deep/d.txt"));
            // Dropping root lists one folder that holds a.txt and sub/b.txt.
            ui.Drop(DataFormats.FileDrop, new[] { root });
            foreach (Func<bool> step in Added(ui, "2 files added.")) yield return step;
            // A root of another depth, added by a later build: each file keeps its own root's tail.
            ui.Drop(DataFormats.FileDrop, new[] { deep });
            foreach (Func<bool> step in Added(ui, "1 files added.")) yield return step;
            // The five rounds go: consolidate into to0, directory copy into to1, backup into to2,
            // then two more consolidations into to0 that hit an error answered Yes and then No.
            string[] modes = { "rbConsolidate", "rbDirectoryCopy", "rbBackup", "rbConsolidate", "rbConsolidate" };
            string[] answers = { null, null, null, "Yes", "No" };
            for (int i = 0; i < modes.Length; i++)
            {
                // Both error rounds clear b.txt and d.txt from to0, so each round starts from a
                // known state. File.Delete on a missing file does nothing.
                if (answers[i] != null)
                {
                    File.Delete(Path.Combine(ui.Dir, "to0", "b.txt"));
                    File.Delete(Path.Combine(ui.Dir, "to0", "d.txt"));
                }
                // Before the Yes round, to0 is emptied and the source b.txt removed. The copy then
                // fails only on b.txt, which is listed but gone.
                if (answers[i] == "Yes")
                {
                    File.Delete(Path.Combine(ui.Dir, "to0", "a.txt"));
                    File.Delete(b);
                }
                ui.Click(ui.Get<ToolStripMenuItem>("copyFilesToToolStripMenuItem"));
                yield return ui.Shown("Copyfilesform");
                // The destinations are to0, to1, to2, to0, to0.
                Ui.Get<TextBox>(ui.Current, "txtDestination").Text = Directory.CreateDirectory(Path.Combine(ui.Dir, "to" + (i < 3 ? i : 0))).FullName;
                Ui.Get<RadioButton>(ui.Current, modes[i]).Checked = true;
                // OK closes the dialog and the copy starts with the chosen options.
                Ui.Get<Button>(ui.Current, "btnOK").PerformClick();
                if (answers[i] != null)
                {
                    // Yes: b.txt has gone since it was listed. No: a.txt is there already and Overwrite is off.
                    yield return ui.Message();
                    // Before continuing, the error message names the file that failed.
                    Assert.Contains(answers[i] == "Yes" ? "b.txt" : "a.txt", ui.Text);
                    ui.Press("OK");
                    yield return () => ui.Message()() && ui.Text == "Would you like to continue?";
                    ui.Press(answers[i]);
                }
                // Yes round: a.txt plus d.txt is 2049 bytes, still "2 KB". No round: stopping at
                // a.txt, which already exists, copies nothing.
                yield return () => ui.Message()() && ui.Text.EndsWith("KB copied successfully");
                Assert.Equal(answers[i] == "No" ? "0 KB copied successfully" : "2 KB copied successfully", ui.Text);
                ui.Press("OK");
                yield return () => ui.List.Enabled;
                // Copying never changes the listed entries.
                Assert.Equal(new[] { root, deep }, Items(ui.List));
                // Yes goes on to d.txt, No stops before it.
                Assert.Equal(answers[i] != "No", File.Exists(Path.Combine(ui.Dir, "to0", "d.txt")));
            }
            // Directory copy keeps each root's own folder name and everything below it.
            Assert.True(File.Exists(Path.Combine(ui.Dir, "to1", "root", "a.txt")) && File.Exists(Path.Combine(ui.Dir, "to1", "root", "sub", "b.txt")));
            // Backup puts the same tree under a CD_backup_0 folder in the destination.
            Assert.True(File.Exists(Path.Combine(ui.Dir, "to2", "CD_backup_0", "root", "sub", "b.txt")));
            // For deep, only its own name is kept under the destination, not x/y above it.
            Assert.True(File.Exists(Path.Combine(ui.Dir, "to1", "deep", "d.txt")) && File.Exists(Path.Combine(ui.Dir, "to2", "CD_backup_0", "deep", "d.txt")));
            // Consolidate copies files flat into to0. After the No round only a.txt is left.
            Assert.Equal(new[] { "a.txt" }, Directory.GetFiles(Path.Combine(ui.Dir, "to0")).Select(Path.GetFileName));
            // A stopped copy leaves the list to add to as before.
            ui.Drop(DataFormats.FileDrop, new[] { a });
            foreach (Func<bool> step in Added(ui, "1 files added.")) yield return step;
            Assert.Equal(new[] { root, deep, a }, Items(ui.List));
        }

        [Fact]
        public void SearchListedFoldersForAPattern()
        {
            new Ui().Run(Search);
        }

        static IEnumerable<Func<bool>> Search(Ui ui)
        {
            // a.txt is in one, ab.log in one/sub, and c.txt in two.
            string a = ui.File("one/a.txt"), b = ui.File("one/sub/ab.log"), c = ui.File("two/c.txt");
            ui.Drop(DataFormats.FileDrop, new[] { a });
            foreach (Func<bool> step in Added(ui, "1 files added.")) yield return step;
            // Only a file is listed, so search refuses to open.
            ui.Click(ui.Get<ToolStripMenuItem>("searchForToolStripMenuItem1"));
            yield return ui.Message();
            Assert.Equal("There must be a folder to search!", ui.Text);
            ui.Press("OK");
            ui.Drop(DataFormats.FileDrop, new[] { Path.GetDirectoryName(a), Path.GetDirectoryName(c) });
            // Folder one gives a.txt and sub/ab.log, and folder two gives c.txt.
            foreach (Func<bool> step in Added(ui, "3 files added.")) yield return step;
            ui.Click(ui.Get<ToolStripMenuItem>("searchForToolStripMenuItem1"));
            yield return ui.Shown("SearchForm");
            Form search = ui.Current;
            ListBox results = Ui.Get<ListBox>(search, "lstResults");
            // Each entry is a pattern followed by its expected results. "a*" matching ab.log shows
            // that subfolders are searched too.
            foreach (string[] expected in new[] { new[] { "*.txt", "a.txt", "c.txt" }, new[] { "a*", "a.txt", "ab.log" } })
            {
                Ui.Get<TextBox>(search, "txtPattern").Text = expected[0];
                Ui.Get<Button>(search, "btnSearch").PerformClick();
                yield return ui.Message();
                // The message counts the matches, e.g. 2 for either pattern.
                Assert.Equal((expected.Length - 1) + " files found!", ui.Text);
                ui.Press("OK");
                Assert.Equal(expected.Skip(1), Items(results));
            }
            // A listed folder is searched, and the search ends, even with no file indexed.
            for (int i = 0; i < 3; i++)
            {
                ui.List.SetSelected(i, true);
            }
            ui.Click(ui.Get<Button>("btnRemove"));
            yield return () => ui.Panels == "Total Files: 0|Total Folders: 0";
            ui.Drop(DataFormats.FileDrop, new[] { Directory.CreateDirectory(Path.Combine(ui.Dir, "empty")).FullName });
            foreach (Func<bool> step in Added(ui, "0 files added.")) yield return step;
            // The still-open search window reuses the "a*" pattern over the new empty folder.
            Ui.Get<Button>(search, "btnSearch").PerformClick();
            yield return ui.Message();
            Assert.Equal("0 files found!", ui.Text);
        }

        [Fact]
        public void AboutAndExit()
        {
            Ui ui = new Ui();
            // Run returns once Exit has closed the main window.
            ui.Run(AboutExit);
            Assert.True(ui.Form.IsDisposed);
        }

        static IEnumerable<Func<bool>> AboutExit(Ui ui)
        {
            // The about box is a message box, so its text and title are read like any other.
            ui.Click(ui.Get<ToolStripMenuItem>("aboutToolStripMenuItem"));
            yield return ui.Message();
            Assert.Equal("DirectoryListDemo 2.0 : author@mail.example", ui.Text);
            Assert.Equal("About DirectoryListDemo", ui.Current.Text);
            ui.Press("OK");
            yield return () => !ui.Current.Visible;
            ui.Click(ui.Get<ToolStripMenuItem>("exitToolStripMenuItem"));
            // This condition never holds. Exit closes the window, which ends Application.Run and
            // the script with it.
            yield return () => false;
        }
    }
}
