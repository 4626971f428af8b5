/*
 * Drives the profile editor end to end through its event broadcasts, using one shared fixture that
 * runs a MainForm inside a host form on its own STA thread and marshals test actions onto that
 * thread through Run. Each test first resets the seed list and the document. It then broadcasts
 * commands such as new, save, activate, test, clear and delete, and checks the document title, the
 * tool strip label and the profile line of a device file in a temporary folder. Plug writes that
 * file, points ZALVAZO_DEVICES at the folder and broadcasts DeviceChanged, and Unplug deletes it
 * and broadcasts a null device. Modal dialogs are answered by a UI-thread timer while a broadcast
 * blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Pr0fileEditorForms;
using Zalvazo.Common.NodeTree.Schema.SD;
using Zalvazo.CustomArgs;
using Zalvazo.DeviceSeeds;
using Zalvazo.Devices;
using Zalvazo.ProfileEditorControl;
using Zalvazo.ProfileEvents;

namespace ProfileEditor.Tests
{
    /// <summary>
    /// The editor control as the program joins it: hosted in a form on its own UI thread, seeds
    /// loaded and the initial seed picked after it loads, a stand-in device told by DeviceChanged.
    /// </summary>
    public sealed class EditorFixture : IDisposable
    {
        /// <summary>
        /// Written into the device file as its link and passed to TorontoDevice, so the device
        /// object and the file name the same pad.
        /// </summary>
        public const string Link = "editor-test-pad";
        /// <summary>
        /// A fresh GUID per fixture keeps this folder apart from other runs; Dispose deletes it
        /// with everything in it.
        /// </summary>
        public readonly string DeviceFolder = Path.Combine(Path.GetTempPath(), "editor-test-" + Guid.NewGuid());
        /// <summary>
        /// Assigned on the UI thread in the constructor and read from other threads only after the
        /// loaded event is set.
        /// </summary>
        public MainForm Editor;
        /// <summary>
        /// Owns the message loop: Run and Dispose invoke through it, and BroadcastAnswering skips
        /// it when looking for dialogs.
        /// </summary>
        private Form m_host;

        public EditorFixture()
        {
            Directory.CreateDirectory(DeviceFolder);
            // Holds the constructor until the host's Load handler has run, so Editor and m_host
            // are assigned and have handles before any test calls Run.
            ManualResetEvent loaded = new ManualResetEvent(false);
            Thread thread = new Thread(() =>
            {
                m_host = new Form();
                Editor = new MainForm();
                m_host.Controls.Add(Editor);
                m_host.Load += (sender, e) =>
                {
                    // Forces the editor's handle to exist before the constructor is released.
                    Editor.CreateControl();
                    loaded.Set();
                };
                // Keeps this thread in the message loop until Dispose closes the host.
                Application.Run(m_host);
            });
            // WinForms controls and modal dialogs need a single-threaded apartment, and the
            // apartment must be set before Start.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            loaded.WaitOne();
        }

        public ProfileDoc Doc
        {
            // Goes through the singleton on every access, so it reflects the instance current at
            // the time of the call.
            get { return ProfileDoc.Instance.Profile; }
        }

        public ToolStripItem ToolStripItem(string name)
        {
            // Expects exactly one ToolStripContainer in the editor and one ToolStrip in its top
            // panel, and Single throws otherwise; items are looked up by Name, and an unknown name
            // gives null.
            ToolStrip strip = Editor.Controls.OfType<ToolStripContainer>().Single().TopToolStripPanel.Controls.OfType<ToolStrip>().Single();
            return strip.Items[name];
        }

        public string ProfileLabel
        {
            get { return ToolStripItem("toolStrip_ProfileName").Text; }
        }

        public string DeviceProfile
        {
            // Reads the device file from disk, not from the editor, and takes the text after the
            // 8-character prefix on the single line starting "profile="; "profile=old.pr0" gives
            // "old.pr0", and "profile=" gives the empty string.
            get { return File.ReadAllLines(Path.Combine(DeviceFolder, "pad.device")).Single(line => line.StartsWith("profile=")).Substring(8); }
        }

        public void Run(Action action)
        {
            // Invoke runs the action synchronously on the UI thread and rethrows its exceptions
            // here, so assertions after Run see its effects.
            m_host.Invoke(action);
        }

        /// <summary>
        /// The LYNX9 seed current and a new untitled, clean profile, with no device.
        /// </summary>
        public void Reset()
        {
            // Rebuilds and reloads the seed list before picking index 0, then starts a new file
            // and raises the document's new-document handling, all in one UI-thread call.
            Run(() =>
            {
                Seeds.Instance.InitializeAnEmptySeedList();
                Seeds.Instance.LoadSeeds();
                Seeds.Instance.CurIndex = 0;
                Doc.Doc.File.New();
                Doc.OnNewDoc();
            });
        }

        public void Plug(string profile)
        {
            // A process-wide setting naming the folder that holds the device file; it is set on
            // every Plug so it names this fixture's folder when DeviceChanged is broadcast.
            Environment.SetEnvironmentVariable("ZALVAZO_DEVICES", DeviceFolder);
            // One key=value line each: balias copies the current seed's Guid, and the profile line
            // carries the argument, which may be empty.
            File.WriteAllLines(Path.Combine(DeviceFolder, "pad.device"), new string[] { "link=" + Link, "alias=" + Guid.NewGuid(),
                "balias=" + Seeds.Instance.CurSeed.Guid, "buttons=0x00090001 0x00090002", "axes=0x00010030", "profile=" + profile });
            Run(() =>
            {
                // The device's reader hands its reports to the context current here. Mono's own
                // WinForms context sends to the thread that first used it, which may be another
                // test's, so reports are sent to the host's thread explicitly.
                SynchronizationContext.SetSynchronizationContext(new HostContext(m_host));
                // Broadcast inside the same UI-thread call and after the context is installed, so
                // the editor's handlers run on the UI thread with that context current.
                EventsInstance.Events.DeviceChanged.Broadcast(new DeviceChangedArgs(new TorontoDevice(Link)));
            });
        }

        /// <summary>
        /// Only Post is overridden; it queues each callback to the host's message loop with
        /// BeginInvoke, so the callback runs on the UI thread without blocking the poster.
        /// </summary>
        private class HostContext : SynchronizationContext
        {
            private readonly Control m_control;

            public HostContext(Control control)
            {
                m_control = control;
            }

            public override void Post(SendOrPostCallback callback, object state)
            {
                m_control.BeginInvoke(callback, state);
            }
        }

        public void Unplug()
        {
            File.Delete(Path.Combine(DeviceFolder, "pad.device"));
            Run(() => EventsInstance.Events.DeviceChanged.Broadcast(new DeviceChangedArgs(null)));
        }

        public static string TempProfile()
        {
            // A new GUID per call gives a unique path; the file is only named here, not created.
            return Path.Combine(Path.GetTempPath(), "editor-test-" + Guid.NewGuid() + ".pr0");
        }

        /// <summary>
        /// Broadcasts on the UI thread while a timer there hands each modal dialog of type T, in
        /// turn, to answer, which must close it.
        /// </summary>
        public void BroadcastAnswering<T>(Action broadcast, Action<T> answer) where T : Form
        {
            Run(() =>
            {
                // Remembers the dialogs already handed over, so a dialog still open on a later
                // tick is not answered twice.
                List<T> answered = new List<T>();
                // A WinForms timer ticks on this UI thread, and it can fire while broadcast blocks
                // because a modal dialog runs its own message loop.
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
                // Polls every 200 ms, so a dialog may wait up to about that long before it is
                // answered.
                timer.Interval = 200;
                timer.Tick += (sender, e) =>
                {
                    // Picks the first open form of type T that is neither the host nor already
                    // answered; with T as Form, any new top-level form qualifies.
                    T dialog = Application.OpenForms.OfType<T>().FirstOrDefault(form => form != m_host && !answered.Contains(form));
                    if (dialog != null)
                    {
                        answered.Add(dialog);
                        answer(dialog);
                    }
                };
                timer.Start();
                try
                {
                    // Runs synchronously, and any modal dialog it shows blocks here until the tick
                    // handler's answer closes it.
                    broadcast();
                }
                finally
                {
                    // A broadcast that throws must not leave the timer answering the next test's dialogs.
                    timer.Dispose();
                }
            });
        }

        public static void WaitFor(Func<bool> condition)
        {
            // Polls up to 150 times at 100 ms, about 15 seconds, and returns silently on timeout,
            // so callers assert the condition again afterwards.
            for (int i = 0; i < 150 && !condition(); i++)
                Thread.Sleep(100);
        }

        public void Dispose()
        {
            // Closing the host ends Application.Run and so the UI thread; the folder is deleted
            // afterwards with all its files.
            m_host.Invoke(new Action(m_host.Close));
            Directory.Delete(DeviceFolder, true);
        }
    }

    [CollectionDefinition("Editor")]
    public class EditorCollection : ICollectionFixture<EditorFixture>
    {
    }

    [Collection("Editor")]
    public class EditorTests
    {
        private readonly EditorFixture m_editor;

        public EditorTests(EditorFixture editor)
        {
            m_editor = editor;
            // xUnit builds a new instance of this class per test, so each test starts from a reset
            // editor while sharing the one fixture.
            m_editor.Reset();
        }

        private string SavedProfile()
        {
            string file = EditorFixture.TempProfile();
            // Saves the current document to a fresh temporary path; the tests that follow compare
            // the document's title path against this file.
            m_editor.Run(() => m_editor.Doc.Doc.File.Save(file));
            return file;
        }

        [Fact]
        public void NewReplacesTheOpenProfileWithAnUntitledOne()
        {
            // Starts from a saved document so that there is a title for New to drop.
            string file = SavedProfile();

            m_editor.Run(() => EventsInstance.Events.Command_NewProfile.Broadcast(new NoArgs()));

            Assert.False(m_editor.Doc.Doc.Title.HasTitle);
            // The label is the localized prefix, a colon and a space, then Untitled when there is
            // no title.
            Assert.Equal(Localize.LoadedProfile + ": " + Localize.Untitled, m_editor.ProfileLabel);
            File.Delete(file);
        }

        [Fact]
        public void AChangeMarksTheLabelAndSaveWritesTheFileAndClearsTheMark()
        {
            string file = EditorFixture.TempProfile();
            m_editor.Run(() =>
            {
                m_editor.Doc.Doc.Title.Path = file;
                EventsInstance.Events.ControlDataChange.Broadcast(new ControlDataChangeArgs(null));
            });
            Assert.EndsWith(" *", m_editor.ProfileLabel);

            m_editor.Run(() => EventsInstance.Events.Command_SaveProfile.Broadcast(new NoArgs()));

            Assert.True(File.Exists(file));
            // After saving, the label shows the file name without its extension and without the
            // trailing mark.
            Assert.Equal(Localize.LoadedProfile + ": " + Path.GetFileNameWithoutExtension(file), m_editor.ProfileLabel);
            File.Delete(file);
        }

        [Fact]
        public void CloseWithUnsavedChangesAsksAndCancelKeepsTheEditor()
        {
            // A dirty document makes AskForClose prompt; the prompt is cancelled, so AskForClose
            // returns false and the document stays dirty.
            m_editor.Run(() => m_editor.Doc.SetDirty());
            bool closed = true;

            // T is Form, so whatever dialog appears is cancelled; closed starts as true, so a
            // false result can only come from AskForClose.
            m_editor.BroadcastAnswering<Form>(() => closed = m_editor.Editor.AskForClose(), dialog => dialog.DialogResult = DialogResult.Cancel);

            Assert.False(closed);
            Assert.True(m_editor.Doc.IsDirty);
        }

        [Fact]
        public void PrintSendsThePagesToThePrinter()
        {
            string pdfFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
            // Success is measured as a new .pdf file in the PDF folder under the user's home, and
            // the count is 0 while that folder does not exist.
            Func<int> printed = () => Directory.Exists(pdfFolder) ? Directory.GetFiles(pdfFolder, "*.pdf").Length : 0;
            int before = printed();

            m_editor.Run(() => EventsInstance.Events.Command_PrintProfile.Broadcast(new NoArgs()));

            // Waits up to about 15 seconds for the file to appear, then asserts, since WaitFor
            // does not fail on timeout.
            EditorFixture.WaitFor(() => printed() > before);
            Assert.True(printed() > before);
        }

        [Fact]
        public void Pr0fileSavesAndAssignsTheProfileToTheDevice()
        {
            string file = SavedProfile();
            // Plugs with an empty profile line, so any path read back afterwards came from the
            // activate command.
            m_editor.Plug(string.Empty);
            try
            {
                m_editor.Run(() => EventsInstance.Events.Command_ActivateProfile.Broadcast(new NoArgs()));

                Assert.Equal(file, m_editor.DeviceProfile);
            }
            finally
            {
                m_editor.Unplug();
                File.Delete(file);
            }
        }

        [Fact]
        public void TestAssignsATemporaryCopyWhileTheDialogIsOpenThenRestoresTheDevice()
        {
            string file = SavedProfile();
            // old.pr0 is the device's existing assignment, which must be back on the device once
            // the dialog closes.
            m_editor.Plug("old.pr0");
            string during = null;
            try
            {
                // Only Testing dialogs are answered: the device file is read while the dialog is
                // open, and then the dialog is closed.
                m_editor.BroadcastAnswering<Testing>(() => EventsInstance.Events.Command_TestProfile.Broadcast(new NoArgs()), dialog =>
                {
                    during = m_editor.DeviceProfile;
                    dialog.Close();
                });

                Assert.NotNull(during);
                // The profile under test is a temporary copy: it is neither the document's file
                // nor the old assignment, and it is deleted once the dialog closes.
                Assert.DoesNotContain(during, new string[] { file, "old.pr0" });
                Assert.False(File.Exists(during));
                Assert.Equal("old.pr0", m_editor.DeviceProfile);
                Assert.Equal(file, m_editor.Doc.Doc.Title.Path);
            }
            finally
            {
                m_editor.Unplug();
                File.Delete(file);
            }
        }

        [Fact]
        public void TestOnADeviceThatRefusesTheProfileKeepsTheDocumentOnItsFile()
        {
            string file = SavedProfile();
            m_editor.Plug("old.pr0");
            // Pulled out as Test is pressed, before the editor hears of it: the device refuses.
            File.Delete(Path.Combine(m_editor.DeviceFolder, "pad.device"));
            try
            {
                // Any dialog that appears is dismissed with OK.
                m_editor.BroadcastAnswering<Form>(() => EventsInstance.Events.Command_TestProfile.Broadcast(new NoArgs()), dialog => dialog.DialogResult = DialogResult.OK);

                // The document keeps its saved file, not the temporary copy, as its title and in
                // its label.
                Assert.Equal(file, m_editor.Doc.Doc.Title.Path);
                Assert.Equal(Localize.LoadedProfile + ": " + Path.GetFileNameWithoutExtension(file), m_editor.ProfileLabel);
            }
            finally
            {
                m_editor.Unplug();
                File.Delete(file);
            }
        }

        [Theory]
        [InlineData("")]
        [InlineData("old.pr0")]
        public void TestOnADeviceUnpluggedAsTheDialogClosesDeletesTheTemporaryCopyAndKeepsTheDocumentOnItsFile(string old)
        {
            string file = SavedProfile();
            m_editor.Plug(old);
            string during = null;
            try
            {
                // Pulled out as the dialog is closed, before the editor hears of it; an old profile
                // that cannot be put back brings up the error box.
                m_editor.BroadcastAnswering<Form>(() => EventsInstance.Events.Command_TestProfile.Broadcast(new NoArgs()), dialog =>
                {
                    // Testing is checked before the fallback branch because it is also a Form; any
                    // other dialog is answered OK.
                    if (dialog is Testing)
                    {
                        during = m_editor.DeviceProfile;
                        // Deleting the file before Close means the pad is already gone when the
                        // editor goes to restore the old assignment.
                        File.Delete(Path.Combine(m_editor.DeviceFolder, "pad.device"));
                        dialog.Close();
                    }
                    else
                        dialog.DialogResult = DialogResult.OK;
                });

                Assert.False(File.Exists(during));
                Assert.Equal(file, m_editor.Doc.Doc.Title.Path);
            }
            finally
            {
                m_editor.Unplug();
                File.Delete(file);
            }
        }

        [Fact]
        public void ClearRemovesTheDevicesProfile()
        {
            m_editor.Plug("old.pr0");
            try
            {
                m_editor.Run(() => EventsInstance.Events.Command_ClearProfile.Broadcast(new NoArgs()));

                // Clearing leaves an empty profile line, which reads back as the empty string.
                Assert.Equal(string.Empty, m_editor.DeviceProfile);
            }
            finally
            {
                m_editor.Unplug();
            }
        }

        [Fact]
        public void DeletingTheOpenProfileDeletesTheFileClearsTheDeviceAndStartsANewProfile()
        {
            string file = SavedProfile();
            // The device is assigned the very file that is then deleted, so the delete must clear
            // that assignment too.
            m_editor.Plug(file);
            try
            {
                m_editor.Run(() => EventsInstance.Events.Command_DeleteProfile.Broadcast(new DeleteProfileEventArgs(file)));

                Assert.False(File.Exists(file));
                Assert.Equal(string.Empty, m_editor.DeviceProfile);
                Assert.False(m_editor.Doc.Doc.Title.HasTitle);
            }
            finally
            {
                m_editor.Unplug();
            }
        }

        [Fact]
        public void PluggingInOpensTheDevicesProfileAndEnablesPr0fileUntilUnplugged()
        {
            string file = SavedProfile();
            // Reset after saving leaves the document untitled, so the title asserted below must
            // come from plugging in.
            m_editor.Reset();
            m_editor.Plug(file);
            try
            {
                Assert.Equal(file, m_editor.Doc.Doc.Title.Path);
                Assert.Equal(Localize.LoadedProfile + ": " + Path.GetFileNameWithoutExtension(file), m_editor.ProfileLabel);
                Assert.True(m_editor.ToolStripItem("m_toolStripButtonPr0file").Enabled && m_editor.ToolStripItem("toolStripTestButton").Enabled);
            }
            finally
            {
                m_editor.Unplug();
                File.Delete(file);
            }
            // Checked after Unplug in finally: with no device, both buttons are disabled.
            Assert.False(m_editor.ToolStripItem("m_toolStripButtonPr0file").Enabled || m_editor.ToolStripItem("toolStripTestButton").Enabled);
        }

        [Fact]
        public void APressSelectsItsControlOnlyWhileTheEditorHasFocus()
        {
            m_editor.Plug(string.Empty);
            List<int> selected = new List<int>();
            // Records the index of each control selection, and is registered before any input so
            // that no selection is missed.
            Handler<ControlSelectionChangeArgs> selection = args => selected.Add(args.Index);
            EventsInstance.Events.ControlSelectionChange.Register(selection);
            // Appending a line to this file feeds the pad an input report, here a code and a
            // value.
            string input = Path.Combine(m_editor.DeviceFolder, "pad.device.input");
            try
            {
                // The first press arrives while input is deactivated, and the half-second sleep
                // gives it time to be read before input is activated again.
                m_editor.Run(() => m_editor.Editor.DeactivateHidControlInput());
                File.AppendAllText(input, "0x00090002 1\n");
                Thread.Sleep(500);
                m_editor.Run(() => m_editor.Editor.ActiveHidControlInput());
                File.AppendAllText(input, "0x00090001 1\n");
                EditorFixture.WaitFor(() => selected.Count > 0);

                ControlList controls = m_editor.Doc.CurrentController.FindChildRecursive(ControlList.StaticTag) as ControlList;
                // The expected index is the one of the control in the current controller's list
                // whose Hid matches the second press; the first press's control must not appear.
                Assert.Equal(new int[] { controls.Controls.Single(control => control.Hid == 0x00090001).Index }, selected);
            }
            finally
            {
                // Unregistered first, so the shared events instance does not keep calling into a
                // finished test.
                EventsInstance.Events.ControlSelectionChange.Unregister(selection);
                m_editor.Unplug();
            }
        }
    }
}
