/*
 * Test harness that owns one Form1 and a new temporary folder for each run. Run drives a script
 * from a 50 ms timer inside the form's own message loop. Private fields of the form, its
 * DirectoryList, dialogs and message boxes are reached by reflection. Current holds the window
 * most recently found by Shown, and Press and Choose act on it. When the script ends, leftover
 * windows are answered or closed, the folder is deleted, and any script failure is rethrown on the
 * test thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DirectoryListDemo.Tests
{
    /// <summary>
    /// Runs Form1 in its own message loop and plays a script on a UI timer: each yielded
    /// condition is waited for, so the script goes on while a modal dialog or message box is open.
    /// </summary>
    sealed class Ui
    {
        public readonly Form1 Form = new Form1();
        public readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dltest-" + Guid.NewGuid())).FullName;
        /// <summary>
        /// Set as a side effect of Shown's condition, so it points at the window the last wait
        /// found.
        /// </summary>
        public Form Current;
        public Exception Thrown;
        /// <summary>
        /// Windows already pressed or chosen. A dismissed window can still be visible for a moment,
        /// and this keeps Shown from matching it again.
        /// </summary>
        private readonly HashSet<Form> answered = new HashSet<Form>();

        /// <summary>
        /// Walks up the base types because a private field is found only on the type that declares
        /// it. The name must exist somewhere in the chain.
        /// </summary>
        public static T Get<T>(object o, string name)
        {
            Type type = o.GetType();
            while (type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic) == null)
            {
                type = type.BaseType;
            }
            return (T)type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
        }

        public T Get<T>(string name)
        {
            return Get<T>(Form, name);
        }

        public ListBox List
        {
            get { return Get<ListBox>(Form.CurrentDirectoryList, "listbox"); }
        }

        public string Panels
        {
            // The file and folder panel texts joined by "|".
            get { return Get<StatusBarPanel>(Form.CurrentDirectoryList, "filesPanel").Text + "|" + Get<StatusBarPanel>(Form.CurrentDirectoryList, "foldersPanel").Text; }
        }

        /// <summary>
        /// Creates any missing parent folders. The default content "x" is one byte, which the copy
        /// test's KB totals rely on.
        /// </summary>
        public string File(string name, string text = "x")
        {
            string path = Path.Combine(Dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            System.IO.File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Clicks later, from the message loop, so that a dialog it opens does not block the script;
        /// what the click throws is kept, where the message loop would report it.
        /// </summary>
        public void Click(object item)
        {
            // Queued with BeginInvoke, so a modal window opened by the click runs its loop under
            // the timer instead of inside the script. dynamic lets this take both buttons and menu
            // items.
            Form.BeginInvoke((Action)(() =>
            {
                try
                {
                    ((dynamic)item).PerformClick();
                }
                catch (Exception e)
                {
                    Thrown = e;
                }
            }));
        }

        public Func<bool> Shown(string typeName)
        {
            // Matches by type name, because dialog and message box window types are not public.
            // Hidden windows and answered ones are skipped.
            return () => (Current = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == typeName && f.Visible && !answered.Contains(f))) != null;
        }

        public Func<bool> Message()
        {
            return Shown("MessageBoxForm");
        }

        public string Text
        {
            // The message text is a private field of the message box window.
            get { return Get<string>(Current, "msgbox_text"); }
        }

        public void Press(string button)
        {
            // Marked before the click, so a later wait can't find the closing window.
            answered.Add(Current);
            // Null slots in the button array are skipped, and the first button with that caption
            // is pressed.
            Get<Button[]>(Current, "buttons").First(b => b != null && b.Text == button).PerformClick();
        }

        /// <summary>Answers the open file or folder dialog with the given paths, as typed by a user; none cancels it.</summary>
        public void Choose(params string[] paths)
        {
            // The dialog window's owner field holds the file or folder dialog object it belongs
            // to.
            object dialog = Get<object>(Current, "owner");
            answered.Add(Current);
            if (paths.Length == 0)
            {
                Get<Button>(dialog, "cancelButton").PerformClick();
            }
            else if (dialog is FolderBrowserDialog)
            {
                ((FolderBrowserDialog)dialog).SelectedPath = paths[0];
                Get<Button>(dialog, "okButton").PerformClick();
            }
            else
            {
                // One path is typed bare. Several are quoted and space-separated, as a
                // multi-select file box takes them.
                Get<ComboBox>(dialog, "fileNameComboBox").Text = paths.Length == 1 ? paths[0] : string.Join(" ", paths.Select(p => "\"" + p + "\""));
                Get<Button>(dialog, "openSaveButton").PerformClick();
            }
        }

        /// <summary>Raises the list's DragEnter and, where it takes the data, DragDrop, as a drop does.</summary>
        public DragDropEffects Drop(string format, object data)
        {
            // Any effect is allowed, and the effect starts as None until the control's DragEnter
            // handler sets it.
            DragEventArgs args = new DragEventArgs(new DataObject(format, data), 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
            foreach (string raise in new[] { "OnDragEnter", "OnDragDrop" })
            {
                // DragDrop is raised only when DragEnter accepted the data with Copy, as a real
                // drop would be.
                if (raise == "OnDragEnter" || args.Effect == DragDropEffects.Copy)
                {
                    // OnDragEnter and OnDragDrop are protected on Control, so they are invoked by
                    // reflection on the DirectoryList.
                    typeof(Control).GetMethod(raise, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Form.CurrentDirectoryList, new object[] { args });
                }
            }
            return args.Effect;
        }

        public static void Save(string path, object content)
        {
            using (FileStream stream = System.IO.File.Create(path))
            {
                // BinaryFormatter writes the list files that the form's load paths read in the
                // tests.
                new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(stream, content);
            }
        }

        public void Run(Func<Ui, IEnumerable<Func<bool>>> script)
        {
            IEnumerator<Func<bool>> steps = script(this).GetEnumerator();
            // Starts satisfied, so the first tick begins the script right away.
            Func<bool> waiting = () => true;
            // Each step gets 30 seconds, reset every time the script advances.
            DateTime deadline = DateTime.Now.AddSeconds(30);
            int step = 0;
            Exception error = null;
            Timer timer = new Timer { Interval = 50 };
            bool done = false;
            timer.Tick += (s, e) =>
            {
                try
                {
                    if (!done)
                    {
                        if (DateTime.Now > deadline)
                        {
                            // The timeout names the step, the panel texts and every open window,
                            // to show where the script stuck.
                            throw new TimeoutException("waited too long at step " + step + ", " + Panels + ", open: " + string.Join(", ", Application.OpenForms.Cast<Form>().Select(f => f.GetType().Name + " " + f.Text)));
                        }
                        if (!waiting())
                        {
                            return;
                        }
                        deadline = DateTime.Now.AddSeconds(30);
                        step++;
                        // When the script runs out, waiting becomes null, and the done flag keeps
                        // it from being called.
                        done = !steps.MoveNext();
                        waiting = done ? null : steps.Current;
                    }
                }
                catch (Exception x)
                {
                    // A failure in the script or a condition stops it. It is kept and rethrown
                    // after the message loop ends.
                    error = x;
                    done = true;
                }
                if (!done)
                {
                    return;
                }
                // What the script leaves open is answered or closed first, then the window closes.
                List<Form> open = Application.OpenForms.Cast<Form>().Where(f => f != Form && f.Visible && !answered.Contains(f)).ToList();
                foreach (Form f in open)
                {
                    Current = f;
                    if (f.GetType().Name == "MessageBoxForm")
                    {
                        // A leftover message box gets its last button pressed.
                        Press(Get<Button[]>(f, "buttons").Last(b => b != null).Text);
                    }
                    else
                    {
                        f.Close();
                    }
                }
                // The main window closes only when no other window is open and the list is
                // enabled, so no add is still running.
                if (open.Count == 0 && List.Enabled)
                {
                    timer.Stop();
                    Form.Close();
                }
            };
            timer.Start();
            // Blocks until the main window closes, since the timer does all the work inside this
            // loop.
            Application.Run(Form);
            timer.Dispose();
            // The temporary folder is deleted only after the window and its file handles are gone.
            Directory.Delete(Dir, true);
            if (error != null)
            {
                // Wrapping keeps the script's message on the exception the test reports, with the
                // original as inner exception.
                throw new Exception(error.Message, error);
            }
        }
    }
}
