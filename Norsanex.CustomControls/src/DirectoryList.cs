/*
 * Shows a list of root files and folders in a list box above a status bar, and runs the slow work
 * on thread-pool threads through delegate BeginInvoke. Build stores the roots in directoryData,
 * and TraverseFiles collects the files and folders under them into llfiles and llfolders. Display
 * then marshals back to the UI thread, fills the list box and re-enables it. Copy copies the
 * indexed files in one of three layouts, Remove and Deserialize both end in Build, and SearchFor
 * fills a caller's list box one folder at a time on the UI thread. The list box's Enabled flag and
 * the fields copy, remove and hasErrored carry state between the worker and Display; Build and
 * Copy do nothing while the list box is disabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Windows.Forms;
using EvlaFen.Controls;

namespace Norsanex.CustomControls
{
    /// <summary>
    /// Control to display directory tree. Creates file list and folder list,
    /// allows copying, removing, searching, serializing
    /// </summary>
    public partial class DirectoryList : Control
    {
        // delegates
        private delegate void GetFilesDelegate();
        private delegate void ReturnResultsDelegate(object stateInfo);
        private delegate void GetResultsDelegate(object stateInfo);
        /// <summary>
        /// Matches CopyFiles, so Copy can start it with BeginInvoke and CopyFilesCallback can take
        /// it back out of the AsyncResult to call EndInvoke.
        /// </summary>
        private delegate void CopyFilesDelegate(string destinationPath, bool overwrite, bool cdBackup, bool consolidate, bool directoryCopy);

        // properties
        private ListBox listbox;
        private StatusBar statusbar;
        private StatusBarPanel filesPanel;
        private StatusBarPanel foldersPanel;
        private StatusBarProgressPanel progressPanel;

        // directory information
        private string[] directoryData;
        /// <summary>
        /// Full paths gathered by TraverseFiles: llfiles holds each file, and llfolders holds each
        /// folder with a trailing separator. Both grow across builds and are emptied only by
        /// Remove.
        /// </summary>
        private LinkedList<string> llfiles;
        private LinkedList<string> llfolders;
        /// <summary>
        /// Running totals of llfiles and llfolders entries. beginFileCount holds fileCount at the
        /// start of a build, so Display can report how many files that build added.
        /// </summary>
        private int beginFileCount, fileCount, folderCount;

        // flags
        private bool hasErrored;
        private bool complete;
        /// <summary>
        /// copy and remove pick the branch Display takes once the worker finishes, and Display
        /// resets both. hasErrored sends it down the failure branch instead.
        /// </summary>
        private bool copy;
        private bool remove;
        private bool showProgressBar;
        /// <summary>
        /// Read by TraverseFolder to decide whether to descend into subfolders. It is set by Build,
        /// Deserialize and the TraverseDirectory property.
        /// </summary>
        private bool traverseDirectory;

        /// <summary>
        /// State handed to the search worker and, through Control.Invoke, to ReturnResults for each
        /// folder. Before each call, filetype is overwritten with the folder path plus the user's
        /// pattern.
        /// </summary>
        private class SearchInfo
        {
            public int linkedListLength;
            public string filetype;
            public ListBox results;
            public LinkedListNode<string> currentSearchNode;

            public SearchInfo(string fromuser, ListBox todisplayresults, LinkedListNode<string> currentNode, int folderCount)
            {
                filetype = fromuser;
                results = todisplayresults;
                currentSearchNode = currentNode;
                linkedListLength = folderCount;
            }
        }

        /// <summary>
        /// P/Invoke entry points: SendMessage to the Win32 list box window, and the C runtime free
        /// that releases strings and arrays returned by the native directory API.
        /// </summary>
        private static class NativeMethods
        {
            [DllImport("user32.dll")]
            public static extern int SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

            [DllImport("msvcrt.dll", EntryPoint = "free", CallingConvention = CallingConvention.Cdecl)]
            public static extern unsafe void Free(void* ptr);
        }

        /// <summary>
        /// Restricts the BinaryFormatter in Deserialize to string[]. The assembly name is ignored,
        /// and any other type name throws SerializationException, which reaches the caller of
        /// Deserialize.
        /// </summary>
        private sealed class StringArrayBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(string[]).FullName)
                {
                    return typeof(string[]);
                }
                throw new SerializationException("Unexpected type in directory list file: " + typeName);
            }
        }

        /// <summary>
        /// Holds a pointer to a native DirectoryAPI struct and turns its ANSI string results into
        /// managed arrays. Memory returned by the native calls is freed here with the C runtime
        /// free, and the struct itself is freed on Dispose.
        /// </summary>
        private class DirectoryAPIWrapper : IDisposable
        {
            private unsafe DirectoryAPI* api;

            private unsafe void ReleaseApi()
            {
                if (api != null)
                {
                    NativeMethods.Free(api);
                    api = null;
                }
            }

            /// <summary>
            /// Passes the folder as a temporary ANSI copy in unmanaged memory, then copies each
            /// returned string into a managed array. Any exception shows a message box, and the
            /// method returns what it had, which is null if the array was never created.
            /// </summary>
            public unsafe string[] GetFiles(string currentDirectory)
            {
                int i;
                sbyte** files;
                string[] fileList = null;
                sbyte* charPtr;
                try
                {
                    charPtr = (sbyte*)Marshal.StringToHGlobalAnsi(currentDirectory).ToPointer();
                    files = api->getFiles(charPtr);
                    // The count is read only after getFiles returns, so the native call must set
                    // ndirectoryFileCount for this folder. A count of 0 gives an empty array
                    // rather than null.
                    fileList = new string[api->ndirectoryFileCount];
                    if (api->ndirectoryFileCount > 0)
                    {
                        // Walks from the last index down to 0. Each native string is copied before
                        // it is freed, and its slot is nulled so the freed pointer is not kept.
                        for (i = api->ndirectoryFileCount; --i >= 0;)
                        {
                            fileList[i] = new string(files[i]);
                            NativeMethods.Free(files[i]);
                            files[i] = null;
                        }
                    }
                    if (files != null)
                    {
                        NativeMethods.Free(files);
                        files = null;
                    }
                    // Released after the native call, since getFiles reads the path through
                    // charPtr.
                    Marshal.FreeHGlobal(new IntPtr(charPtr));
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message, "GetFiles Error");
                }
                return fileList;
            }

            /// <summary>
            /// Same steps as GetFiles, using getDirectories and ndirectorySubdirCount.
            /// </summary>
            public unsafe string[] GetDirectories(string currentDirectory)
            {
                int i;

                sbyte** directories;
                string[] dirList = null;
                sbyte* charPtr;
                try
                {
                    charPtr = (sbyte*)Marshal.StringToHGlobalAnsi(currentDirectory).ToPointer();
                    directories = api->getDirectories(charPtr);
                    dirList = new string[api->ndirectorySubdirCount];
                    if (api->ndirectorySubdirCount > 0)
                    {
                        for (i = api->ndirectorySubdirCount; --i >= 0;)
                        {
                            dirList[i] = new string(directories[i]);
                            NativeMethods.Free(directories[i]);
                            directories[i] = null;
                        }
                    }
                    if (directories != null)
                    {
                        NativeMethods.Free(directories);
                        directories = null;
                    }
                    Marshal.FreeHGlobal(new IntPtr(charPtr));
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message, "GetDirectories Error");
                }
                return dirList;
            }

            /// <summary>
            /// Returns false when the native call throws, after showing the error, so a failure
            /// looks the same as a missing folder.
            /// </summary>
            public unsafe bool DirectoryExists(string currentDirectory)
            {
                sbyte* data;
                bool flag = false;
                try
                {
                    data = (sbyte*)Marshal.StringToHGlobalAnsi(currentDirectory).ToPointer();
                    flag = api->directoryExists(data);
                    Marshal.FreeHGlobal(new IntPtr(data));
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message, "DirectoryExists Error");
                }
                return flag;
            }

            /// <summary>
            /// The native struct is released only on an explicit Dispose. ReleaseApi nulls the
            /// pointer, so a second Dispose does nothing.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (disposing)
                {
                    ReleaseApi();
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Compares files by their last written date
        /// </summary>
        private class CompareFileInfo : IComparer, IDisposable
        {
            /// <summary>
            /// Orders by LastWriteTime, oldest first, so TraverseFolder lists each folder's files
            /// from oldest to newest. Both arguments must be FileInfo, or the cast throws
            /// InvalidCastException.
            /// </summary>
            public virtual int Compare(object x, object y)
            {
                FileInfo file1 = null;
                FileInfo file2 = null;

                file1 = (FileInfo)x;
                file2 = (FileInfo)y;

                return DateTime.Compare(file1.LastWriteTime, file2.LastWriteTime);
            }

            /// <summary>
            /// Holds no resources; IDisposable lets TraverseFolder create it in a using block.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        // Initialize the form's controls
        private void InitializeControls()
        {
            // create a listbox
            listbox = new ListBox();
            listbox.Dock = DockStyle.Fill;
            listbox.HorizontalScrollbar = false;
            listbox.SelectionMode = SelectionMode.MultiExtended;
            listbox.AllowDrop = false;

            // create the statusbar
            statusbar = new StatusBar();
            statusbar.Dock = DockStyle.Bottom;
            statusbar.ShowPanels = true;
            statusbar.SizingGrip = false;

            // create resourcemanager
            string resname = "DirectoryList.DirectoryList";
            ResourceManager resmanager = new ResourceManager(resname, GetType().Assembly);

            // create/initialize statusbar panels
            filesPanel = new StatusBarPanel();
            filesPanel.AutoSize = StatusBarPanelAutoSize.Contents;
            filesPanel.Text = "Files : 0";
            filesPanel.Icon = (System.Drawing.Icon)resmanager.GetObject("documents");

            foldersPanel = new StatusBarPanel();
            foldersPanel.AutoSize = StatusBarPanelAutoSize.Contents;
            foldersPanel.Width = 110;
            foldersPanel.Text = "Folders : 0";
            foldersPanel.Icon = (System.Drawing.Icon)resmanager.GetObject("folder");

            resmanager = null;

            // create/initialize the progress bar panel
            progressPanel = new StatusBarProgressPanel();
            // Routes the status bar's DrawItem events to the progress panel's own handler.
            statusbar.DrawItem += new StatusBarDrawItemEventHandler(progressPanel.ParentDrawItemHandler);
            progressPanel.AutoSize = StatusBarPanelAutoSize.Spring;
            // Maximum starts at 0 with the bar hidden; Build and Copy set the real range and show
            // it.
            progressPanel.ProgressBar.Maximum = 0;
            progressPanel.ProgressBar.Value = 0;
            progressPanel.ProgressBar.Step = 1;
            progressPanel.ProgressBar.Visible = false;

            // place panels in statusbar panel collection
            StatusBarPanel[] statusbarPanels = {
                filesPanel,
                foldersPanel,
                progressPanel
            };
            statusbar.Panels.AddRange(statusbarPanels);

            // add the newly created controls to the form's control collection
            Control[] controlArray = {
                listbox,
                statusbar
            };

            // WinForms docks in reverse z-order. The status bar, added last, takes the bottom edge
            // first, and the list box fills what remains.
            Controls.AddRange(controlArray);
        }

        // general methods
        private void ReleaseMembers()
        {
            // Releases the child controls and panels and drops the root array. It is called only
            // from Dispose(true).
            DisposeObject(llfiles);
            DisposeObject(llfolders);
            DisposeObject(listbox);
            DisposeObject(statusbar);
            DisposeObject(filesPanel);
            DisposeObject(foldersPanel);
            DisposeObject(progressPanel);
            directoryData = null;
        }

        /// <summary>
        /// Calls Dispose on anything that implements IDisposable and skips null and everything
        /// else.
        /// </summary>
        private static void DisposeObject(object item)
        {
            IDisposable disposable = item as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }

        /// <summary>
        /// The finally makes the base Control release its handle even if releasing a member throws.
        /// The finalizer path skips the members.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    ReleaseMembers();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread through BeginInvoke from Build. The roots in directoryData
        /// are counted into llfiles and llfolders, and Display shows the result.
        /// </summary>
        private void TraverseFiles()
        {
            // Display's normal branch reads beginFileCount. For example, 120 files before this
            // build and 150 after reports 30 files added.
            beginFileCount = fileCount;
            try
            {
                foreach (string root in directoryData)
                {
                    // A root that names an existing file is indexed alone; anything else is
                    // treated as a folder. A missing path then makes DirectoryInfo.GetFiles throw,
                    // which ends the build through the catch below.
                    if (File.Exists(root))
                    {
                        llfiles.AddLast(root);
                        fileCount++;
                    }
                    else
                    {
                        TraverseFolder(new DirectoryInfo(root));
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure stops the remaining roots, and entries already added stay in
                // llfiles, llfolders and the counts. This message box is shown from the worker
                // thread.
                MessageBox.Show(e.Message);
                hasErrored = true;
            }
            // Called on both outcomes, so the list box is re-enabled and the cursor reset.
            Display();
        }

        /// <summary>
        /// When traverseDirectory is true, recursion depth follows folder depth. When it is false,
        /// only each root folder's own files are listed.
        /// </summary>
        private void TraverseFolder(DirectoryInfo folder)
        {
            FileInfo[] files = folder.GetFiles();
            using (CompareFileInfo comparer = new CompareFileInfo())
            {
                Array.Sort(files, comparer);
            }
            // Folders end with the separator, so SearchFor can append the user's pattern.
            llfolders.AddLast(folder.FullName.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar);
            folderCount++;
            foreach (FileInfo file in files)
            {
                llfiles.AddLast(file.FullName);
                fileCount++;
            }
            // One progress step per folder visited. During a build, ShowProgress also moves the
            // bar's maximum to llfolders.Count.
            ShowProgress();
            if (traverseDirectory)
            {
                foreach (DirectoryInfo subfolder in folder.GetDirectories())
                {
                    TraverseFolder(subfolder);
                }
            }
        }

        private void TraverseFilesCallback(IAsyncResult ar)
        {
            GetFilesDelegate delegate1 = null;

            // A delegate's BeginInvoke returns an AsyncResult whose AsyncDelegate is the delegate
            // itself, which is how the callback gets it back for EndInvoke.
            AsyncResult result = ar as AsyncResult;
            delegate1 = result.AsyncDelegate as GetFilesDelegate;

            // Completes the asynchronous call and rethrows any exception that escaped
            // TraverseFiles.
            delegate1.EndInvoke(ar);
        }

        private void Display()
        {
            // Worker threads reach this through TraverseFiles and CopyFilesCallback. BeginInvoke
            // posts the call to the UI thread and returns at once, so the worker does not wait for
            // the list box to fill.
            if (listbox.InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(Display));
            }
            else
            {
                // After a failure no roots are added to the list box. The flags and the progress
                // bar are reset so the next command can run.
                if (hasErrored)
                {
                    copy = false;
                    remove = false;
                    Cursor = Cursors.Default;
                    progressPanel.ProgressBar.Visible = false;
                    hasErrored = false;
                }
                else if (copy || remove)
                {
                    // After a copy or a remove, directoryData already holds the full list, so the
                    // list box is rebuilt from it rather than appended to.
                    copy = false;
                    remove = false;
                    listbox.Items.Clear();
                    listbox.Items.AddRange(directoryData);
                    Cursor = Cursors.Default;
                    progressPanel.ProgressBar.Visible = false;
                }
                else
                {
                    // A normal build appends the new roots to whatever the list box already shows,
                    // so Build and Deserialize add to the current list.
                    listbox.Items.AddRange(directoryData);
                    Cursor = Cursors.Default;
                    progressPanel.ProgressBar.Visible = false;

                    int addedFileCount = fileCount - beginFileCount;

                    MessageBox.Show(addedFileCount + " files added.", "DirectoryList Results", MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                }
                // Re-enabling the list box is what lets Build, Copy, Serialize and Deserialize run
                // again.
                listbox.Enabled = true;
                filesPanel.Text = "Total Files: " + Convert.ToString(fileCount);
                foldersPanel.Text = "Total Folders: " + Convert.ToString(folderCount);
            }
        }

        /// <summary>
        /// Runs on the worker's thread after CopyFiles returns. Display then resets the copy flag
        /// and refills the list box on the UI thread.
        /// </summary>
        private void CopyFilesCallback(IAsyncResult ar)
        {
            CopyFilesDelegate delegate1 = null;
            AsyncResult result = null;
            result = ar as AsyncResult;
            delegate1 = (CopyFilesDelegate)result.AsyncDelegate;

            delegate1.EndInvoke(ar);

            Display();
        }

        private void CopyFiles(string destinationPath, bool overwrite, bool cdBackup, bool consolidate, bool directoryCopy)
        {
            // Runs on a thread-pool thread, so every message box here is shown from that thread.
            // The layout is picked per file: consolidate first, then cdBackup, then directoryCopy.
            complete = false;
            copy = true;
            hasErrored = false;
            // In the three modes the buffer is reset to destinationPath before each file, so that
            // path is the prefix of every target.
            StringBuilder copyDestination = new StringBuilder(destinationPath, 128);

            long iBytes = 0;
            FileInfo fileInfo = null;
            int dirindx;
            int slashIndex;
            int counter;
            long cdsize;
            long filesize;
            LinkedListNode<string> llfilesNode;
            string tester;
            string folderTail;
            string root;

            llfilesNode = llfiles.First;
            cdsize = 0;
            counter = 0;
            // copy files
            while (llfilesNode != null)
            {
                fileInfo = new FileInfo(llfilesNode.Value);
                // The node is advanced before the copy, so setting llfilesNode to null in the
                // catch stops the loop after the current file.
                llfilesNode = llfilesNode.Next;
                // The size is read inside the try, so a file that has gone since it was listed, or
                // a folder that cannot be made, is reported like a failed copy. filesize is zeroed
                // first, so the catch takes nothing off for a file whose size was never read.
                filesize = 0;
                try
                {
                    filesize = fileInfo.Length;
                    iBytes += filesize;
                    // if consolidate == true, all files get copied to one place.
                    if (consolidate == true)
                    {
                        // Every file lands directly under destinationPath, which must end with a
                        // separator: D:\Backup\ plus a.txt gives D:\Backup\a.txt. Files with the
                        // same name from different folders share one target, so with overwrite
                        // false the second copy throws and reaches the prompt below.
                        copyDestination.Replace(copyDestination.ToString(), destinationPath);
                        copyDestination.Append(fileInfo.Name);
                    }
                    else if (directoryCopy == true || cdBackup == true)
                    {
                        copyDestination.Replace(copyDestination.ToString(), destinationPath);
                        if (cdBackup == true)
                        {
                            // if size of file being copied + size of previous files copied is less than CD size limit, then copy the
                            //	file to the same destination, otherwise increment destination counter and copy to new destination.
                            if (filesize + cdsize <= 734003200)
                            {
                                cdsize += filesize;
                            }
                            else
                            {
                                // Example: after 700,000,000 bytes in the current set, a
                                // 50,000,000-byte file makes 750,000,000, which is above
                                // 734,003,200 (700 × 1024 × 1024). counter moves to the next set
                                // and cdsize restarts at 50,000,000. A file larger than the limit
                                // still gets a set to itself.
                                counter++;
                                cdsize = filesize;
                            }
                            // build a file path, for CD backup
                            copyDestination.Append("CD_backup_");
                            copyDestination.Append(counter);
                            copyDestination.Append(Path.DirectorySeparatorChar);

                            // The loop walks the root folders in directoryData order until it reaches
                            // the root that holds the file, and cuts the tail of the file's folder
                            // from that root alone. The "?" seed can never appear in a Windows path,
                            // so the loop body always runs at least once.
                            dirindx = 0;
                            folderTail = "?";
                            while (fileInfo.DirectoryName.IndexOf(folderTail) < 0)
                            {
                                root = directoryData[dirindx];
                                // Trace: root C:\Data\Photos has its last separator at index 7, so
                                // a file in C:\Data\Photos\2020 gets the tail \Photos\2020, which
                                // is found in its folder path and ends the loop. If no root holds
                                // the file, dirindx runs past the end of directoryData, and the
                                // IndexOutOfRangeException is handled like a failed copy.
                                slashIndex = root.LastIndexOf(Path.DirectorySeparatorChar);
                                // The file's folder is cut at the position of the last separator in
                                // the root path. The tail keeps the root folder's own name and the
                                // subfolders below it, so the tree is rebuilt under the backup set.
                                // A root that holds the file is the file itself or a folder above
                                // it; any other root leaves the seed, so the next root is tried.
                                if ((fileInfo.FullName + Path.DirectorySeparatorChar).StartsWith(
                                    root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar))
                                {
                                    folderTail = fileInfo.DirectoryName.Substring(slashIndex);
                                }
                                dirindx++;
                            }
                            copyDestination.Append(folderTail);
                            // CreateDirectory builds every missing level of the set folder and
                            // tail, and does nothing for folders that already exist.
                            Directory.CreateDirectory(copyDestination.ToString());
                            copyDestination.Append(Path.DirectorySeparatorChar);

                            copyDestination.Append(fileInfo.Name);
                        }

                        // backup files by directory. goes through each directory that is listed in the program until it finds
                        //	the file's directory that we are trying to copy. Then takes the file path and concatinates the directory
                        //	so the hierrarchy of the files is maintained.
                        else if (directoryCopy == true)
                        {
                            dirindx = 0;
                            tester = "?";
                            while (fileInfo.DirectoryName.IndexOf(tester) < 0)
                            {
                                root = directoryData[dirindx];
                                slashIndex = root.LastIndexOf(Path.DirectorySeparatorChar);
                                // A root that does not hold the file keeps the seed, as in the CD
                                // backup loop. When the file's folder path is exactly as long as the
                                // cut position, Substring would return an empty tail, so the folder's
                                // own name is used instead.
                                if (!(fileInfo.FullName + Path.DirectorySeparatorChar).StartsWith(
                                    root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar))
                                {
                                    tester = "?";
                                }
                                else if (fileInfo.DirectoryName.Length == slashIndex)
                                {
                                    // Example: a root that is the file C:\Data\a.txt cuts at index
                                    // 7, which is the length of C:\Data, so the tail becomes Data.
                                    tester = fileInfo.Directory.Name;
                                }
                                else
                                {
                                    tester = fileInfo.DirectoryName.Substring(slashIndex);
                                }
                                dirindx++;
                            }
                            copyDestination.Append(tester);
                            Directory.CreateDirectory(copyDestination.ToString());
                            copyDestination.Append(Path.DirectorySeparatorChar);
                            copyDestination.Append(fileInfo.Name);
                        }
                    }

                    // With none of the three modes set, the buffer still holds destinationPath
                    // alone, and File.Copy takes it as the target file name. With overwrite false,
                    // an existing target throws IOException.
                    File.Copy(fileInfo.FullName, copyDestination.ToString(), overwrite);
                    ShowProgress();
                }
                // catch failed copy attempts
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                    // Answering Yes skips the file. Its size comes off the byte total, and a
                    // progress step keeps the bar in line with the files handled.
                    if (MessageBox.Show("Would you like to continue?", "Warning!", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) ==
                        DialogResult.Yes)
                    {
                        iBytes -= filesize;
                        ShowProgress();
                    }
                    else
                    {
                        hasErrored = true;
                        iBytes -= filesize;
                        // Answering No ends the loop, and hasErrored sends Display down its
                        // failure branch.
                        llfilesNode = null;
                    }
                }
            }
            // A final step after the loop; PerformStep stops at the bar's Maximum.
            ShowProgress();
            // Integer division to kilobytes: 1,536,000 bytes reports 1500 KB, and anything under
            // 1024 bytes reports 0.
            iBytes /= 1024;

            complete = true;

            // Shown after an abort as well, covering only the files copied before it.
            MessageBox.Show(Convert.ToString(iBytes) + " KB copied successfully", "Backup Complete", MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
        }

        public DirectoryList()
        {
            // If InitializeControls throws, the finally disposes the base Control before the
            // exception leaves the constructor. This.Dispose is not called, so ReleaseMembers does
            // not run.
            bool initialized = false;
            try
            {
                llfiles = new LinkedList<string>();
                llfolders = new LinkedList<string>();
                beginFileCount = 0;
                fileCount = 0;
                folderCount = 0;

                // initialize controls
                InitializeControls();
                initialized = true;
            }
            finally
            {
                if (!initialized)
                {
                    base.Dispose(true);
                }
            }
        }

        // utilities
        public void Build(string[] data, bool subdirsFlag)
        {
            GetFilesDelegate delegate1 = null;
            // A disabled list box means a build or copy is still running, and the call is ignored
            // without notice.
            if (listbox.Enabled == true)
            {
                listbox.Enabled = false;
                Cursor = Cursors.WaitCursor;
                // The bar starts with one step per root. ShowProgress replaces this maximum with
                // the folder count as folders are found.
                progressPanel.ProgressBar.Maximum = data.Length;
                progressPanel.ProgressBar.Value = 0;
                progressPanel.ProgressBar.Visible = true;
                traverseDirectory = subdirsFlag;
                // Cloned, so later changes to the caller's array do not reach the worker.
                directoryData = (string[])data.Clone();
                delegate1 = new GetFilesDelegate(TraverseFiles);
                // Returns at once. Completion shows only as Display re-enabling the list box.
                delegate1.BeginInvoke(new AsyncCallback(TraverseFilesCallback), null);
            }
        }

        public void Copy(string destinationPath, bool overwrite, bool cdBackup, bool consolidate, bool directoryCopy)
        {
            CopyFilesDelegate delegate1 = null;
            if (listbox.Enabled == true)
            {
                listbox.Enabled = false;
                Cursor = Cursors.WaitCursor;
                // One step per indexed file; ShowProgress hides the bar once its value reaches
                // this maximum.
                progressPanel.ProgressBar.Maximum = fileCount;
                progressPanel.ProgressBar.Value = 0;
                progressPanel.ProgressBar.Visible = true;
                // The roots are taken from the list, as Serialize does, so every file finds its own
                // root and Display puts back the whole list, not only the roots of the last build.
                directoryData = new string[listbox.Items.Count];
                listbox.Items.CopyTo(directoryData, 0);
                delegate1 = new CopyFilesDelegate(CopyFiles);
                delegate1.BeginInvoke(destinationPath, overwrite, cdBackup, consolidate, directoryCopy, new AsyncCallback(CopyFilesCallback), null);
            }
        }

        public void Serialize(string filename)
        {
            IFormatter formatter = null;
            FileStream stream = null;
            if (listbox.Enabled == true)
            {
                // The roots are taken from the list box: the array is resized to its item count
                // and refilled before writing.
                if (directoryData != null)
                {
                    Array.Clear(directoryData, 0, directoryData.Length);
                    Array.Resize<string>(ref directoryData, listbox.Items.Count);
                }
                else
                {
                    directoryData = new string[listbox.Items.Count];
                }
                listbox.Items.CopyTo(directoryData, 0);
                try
                {
                    // File.Create replaces any existing file. On failure the stream is disposed
                    // and a warning is shown, and the exception is not passed on.
                    stream = File.Create(filename);
                    formatter = new BinaryFormatter();
                    formatter.Serialize(stream, directoryData);
                    DisposeObject(formatter);
                    stream.Close();
                }
                catch (Exception e)
                {
                    DisposeObject(stream);
                    MessageBox.Show(e.Message, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        public void Deserialize(string filename, bool subDirsFlag)
        {
            IFormatter formatter = null;
            FileStream stream = null;
            if (listbox.Enabled == true)
            {
                traverseDirectory = subDirsFlag;
                stream = File.Open(filename, FileMode.Open, FileAccess.Read);
                formatter = new BinaryFormatter();
                // The binder accepts only string[], so a file holding any other type fails in
                // Deserialize below.
                formatter.Binder = new StringArrayBinder();
                if (directoryData != null)
                {
                    Array.Clear(directoryData, 0, directoryData.Length);
                }
                // The file is opened and read outside any catch, so a missing file or a bad stream
                // reaches the caller; the finally closes the stream first. The formatter rejects
                // any other type before the cast.
                try
                {
                    directoryData = (string[])formatter.Deserialize(stream);
                    DisposeObject(formatter);
                }
                finally
                {
                    stream.Close();
                }
                // Build appends the loaded roots to the current list and indexes them with
                // subDirsFlag.
                Build(directoryData, traverseDirectory);
            }
        }

        public void Remove()
        {
            if (listbox.SelectedItems.Count > 0)
            {
                while (listbox.SelectedIndices.Count > 0)
                {
                    // The highest selected index is removed first, so the lower ones still name
                    // selected entries (Mono's list box does not shift them after a removal).
                    listbox.Items.RemoveAt(listbox.SelectedIndices[listbox.SelectedIndices.Count - 1]);
                }
                // directoryData is shrunk to the remaining item count and refilled from the list
                // box, which gives Build the surviving roots.
                Array.Resize<string>(ref directoryData, listbox.Items.Count);
                Array.Clear(directoryData, 0, listbox.Items.Count);
                listbox.Items.CopyTo(directoryData, 0);
                llfiles.Clear();
                llfolders.Clear();
                // The lists and counts restart from zero, because Build rescans every remaining
                // root rather than taking entries out.
                fileCount = 0;
                folderCount = 0;
                // remove makes Display clear the list box and show directoryData, instead of
                // appending to it.
                remove = true;
                Build(directoryData, traverseDirectory);
            }
        }

        // search related methods and variables
        public void SearchFor(string filetype, ListBox results)
        {
            GetResultsDelegate resultsDelegate = null;
            SearchInfo searchStats = null;
            // The results list box's cursor acts as a busy flag: a search starts only while it is
            // Cursors.Default, and ReturnResults restores it after the last folder.
            if (results.Cursor == Cursors.Default)
            {
                // Paired with the EndUpdate in ReturnResults after the last folder.
                results.BeginUpdate();
                results.Cursor = Cursors.WaitCursor;
                // The caller's pattern is kept in filetype until GetResults prefixes it with each
                // folder path.
                searchStats = new SearchInfo(filetype, results, llfolders.First, llfolders.Count);
                resultsDelegate = new GetResultsDelegate(GetResults);
                resultsDelegate.BeginInvoke(searchStats, new AsyncCallback(GetResultsCallback), null);
            }
        }

        private void ReturnResults(object stateInfo)
        {
            SearchInfo searchInformation = null;

            searchInformation = stateInfo as SearchInfo;
            IntPtr charPtr = Marshal.StringToHGlobalAnsi(searchInformation.filetype);

            // Sends the folder path plus pattern to the results list box window as an ANSI string.
            // SendMessage returns only after the window has handled the message, so the unmanaged
            // copy can be freed right after.
            NativeMethods.SendMessage(searchInformation.results.Handle, 0x18D, (IntPtr)16, charPtr);
            Marshal.FreeHGlobal(charPtr);

            // Only the call for the last folder in llfolders finishes the search.
            if (searchInformation.currentSearchNode.Next == null)
            {
                searchInformation.results.Cursor = Cursors.Default;
                // The count returned by this message is reported as the number of files found.
                int resultCount = NativeMethods.SendMessage(searchInformation.results.Handle,
                                       0x18B,
                                       IntPtr.Zero,
                                       IntPtr.Zero);
                MessageBox.Show(resultCount + " files found!", "Results", MessageBoxButtons.OK, MessageBoxIcon.Information);
                searchInformation.results.EndUpdate();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread and walks llfolders in order. Invoke blocks until
        /// ReturnResults has run on the UI thread, so each folder's values in the shared SearchInfo
        /// are read before the next folder overwrites them.
        /// </summary>
        private void GetResults(object stateInfo)
        {
            LinkedListNode<string> node = null;

            SearchInfo searchInformation = null;

            string pattern = null;

            object[] args = null;

            try
            {
                searchInformation = stateInfo as SearchInfo;
                // Every listed folder is searched, even with no files indexed, so ReturnResults
                // reaches the last folder, shows the count and ends the update.
                if (llfolders.Count > 0)
                {
                    node = llfolders.First;
                    pattern = searchInformation.filetype;
                    while (node != null)
                    {
                        // Example: folder C:\Data\ and pattern *.txt give C:\Data\*.txt. pattern
                        // keeps the original, so it is not prefixed twice.
                        searchInformation.filetype = node.Value + pattern;
                        searchInformation.currentSearchNode = node;
                        args = new object[] { searchInformation };
                        searchInformation.results.Invoke(new ReturnResultsDelegate(ReturnResults), args);
                        node = node.Next;
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        private void GetResultsCallback(IAsyncResult ar)
        {
            GetResultsDelegate delegate1 = null;
            AsyncResult result = null;
            result = ar as AsyncResult;
            delegate1 = (GetResultsDelegate)result.AsyncDelegate;
            // Completes the asynchronous search call started in SearchFor.
            delegate1.EndInvoke(ar);
        }

        private void ShowProgress()
        {
            // Worker threads post the call to the UI thread with BeginInvoke and go on without
            // waiting.
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(ShowProgress));
            }
            else
            {
                if (copy == true)
                {
                    // During a copy, the bar is hidden once its value reaches Maximum, which Copy
                    // set to fileCount.
                    if (progressPanel.ProgressBar.Value == progressPanel.ProgressBar.Maximum)
                    {
                        progressPanel.ProgressBar.Visible = false;
                    }
                }
                else
                {
                    // During a build, the maximum follows the folders found so far, replacing the
                    // root count Build set.
                    progressPanel.ProgressBar.Maximum = llfolders.Count;
                }
                progressPanel.ProgressBar.PerformStep();
            }
        }

        // class Properties

        public int FileCount
        {
            // Counts every file indexed since the last Remove, across builds.
            get
            {
                return fileCount;
            }
        }

        public int FolderCount
        {
            get
            {
                return folderCount;
            }
        }

        public bool TraverseDirectory
        {
            get
            {
                return traverseDirectory;
            }
            set
            {
                // TraverseFolder reads this at every folder, so a change during a running build
                // affects the folders not yet visited.
                traverseDirectory = value;
            }
        }

        public ListBox.ObjectCollection Items
        {
            get
            {
                // Gives callers the list box's own collection. Items changed here become the roots
                // that Copy, Serialize and Remove read back.
                return listbox.Items;
            }
        }

        public bool ShowProgressBar
        {
            get
            {
                // Reports the bar's current visibility, which Build, Copy, Display and
                // ShowProgress also change, not the last value set.
                showProgressBar = progressPanel.ProgressBar.Visible;
                return showProgressBar;
            }
            set
            {
                showProgressBar = value;
                progressPanel.ProgressBar.Visible = showProgressBar;
            }
        }
    }
}
