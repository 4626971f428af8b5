/*
 * Hosts the profile editor's toolbar and ties together the shared profile document, the profile
 * event hub and the device whose input is shown. OnLoad builds the toolbar, registers this
 * control's handlers in SetEvents and sets up the view manager. When a device arrives,
 * Event_DeviceChanged loads the device's active profile if none is loaded, then opens a
 * TorontoDevice and HidDeviceReader pair whose read callback, SendControlValueChanged, filters
 * input into selection and value broadcasts. Toolbar clicks and command events both end in the
 * Handler_ methods, which act on the document through DocFileOps and on the open device.
 * m_showingDevice, m_showingDeviceReader, m_allowInput and m_lastSelected are the state these
 * paths share.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;
using System.Globalization;
using Pr0fileEditorForms;

using Zalvazo.ProfileEvents;
using Zalvazo.DeviceSeeds;
using SaiDoc = TorvavoDoc;
using Zalvazo.Common.NodeTree;
using Zalvazo.Common.NodeTree.Schema.SD;
using TorvavoInplaceEdit;
using Zalvazo.Exceptions;
using Zalvazo.MessageBox;
namespace Zalvazo.ProfileEditorControl
{
    /// <summary>
    /// The toolbar fields are created only when OnLoad calls Initalise, so any member that touches
    /// them must not run before the control has loaded.
    /// </summary>
    public class MainForm : UserControl
    {
        // Variables
        SmartTechnology.ShiftStateManager m_shiftStateManager;
        /// <summary>
        /// Taken from the ProfileDoc singleton when the control is constructed; every file, print
        /// and test operation here works on this one document.
        /// </summary>
        private ProfileDoc m_profile = ProfileDoc.Instance.Profile;

        /// <summary>
        /// Opened together in OpenHidDevice and cleared together in CloseHidDevice; null means no
        /// device is being shown.
        /// </summary>
        Zalvazo.Devices.TorontoDevice m_showingDevice = null;
        Zalvazo.Devices.HidDeviceReader m_showingDeviceReader = null;

        /// <summary>
        /// Handlers are registered on this object in SetEvents, while most broadcasts below go
        /// through EventsInstance.Events.
        /// </summary>
        ProfileEventsClass m_profileEvents = (ProfileEventsClass)ProfileEvents.EventsInstance.Events;
        SmartTechnology.ViewManager m_viewManager = SmartTechnology.ViewManager.Instance.Manager;
        /// <summary>
        /// Consulted for every incoming control id, and given the new controller each time a device
        /// is opened.
        /// </summary>
        OddControls m_quirkyControls = new OddControls();

        // Used to keep track of the last selected control
        uint m_lastSelected;
        /// <summary>
        /// Set by ActiveHidControlInput and cleared by DeactivateHidControlInput; while false,
        /// SendControlValueChanged drops all device input.
        /// </summary>
        bool m_allowInput;

        private ToolStripContainer m_toolStripContainer;
        private ToolStrip m_toolStrip;
        private ToolStripButton m_toolStripButtonNew;
        private ToolStripButton m_toolStripButtonOpen;
        private ToolStripComboBox m_toolStripCombo;
        private ToolStripButton m_toolStripButtonPrint;
        private ToolStripSplitButton m_toolStripButtonSave;
        private ToolStripMenuItem m_toolStripMenuItemSave;
        private ToolStripMenuItem m_toolStripMenuItemSaveAs;
        private ToolStripSplitButton Views;
        private ToolStripButton toolStripTestButton;
        private ToolStripButton m_toolStripButtonPr0file;
        private ToolStripDropDownButton toolStripDropDownButton1;
        private ToolStripMenuItem printToolStripMenuItem;
        private ToolStripMenuItem openToolStripMenuItem;
        private ToolStripMenuItem newToolStripMenuItem;
        private ToolStripLabel m_toolStrip_ProfileName;

        public MainForm()
        {
            // Visual styles are enabled before any child control exists, because
            // InitializeComponent only runs later from OnLoad.
            Application.EnableVisualStyles();
        }
        private bool EnableProfile
        {
            get { return m_toolStripButtonPr0file.Enabled; }
            set { m_toolStripButtonPr0file.Enabled = value; }
        }

        private bool EnableTest
        {
            get { return toolStripTestButton.Enabled; }
            set { toolStripTestButton.Enabled = value; }
        }

        /// <summary>
        /// Example: a Title.Path ending in Racing.xml gives Racing; an untitled document gives the
        /// localized Untitled text, or the literal "Untitled" when that text is null or empty.
        /// </summary>
        private string FileName
        {
            get
            {
                if (m_profile.Doc.Title.HasTitle)
                    return System.IO.Path.GetFileNameWithoutExtension(m_profile.Doc.Title.Path);
                else
                {
                    string untitled = Pr0fileEditorForms.Localize.Untitled;
                    return string.IsNullOrEmpty(untitled) ? "Untitled" : untitled;
                }
            }
        }


        /// <summary>
        /// Creates the toolbar controls and reapplies this control's resources; OnLoad calls it
        /// first, so no toolbar field may be used before it runs.
        /// </summary>
        public void Initalise()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MainForm));
            InitializeComponent();

            SuspendLayout();
            Font = SystemFonts.DefaultFont;
            AccessibleDescription = null;
            AccessibleName = null;
            resources.ApplyResources(this, "$this");
            BackgroundImage = null;
            // Setting Font to null makes the control take its parent's font again, replacing the
            // default font set a few lines above.
            Font = null;
            Name = "MainForm";
            ResumeLayout(false);

            // The item at the index ViewManager exposes starts hidden; ViewManagerSetup later
            // receives this same tool strip.
            m_toolStrip.Items[SmartTechnology.ViewManager.DropDownButtonIndex].Visible = false;
            m_toolStrip.Renderer = new ProfileToolStripRenderer();

            
        }

        /// <summary>
        /// Does nothing when no view manager is available; otherwise it forwards the new seed and
        /// then resyncs the Profile and Test buttons with whether the current seed is plugged in.
        /// </summary>
        public void ShowController(Zalvazo.Interfaces.IProfileDevice deviceInstance, Guid alias)
        {
            if (m_viewManager == null)
                return;
            m_viewManager.SeedChanged(deviceInstance, alias);
            EnableProfileButton();
        }


        /// <summary>
        /// Returns false when DocFileOps.Close declines to close the document, and in that case the
        /// device stays open and the connected-devices manager keeps running.
        /// </summary>
        public bool AskForClose()
        {
            InplaceEditManager.Instance.Close( true ); // TAG: 345718 - update the SaiDoc dirty flag if the inplace edit is cancelled.
            bool ret = SaiDoc.DocFileOps.Close(m_profile);
            if (ret)
            {
                // The device is released only after the document has closed successfully.
                CloseHidDevice();
                SmartTechnology.ConnectedDevicesManager.Instance.Manager.Stop();
            }
            return ret;
        }


        /// <summary>
        /// Leaves the device open but takes it out of control panel mode; a failure is only logged,
        /// and EditorLostFocus is broadcast regardless.
        /// </summary>
        public void DeactivateHidControlInput()
        {
            PR("Deactivate");
            m_allowInput = false;

            if (m_showingDevice != null)
                if (!m_showingDevice.StopCplMode())
                {
                    PR("Failed to leave control panel mode");
                }

            EventsInstance.Events.EditorLostFocus.Broadcast(new EventArgs());
        }

        /// <summary>
        /// Mirrors DeactivateHidControlInput: input is accepted again, the open device, if any, is
        /// put back into control panel mode, and EditorGotFocus is broadcast even if that fails.
        /// </summary>
        public void ActiveHidControlInput()
        {
            PR("Activate");
            m_allowInput = true;

            if (m_showingDevice != null)
                if (!m_showingDevice.StartCplMode())
                {
                    PR("Failed to enter control panel mode");
                }

            EventsInstance.Events.EditorGotFocus.Broadcast(new EventArgs());
        }

        public void ShowProfileError()
        {
            RtlAwareMessageBox.ShowMessage(Localize.UnknownErrorProfilingDevice, Localize.Profile, MessageBoxButtons.OK);
        }

        /// <summary>
        /// Order matters: the toolbar must exist before handlers are registered, and handlers must
        /// be registered before the profile form load and view manager setup, which can raise
        /// events.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {

            Initalise();

            // The control is hidden before setup; nothing in this method shows it again.
            Hide();

            base.OnLoad(e);

            SetEvents();

            // The toolbar stays hidden until a ToolStipVisible broadcast asks for it, handled by
            // Event_ChangeToolStripVisible.
            m_toolStrip.Visible = false;
            EventsInstance.Events.ToolStripVisible.Register(Event_ChangeToolStripVisible);

            m_profile.OnLoadForm(this, e);

            // If no device is open yet, this only sets m_allowInput and broadcasts EditorGotFocus.
            ActiveHidControlInput();

            m_viewManager.ViewManagerSetup(this, m_toolStripContainer, m_toolStrip);

            m_shiftStateManager = new SmartTechnology.ShiftStateManager();

            m_toolStripCombo.Visible = false;


            // Runs last so the labels are set on the fully built toolbar; it also fills in the
            // profile name label.
            ApplyLocalizationStrings();

        }

        /// <summary>
        /// Notifications use Register, while the command events and some document hooks are bound
        /// through the events object's FirstHandler methods.
        /// </summary>
        void SetEvents()
        {

            m_profileEvents.ControlDataChange.Register(Event_ControlDataChange);
            m_profileEvents.NewProfileData.Register(Event_NewProfileData);
            m_profileEvents.LanguageChanged.Register(Event_LanguageChanged);
            m_profileEvents.ProfileButtonActivatedChanged.Register(Event_ProfileButtonActivatedChanged);
            m_profileEvents.DeviceChanged.Register(Event_DeviceChanged);
            m_profileEvents.SeedChangedFirstHandler(m_profile.CurrentSeedChanged);

            // Each command event is routed to the matching Handler_ method, so toolbar clicks and
            // broadcast commands reach the same code.
            m_profileEvents.Command_ActivateProfileFirstHandler(Event_ActivateProfile);
            m_profileEvents.Command_NewProfileFirstHandler(Event_NewProfile);
            m_profileEvents.Command_DeleteProfileFirstHandler(Event_DeleteProfile);
            m_profileEvents.Command_OpenProfileFirstHandler(Event_OpenProfile);
            m_profileEvents.Command_SaveasProfileFirstHandler(Event_SaveasProfile);
            m_profileEvents.Command_SaveProfileFirstHandler(Event_SaveProfile);
            m_profileEvents.Command_TestProfileFirstHandler(Event_TestProfile);
            m_profileEvents.Command_ClearProfileFirstHandler(Event_ClearProfile);

            m_profileEvents.GenericViewButton.Register(Event_GenericViewButton);
            m_profileEvents.Command_PrintProfileFirstHandler(Event_ProfilePrint_FirstHandler);

            // These three hand data and shift-state changes straight to the profile document
            // rather than to this control.
            m_profileEvents.ControlDataChangeFirstHandler(m_profile.DataChangeHandler);
            m_profileEvents.ShiftStateAddedFirstHandler(m_profile.ShiftStateAddedHandler);
            m_profileEvents.ShiftStateDeletedFirstHandler(m_profile.ShiftStateDeletedHandler);

            m_profileEvents.HidDeviceOpenedFirstHandler(Event_HidDeviceOpened_FirstHandler);
        }

        /// <summary>
        /// Does nothing when a profile is already loaded, so a device being plugged in never
        /// replaces the document being edited.
        /// </summary>
        void LoadProfileFromDevice(string linkName)
        {
            if (!m_profile.IsProfileLoaded)
            {
                string profile = Zalvazo.Devices.TorontoDevice.GetActiveProfile(linkName);
                if (!String.IsNullOrEmpty(profile))
                {
                    // Strips NUL characters from both ends of the returned name, e.g. "abc\0\0"
                    // becomes "abc", before it is opened as a file.
                    profile = profile.Trim(new char[] { (char)0 });
                    m_profile.Doc.File.Open(profile);
                    m_profile.OnNewDoc();
                }
            }
        }

        private void UpdateProfileName()
        {
            // Example: a dirty document from Racing.xml shows the LoadedProfile text followed by
            // ": Racing *"; a clean one drops the " *".
            m_toolStrip_ProfileName.Text = Localize.LoadedProfile + ": " + FileName + (m_profile.Doc.Title.IsDirty ? " *" : string.Empty);    
        }

        void EnableProfileButton()
        {
            // Broadcasts only when the Profile button's state differs from whether the current
            // seed is plugged in; Event_ProfileButtonActivatedChanged then sets both the Profile
            // and Test buttons from that value.
            if (EnableProfile != Seeds.Instance.CurSeedPluggedIn)
            {
                EventsInstance.Events.ProfileButtonActivatedChanged.Broadcast(new Zalvazo.CustomArgs.ProfileButtonActivatedChanged(Seeds.Instance.CurSeedPluggedIn));
            }
        }

        /// <summary>
        /// Read callback passed to each HidDeviceReader. Input is dropped while input is not
        /// allowed, when no reader is open, or when it comes from a reader whose link name differs,
        /// compared case-insensitively, from the one being shown.
        /// </summary>
        void SendControlValueChanged(object sender, Zalvazo.Devices.HidControlEventArgs args)
        {
            try
            {
                Zalvazo.Devices.HidControlEventArgs hid_args = args;
                if (m_allowInput == false)
                    return;
                if (args == null)
                    return;

                // Doh, Could have been deactivated
                if (m_showingDeviceReader == null)
                    return;

                // Hmm..., probably shouldn't happen
                if (args.Sender.ParentHidReader == null)
                    return;

                // We shot the device, we wanted input from (ie. someone has changed the profile, while we have had the focus
                if (string.Compare(args.Sender.ParentHidReader.LinkName, m_showingDeviceReader.LinkName, true) != 0)
                    return;

                // Certain controls are replaced by a translated control from m_quirkyControls, and
                // the id and value broadcast below come from that translation; press detection
                // still reads the sender's own Value and Max.
                if (m_quirkyControls.IsOddControl(hid_args.Id) == true)
                {
                    Zalvazo.Devices.HidControl translated = m_quirkyControls.GetOddControl(hid_args);
                    hid_args = new Zalvazo.Devices.HidControlEventArgs(translated.Hid, translated.Value, translated);
                }

                PR("Hid Device - 0x" + hid_args.Id.ToString("x") + " = 0x" + hid_args.Value.ToString("x"));

                Zalvazo.Devices.HidControl hid = sender as Zalvazo.Devices.HidControl;
                if (hid == null)
                    return;

                uint hidId = hid_args.Id;
                bool isButtonPressed = false;
                Zalvazo.Devices.HidDeviceReader hidDevice = m_showingDeviceReader;

                if (hidDevice == null)
                    return;

                if (hidDevice.ControlButtons == null)
                    return;

                if (hidDevice.ControlValues == null)
                    return;

                // A button counts as pressed when its value is above zero.
                if (hidDevice.ControlButtons.ContainsKey(hidId))
                    isButtonPressed = (hid.Value > 0);

                // A value control counts as pressed when it is off its centre, computed with
                // integer division: with Max 255 the centre is (255+1)/2 = 128, so 128 is idle and
                // 127 or 129 is pressed.
                if (hidDevice.ControlValues.ContainsKey(hidId))
                    isButtonPressed = !(hid.Value == (hid.Max + 1) / 2);

                // Only the first event from a control can select it; further events from the same
                // id are not treated as presses until another control sends input, which lets a
                // held axis keep reporting without reselecting.
                if (m_lastSelected == hidId)
                    isButtonPressed = false;
                else
                    m_lastSelected = hidId;

                // A press selects the first matching control in the current controller's list and
                // skips shift buttons so they do not take the selection; both branches end by
                // broadcasting the value.
                if (isButtonPressed)
                {
                    // Scan profile's controls looking for a button press that matches, turn on the "green light" if we find it
                    ControlList controlList = m_profile.CurrentController.FindChildRecursive(ControlList.StaticTag) as ControlList;
                    if (controlList == null)
                        return;

                    foreach (NodeControl tControl in controlList.Controls)
                    {
                        if (tControl == null)
                            continue;

                        if (tControl.Hid == args.Id)
                        {
                            if (m_shiftStateManager.IsShiftButton(tControl.Hid))
                                continue;

                            EventsInstance.Events.ControlSelectionChange.Broadcast(new Zalvazo.CustomArgs.ControlSelectionChangeArgs(tControl.Index));
                            break;
                        }

                    }
                	EventsInstance.Events.ControlValueChanged.Broadcast(hid_args);
                }
                else
                {
                    //*******************************************************************
                    //	We MUST send a broadcast out, because we actually NEED to know
                    //	when the value goes back to zero to stop the shift state modifying
                    //	and to undisplay the event view pane correctly.
                    //*******************************************************************
                  	EventsInstance.Events.ControlValueChanged.Broadcast(hid_args);
                }
            }
            catch (System.ObjectDisposedException)
            {
                // Disposed-object and out-of-range errors are logged and swallowed; any other
                // exception propagates to the caller.
                PR("SendControlValuechanged referenced a disposed object. Cannot pass on the message");
            }
            catch (ArgumentOutOfRangeException e)
            {
                PR("Argument Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Any previously shown device is closed first, so at most one device and reader pair is
        /// open at a time.
        /// </summary>
        void OpenHidDevice(string linkName)
        {
            CloseHidDevice();

            try
            {
                m_showingDevice = new Zalvazo.Devices.TorontoDevice(linkName);
                // The reader is given SendControlValueChanged as its callback, so its input lands
                // in the filtering above.
                m_showingDeviceReader = new Zalvazo.Devices.HidDeviceReader(linkName, SendControlValueChanged);

                PR("Ailias: " + m_showingDevice.Alias);
                PR("Bailias: " + m_showingDevice.Balias);
                PR("Seed: " + Seeds.Instance.CurSeed.Guid);
                PR("Seed folder: " + Folders.LocalSeed);
                PR("Seed folder: " + Folders.CommonSeed);
                if (!m_showingDevice.StartCplMode())
                {
                    PR("Failed to enter control panel mode");
                }

                // Anti-jitter is turned on before the read thread starts, so the first readings
                // are already filtered.
                m_showingDeviceReader.AntiJitterActivated = true;
                m_showingDeviceReader.StartReadThread();

                // Event_HidDeviceOpened_FirstHandler answers this by copying the profile's latched
                // button states onto the new reader.
                EventsInstance.Events.HidDeviceOpened.Broadcast(new Zalvazo.CustomArgs.HidDeviceOpenedArgs(m_showingDeviceReader));
            }
            catch (Zalvazo.Exceptions.DeviceException e)
            {
                PR("OpenHidDevice: " + e.Message);
                // The device and any reader created before the failure are closed.
                CloseHidDevice();
            }
        }


        /// <summary>
        /// Each member is set to null after release, so calling this again, or when nothing is
        /// open, does nothing.
        /// </summary>
        void CloseHidDevice()
        {
            if (m_showingDevice != null)
            {
                m_showingDevice.StopCplMode();
                m_showingDevice.Dispose();
                m_showingDevice = null;
            }

            if (m_showingDeviceReader != null)
            {
                m_showingDeviceReader.Dispose();
                // Listeners receive the link name of the reader that was just disposed.
                EventsInstance.Events.HidDeviceClosed.Broadcast(new
                 Zalvazo.CustomArgs.HidDeviceClosedArgs(m_showingDeviceReader.LinkName));
                m_showingDeviceReader = null;
            }
        }

        void Event_HidDeviceOpened_FirstHandler(Zalvazo.CustomArgs.HidDeviceOpenedArgs args)
        {
            SetDeviceReaderButtonsLatchedState(args.HidDevice);
        }

        /// <summary>
        /// Quietly does nothing when no reader is open or the current controller has no control
        /// list.
        /// </summary>
        void SetDeviceReaderButtonsLatchedState(Zalvazo.Devices.HidDeviceReader readDevice)
        {
            if (readDevice == null)
                return;

            ControlList controlList = m_profile.CurrentController.FindChildRecursive(ControlList.StaticTag) as ControlList;

            if (controlList == null)
                return;

            SetDeviceReaderButtonsLatchedState(readDevice, controlList);
        }

        /// <summary>
        /// Only latchable buttons are touched: each one's reader state is set to match its Latched
        /// flag, and all other nodes are skipped. Called on device open, on new profile data and
        /// after each control data change.
        /// </summary>
        void SetDeviceReaderButtonsLatchedState(Zalvazo.Devices.HidDeviceReader readDevice, ControlList controlList)
        {
            ControlButton button;
            foreach (Base node in controlList)
            {
                button = node as ControlButton;

                if (button == null)
                    continue;

                if (button.Latchable)
                {
                    if (button.Latched)
                        readDevice.SetButtonLatchedState(button.Hid, true);
                    else
                        readDevice.SetButtonLatchedState(button.Hid, false);

                }
            }
        }

        /// <summary>
        /// A null device means it is gone, so the pair is closed; otherwise the profile is loaded
        /// first so that the latched-state copy triggered by OpenHidDevice reads the controls of
        /// the profile just loaded.
        /// </summary>
        void Event_DeviceChanged(Zalvazo.CustomArgs.DeviceChangedArgs args)
        {
            EnableProfileButton();
            if (args.Device == null)
            {
                CloseHidDevice();
            }
            else
            {
                LoadProfileFromDevice(args.Device.LinkName);
                OpenHidDevice(args.Device.LinkName);
                // Quirky control translation follows the controller that is now current.
                m_quirkyControls.SetNewController(m_profile.CurrentController);

                UpdateProfileName();
            }
        }

        void Event_NewProfileData(Zalvazo.CustomArgs.NewProfileDataArgs args)
        {
            SetDeviceReaderButtonsLatchedState(m_showingDeviceReader);
        }

        void Event_ProfilePrint_FirstHandler(Zalvazo.CustomArgs.NoArgs args)
        {
            Handler_OnPrint(this, new EventArgs());
        }

        void Event_ControlDataChange(Zalvazo.CustomArgs.ControlDataChangeArgs args)
        {
            SetDeviceReaderButtonsLatchedState(m_showingDeviceReader);
            UpdateProfileName();
        }

        void Event_LanguageChanged(Zalvazo.CustomArgs.NoArgs args)
        {
            ApplyLocalizationStrings();
        }

        /// <summary>
        /// Invalidates only when the visibility actually changes, so repeated broadcasts of the
        /// same value cost nothing.
        /// </summary>
        void Event_ChangeToolStripVisible(Zalvazo.CustomArgs.ToolStripVisibleArgs args)
        {
            if (m_toolStrip.Visible != args.Visible)
            {
                m_toolStrip.Visible = args.Visible;
                Invalidate();
            }
        }


        void Event_ActivateProfile(Zalvazo.CustomArgs.NoArgs args)
        {
            Handler_OnPr0file(this, new EventArgs());
        }

        void Event_NewProfile(Zalvazo.CustomArgs.NoArgs args)
        {
             Handler_OnFileNew(this, new EventArgs());
        }

        void Event_DeleteProfile(Zalvazo.CustomArgs.DeleteProfileEventArgs args)
        {
            Handler_OnDeleteProfile(this, args);
        }

        void Event_OpenProfile(Zalvazo.CustomArgs.NoArgs args)
        {
            Handler_OnFileOpen(this, new EventArgs());
        }

        void Event_SaveasProfile(Zalvazo.CustomArgs.NoArgs args)
        {
            Handler_OnFileSaveAs(this, new EventArgs());
        }

        void Event_SaveProfile(Zalvazo.CustomArgs.NoArgs args)
        {
            Handler_OnFileSave(this, new EventArgs());
        }


        void Event_TestProfile(Zalvazo.CustomArgs.NoArgs args)
        {
            Handler_OnTestProfile(this, new EventArgs());
        }

        void Event_ClearProfile(Zalvazo.CustomArgs.NoArgs args)
        {
            Handler_OnClearProfile(this, new EventArgs());
        }

        /// <summary>
        /// Maps a view button's string Tag to a command broadcast, e.g. "System_Command_Save"
        /// raises Command_SaveProfile, which ends in Handler_OnFileSave. A null button, a
        /// non-string Tag or an unknown tag does nothing.
        /// </summary>
        void Event_GenericViewButton(Zalvazo.CustomArgs.GenericViewButtonEventArgs args)
        {
            if (args.Button == null)
                return;
            Zalvazo.Interfaces.IProfileEvents events = ProfileEvents.EventsInstance.Events;

            switch (args.Button.Tag as string)
            {
                case "System_Command_New": events.Command_NewProfile.Broadcast(new Zalvazo.CustomArgs.NoArgs()); break;
                case "System_Command_Open": events.Command_OpenProfile.Broadcast(new Zalvazo.CustomArgs.NoArgs()); break;
                case "System_Command_Save": events.Command_SaveProfile.Broadcast(new Zalvazo.CustomArgs.NoArgs()); break;
                case "System_Command_SaveAs": events.Command_SaveasProfile.Broadcast(new Zalvazo.CustomArgs.NoArgs()); break;
                case "System_Command_Test": events.Command_TestProfile.Broadcast(new Zalvazo.CustomArgs.NoArgs()); break;
                case "System_Command_Print": events.Command_PrintProfile.Broadcast(new Zalvazo.CustomArgs.NoArgs()); break;
                case "System_Command_ActivateProfile": events.Command_ActivateProfile.Broadcast(new Zalvazo.CustomArgs.NoArgs()); break;
                default: break;
            }
        }

        /// <summary>
        /// The Profile and Test buttons are always enabled or disabled together.
        /// </summary>
        void Event_ProfileButtonActivatedChanged(Zalvazo.CustomArgs.ProfileButtonActivatedChanged args)
        {
            EnableProfile = args.Activated;
            EnableTest = args.Activated;
        }

        void Handler_OnFileNew(object sender, EventArgs e)
        {
            SaiDoc.DocFileOps.New(m_profile);
            UpdateProfileName();
        }

        /// <summary>
        /// Deleting the file that is currently open saves it, clears its path and raises a
        /// new-profile command, with any error there swallowed. Every known device whose profile
        /// matches the path, compared case-insensitively, then has its profile cleared.
        /// </summary>
        void Handler_OnDeleteProfile(object sender, Zalvazo.CustomArgs.DeleteProfileEventArgs e)
        {
            string profile = ProfileDoc.Instance.Profile.Doc.Title.Path;

            // Keep the file name from being released
            string path = e.Filename;

            try // #750708 cannot trust the File Explorer Project so postpone any errors to the calls
            {  
                if (String.Compare(e.Filename, profile, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                {
                    ProfileDoc.Instance.Profile.Doc.File.Save(profile);
                    ProfileDoc.Instance.Profile.Doc.Title.Path = null;
                    EventsInstance.Events.Command_NewProfile.Broadcast(new Zalvazo.CustomArgs.NoArgs());
                }
            }
            catch {  }

            Zalvazo.Devices.TorontoDevice device;
            foreach (Zalvazo.Devices.Device dev in Seeds.Instance.DeviceList.Devices)
            {
                try
                {            
                    // Each device is opened and disposed on its own, and its errors are swallowed,
                    // so one failing device does not stop the others from being cleared.
                    using (device = new Zalvazo.Devices.TorontoDevice(dev.LinkName))
                    {
                        if (String.Compare(device.Profile, path, true, CultureInfo.InvariantCulture) == 0)
                        {
                            device.ClearProfile();
                        }
                    }
                }
                catch { }
            }

            // The startup entry is removed even if the file no longer exists; the file itself is
            // deleted only if present.
            Zalvazo.Registry.RemoveStartupProfile(path);
            if (System.IO.File.Exists(path))
            {
                System.IO.File.Delete(path);
            }
        }

        void Handler_OnFileOpen(object sender, EventArgs e)
        {
            SaiDoc.DocFileOps.Open(m_profile);
            UpdateProfileName();
        }

        void Handler_OnFileSave(object sender, EventArgs e)
        {
            SaiDoc.DocFileOps.Save(m_profile);
            UpdateProfileName();
        }

        void Handler_OnFileSaveAs(object sender, EventArgs e)
        {
            SaiDoc.DocFileOps.SaveAs(m_profile);
            UpdateProfileName();
        }

        /// <summary>
        /// Needs an open device. The document is saved first, and the device is given the path only
        /// when that save succeeds and the file exists on disk; a device failure shows the error
        /// box.
        /// </summary>
        void Handler_OnPr0file(object sender, EventArgs e)
        {
            if (m_showingDevice == null)
                return;

            if (SaiDoc.DocFileOps.Save(m_profile))
            {
                // better safe than sorry
                if (!String.IsNullOrEmpty(m_profile.Doc.Title.Path) && System.IO.File.Exists(m_profile.Doc.Title.Path))
                {
                    // Mouse capture is released before the device call and any error box it may
                    // lead to.
                    this.Capture = false;
                    try
                    {
                        m_showingDevice.Profile = m_profile.Doc.Title.Path;
                    }
                    catch (DeviceException)
                    {
                        ShowProfileError();
                    }
                }
            }

            // Runs whether or not the save succeeded, so the label's dirty mark reflects the
            // current state.
            UpdateProfileName();
        }

        void Handler_OnPrint(object sender, EventArgs e)
        {
            // With no installed printers the request is silently ignored.
            if (System.Drawing.Printing.PrinterSettings.InstalledPrinters.Count > 0)
            {
                m_profile.Print(this);
            }
        }

        void Handler_DisplayTipsAtStartToolStripMenuItem_Click(object sender, EventArgs e)
        {
            StartupPage dlg = new StartupPage();
            dlg.Show();
        }

        /// <summary>
        /// Only a click on the button body broadcasts Command_ViewPressed; clicks on the drop-down
        /// arrow are left to the drop-down.
        /// </summary>
        void Handler_ViewsButton(object sender, EventArgs e)
        {
            ToolStripSplitButton button = sender as ToolStripSplitButton;
            if (button != null)
            {
                if (!button.DropDownButtonPressed)
                {
                    EventsInstance.Events.Command_ViewPressed.Broadcast(new Zalvazo.CustomArgs.NoArgs());
                }
            }
        }


        /// <summary>
        /// Needs an open device. The document is saved to a temp file, the device's current profile
        /// is remembered and replaced, and the Testing dialog is shown modally. Afterwards the old
        /// profile is put back, or cleared if there was none, the temp file is deleted, and the
        /// document's path, profile name and dirty flag are restored.
        /// </summary>
        void Handler_OnTestProfile(object sender, EventArgs e)
        {
            if (m_showingDevice == null)
                return;

            // GetTempFileName creates an empty file, so the Exists check below holds even if the
            // save writes nothing; the file is deleted when the test ends.
            String tempFilename = System.IO.Path.GetTempFileName();

            string path = m_profile.Doc.Title.Path;

            // Store the profile name 
            string profilename = m_profile.CurrentProfile.Name;
            bool isdirty = m_profile.IsDirty;

            // Saving to the temp file can alter the document's path and profile name, which is why
            // path, profilename and isdirty are captured above and restored afterwards.
            m_profile.OnSavingDoc(tempFilename);
            m_profile.Doc.File.Save(tempFilename);

            if (System.IO.File.Exists(tempFilename))
            {
                string profile = null;
                try
                {
                    // The previous profile is read before the assignment so it can be put back; a
                    // null or empty value means the device had none, and it is cleared after the
                    // test.
                    profile = m_showingDevice.Profile;
                    m_showingDevice.Profile = m_profile.Doc.Title.Path;
                }
                catch (Zalvazo.Exceptions.DeviceException ex)
                {
                    ShowProfileError();
                    PR("Handler_OnTestProfile: Failed to assign profile: " + ex.Message);
                    // The test ends here, so the temp file is deleted and the path, name and dirty
                    // state are restored as after the dialog below.
                    System.IO.File.Delete(tempFilename);
                    m_profile.Doc.Title.Path = path;
                    m_profile.CurrentProfile.Name = profilename;
                    if (isdirty)
                        m_profile.SetDirty();
                    return;
                }

                // ShowDialog blocks until the tester closes; device events during that time may
                // close the device and set m_showingDevice to null.
                Testing dialog = new Testing();
                dialog.Focus();
                dialog.ShowDialog(this);
                dialog.Dispose();

                // #514331 TestProfile: Profile removed from device.
                if (m_showingDevice == null)
                {
                    // Unplugged while the dialog was open: the device is closed, nothing to put back.
                }
                else if (String.IsNullOrEmpty(profile))
                    ClearProfileAfterTest();
                else
                {
                    // #618091 BUG - Device Not Found when Exiting Profile editor | Test dialog kept open
                    try
                    {
                        m_showingDevice.Profile = profile;
                    }
                    catch (Zalvazo.Exceptions.DeviceException ex)
                    {
                        ShowProfileError();
                        PR("Handler_OnTestProfile: Failed to assign profile: " + ex.Message);
                        ClearProfileAfterTest();
                    }
                }

                System.IO.File.Delete(tempFilename);

                //<BUG>
                // Replace the profile doc's filename, since saving to temp file, but need to 
                // maintain changed name
                //</BUG>
                m_profile.Doc.Title.Path = path;
                // A dirty flag is only ever set back here, never cleared, so a document that was
                // clean stays as the save left it.
                m_profile.CurrentProfile.Name = profilename;
                if (isdirty)
                    m_profile.SetDirty();
            }
        }

        // A pad pulled out as the Testing dialog closes may be gone, or not yet known to be gone and
        // refuse; either way the test ends as if it had been unplugged while the dialog was open.
        void ClearProfileAfterTest()
        {
            // The device may have been closed by a device-changed event while the Testing dialog
            // was open.
            if (m_showingDevice == null)
                return;

            try
            {
                // A failure here is only logged, unlike Handler_OnClearProfile, which shows the
                // error box.
                m_showingDevice.ClearProfile();
            }
            catch (Zalvazo.Exceptions.DeviceException ex)
            {
                PR("Handler_OnTestProfile: Failed to clear profile: " + ex.Message);
            }
        }

        /// <summary>
        /// Needs an open device; mouse capture is released before clearing, and a device failure
        /// shows the error box.
        /// </summary>
        void Handler_OnClearProfile(object sender, EventArgs e)
        {
            if (m_showingDevice == null)
                return;

            this.Capture = false;
            try
            {
                m_showingDevice.ClearProfile();
            }
            catch (Zalvazo.Exceptions.DeviceException)
            {
                ShowProfileError();
            }

            UpdateProfileName();
        }


        /// <summary>
        /// Debug.Print is conditional on DEBUG, so these messages appear only in debug builds.
        /// </summary>
        void PR(string msg)
        {
            Debug.Print("MainForm: " + msg);
        }

        #region Windows Form Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MainForm));
            this.m_toolStripContainer = new ToolStripContainer();
            this.m_toolStrip = new ToolStrip();
            this.m_toolStripButtonNew = new ToolStripButton();
            this.m_toolStripButtonOpen = new ToolStripButton();
            this.m_toolStripButtonSave = new ToolStripSplitButton();
            this.m_toolStripMenuItemSave = new ToolStripMenuItem();
            this.m_toolStripMenuItemSaveAs = new ToolStripMenuItem();
            this.m_toolStripCombo = new ToolStripComboBox();
            this.Views = new ToolStripSplitButton();
            this.m_toolStripButtonPr0file = new ToolStripButton();
            this.toolStripTestButton = new ToolStripButton();
            this.m_toolStripButtonPrint = new ToolStripButton();
            this.toolStripDropDownButton1 = new ToolStripDropDownButton();
            this.printToolStripMenuItem = new ToolStripMenuItem();
            this.openToolStripMenuItem = new ToolStripMenuItem();
            this.newToolStripMenuItem = new ToolStripMenuItem();
            this.m_toolStrip_ProfileName = new ToolStripLabel();
            this.m_toolStripContainer.TopToolStripPanel.SuspendLayout();
            this.m_toolStripContainer.SuspendLayout();
            this.m_toolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_toolStripContainer.BottomToolStripPanel
            // 
            this.m_toolStripContainer.BottomToolStripPanelVisible = false;
            resources.ApplyResources(this.m_toolStripContainer.ContentPanel, "m_toolStripContainer.ContentPanel");
            resources.ApplyResources(this.m_toolStripContainer, "m_toolStripContainer");
            this.m_toolStripContainer.LeftToolStripPanelVisible = false;
            this.m_toolStripContainer.Name = "m_toolStripContainer";
            this.m_toolStripContainer.RightToolStripPanelVisible = false;
            // 
            // m_toolStripContainer.TopToolStripPanel
            // 
            this.m_toolStripContainer.TopToolStripPanel.BackColor = SystemColors.Control;
            this.m_toolStripContainer.TopToolStripPanel.Controls.Add(this.m_toolStrip);
            resources.ApplyResources(this.m_toolStrip, "m_toolStrip");
            this.m_toolStrip.BackColor = SystemColors.Control;
            this.m_toolStrip.GripMargin = new Padding(0);
            this.m_toolStrip.GripStyle = ToolStripGripStyle.Hidden;
            this.m_toolStrip.Items.AddRange(new ToolStripItem[] {
            this.m_toolStripButtonNew,
            this.m_toolStripButtonOpen,
            this.m_toolStripButtonSave,
            this.m_toolStripCombo,
            this.Views,
            this.m_toolStripButtonPr0file,
            this.toolStripTestButton,
            this.m_toolStripButtonPrint,
            this.toolStripDropDownButton1,
            this.m_toolStrip_ProfileName});
            this.m_toolStrip.LayoutStyle = ToolStripLayoutStyle.HorizontalStackWithOverflow;
            this.m_toolStrip.Name = "m_toolStrip";
            this.m_toolStrip.RenderMode = ToolStripRenderMode.System;
            this.m_toolStrip.Stretch = true;
            // 
            // m_toolStripButtonNew
            // 
            this.m_toolStripButtonNew.DisplayStyle = ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.m_toolStripButtonNew, "m_toolStripButtonNew");
            this.m_toolStripButtonNew.Name = "m_toolStripButtonNew";
            this.m_toolStripButtonNew.Click += new EventHandler(this.Handler_OnFileNew);
            // 
            // m_toolStripButtonOpen
            // 
            this.m_toolStripButtonOpen.DisplayStyle = ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.m_toolStripButtonOpen, "m_toolStripButtonOpen");
            this.m_toolStripButtonOpen.Name = "m_toolStripButtonOpen";
            this.m_toolStripButtonOpen.Click += new EventHandler(this.Handler_OnFileOpen);
            // 
            // m_toolStripButtonSave
            // 
            resources.ApplyResources(this.m_toolStripButtonSave, "m_toolStripButtonSave");
            this.m_toolStripButtonSave.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.m_toolStripButtonSave.DropDownItems.AddRange(new ToolStripItem[] {
            this.m_toolStripMenuItemSave,
            this.m_toolStripMenuItemSaveAs});
            this.m_toolStripButtonSave.Name = "m_toolStripButtonSave";
            this.m_toolStripButtonSave.ButtonClick += new EventHandler(this.Handler_OnFileSave);
            // 
            // m_toolStripMenuItemSave
            // 
            this.m_toolStripMenuItemSave.Name = "m_toolStripMenuItemSave";
            resources.ApplyResources(this.m_toolStripMenuItemSave, "m_toolStripMenuItemSave");
            this.m_toolStripMenuItemSave.Click += new EventHandler(this.Handler_OnFileSave); 
            // 
            // m_toolStripMenuItemSaveAs
            // 
            this.m_toolStripMenuItemSaveAs.Name = "m_toolStripMenuItemSaveAs";
            resources.ApplyResources(this.m_toolStripMenuItemSaveAs, "m_toolStripMenuItemSaveAs");
            this.m_toolStripMenuItemSaveAs.Click += new EventHandler(this.Handler_OnFileSaveAs);
            
            // 
            // Views
            //
            this.Views.DisplayStyle = ToolStripItemDisplayStyle.Text;
            resources.ApplyResources(this.Views, "Views");
            this.Views.Name = "Views";
            this.Views.Click += new EventHandler(Handler_ViewsButton);
            // 
            // m_toolStripButtonPr0file
            // 
            this.m_toolStripButtonPr0file.DisplayStyle = ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.m_toolStripButtonPr0file, "m_toolStripButtonPr0file");
            this.m_toolStripButtonPr0file.Name = "m_toolStripButtonPr0file";
            this.m_toolStripButtonPr0file.Click += new System.EventHandler(this.Handler_OnPr0file);
            // 
            // toolStripTestButton
            // 
            this.toolStripTestButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolStripTestButton, "toolStripTestButton");
            this.toolStripTestButton.Name = "toolStripTestButton";
            this.toolStripTestButton.Click += new System.EventHandler(this.Handler_OnTestProfile);
            // 
            // m_toolStripButtonPrint
            // 
            this.m_toolStripButtonPrint.DisplayStyle = ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.m_toolStripButtonPrint, "m_toolStripButtonPrint");
            this.m_toolStripButtonPrint.Name = "m_toolStripButtonPrint";
            this.m_toolStripButtonPrint.Click += new EventHandler(this.Handler_OnPrint);

            // 
            // toolStripDropDownContainer
            //
            // #750553 Print disappears when elements overlap
            this.toolStripDropDownButton1.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripDropDownButton1.DropDownItems.AddRange(new ToolStripItem[] {
            this.printToolStripMenuItem,
            this.openToolStripMenuItem,
            this.newToolStripMenuItem});
            resources.ApplyResources(this.toolStripDropDownButton1, "toolStripDropDownButton1");
            this.toolStripDropDownButton1.Name = "toolStripDropDownButton1";
            // 
            // printToolStripMenuItem
            // 
            this.printToolStripMenuItem.Name = "printToolStripMenuItem";
            resources.ApplyResources(this.printToolStripMenuItem, "printToolStripMenuItem");
            this.printToolStripMenuItem.Click += new EventHandler(this.Handler_OnPrint);
            // 
            // openToolStripMenuItem
            // 
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            resources.ApplyResources(this.openToolStripMenuItem, "openToolStripMenuItem");
            this.openToolStripMenuItem.Click += new EventHandler(this.Handler_OnFileOpen);
            // 
            // newToolStripMenuItem
            // 
            this.newToolStripMenuItem.Name = "newToolStripMenuItem";
            resources.ApplyResources(this.newToolStripMenuItem, "newToolStripMenuItem");
            this.newToolStripMenuItem.Click += new EventHandler(this.Handler_OnFileNew);
            // 
            // toolStrip_ProfileName
            // 
            this.m_toolStrip_ProfileName.Alignment = ToolStripItemAlignment.Right;
            this.m_toolStrip_ProfileName.BackColor = Color.Transparent;
            this.m_toolStrip_ProfileName.ForeColor = Color.Black;
            this.m_toolStrip_ProfileName.LinkBehavior = LinkBehavior.NeverUnderline;
            this.m_toolStrip_ProfileName.Name = "toolStrip_ProfileName";
            resources.ApplyResources(this.m_toolStrip_ProfileName, "toolStrip_ProfileName");
            //
            // MainForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.m_toolStripContainer);
            this.MinimumSize = new Size(100, 100);
            this.Name = "MainForm";
            this.DoubleBuffered = true;
            this.m_toolStripContainer.TopToolStripPanel.ResumeLayout(false);
            this.m_toolStripContainer.TopToolStripPanel.PerformLayout();
            this.m_toolStripContainer.ResumeLayout(false);
            this.m_toolStripContainer.PerformLayout();
            this.m_toolStrip.ResumeLayout(false);
            this.m_toolStrip.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Each label takes its localized text when that is non-null and otherwise keeps its
        /// current text; an empty string is applied as is. Runs on load and on every
        /// LanguageChanged event.
        /// </summary>
        private void ApplyLocalizationStrings()
        {

            m_toolStripButtonNew.Text = Localize.ToolStrip_New != null ? Localize.ToolStrip_New : this.m_toolStripButtonNew.Text;
            m_toolStripButtonOpen.Text = Localize.ToolStrip_Open != null ? Localize.ToolStrip_Open : this.m_toolStripButtonOpen.Text;
            m_toolStripButtonPr0file.Text = Localize.Pr0file != null ? Localize.Pr0file : this.m_toolStripButtonPr0file.Text;
            m_toolStripButtonPrint.Text = Localize.ToolStrip_Print != null ? Localize.ToolStrip_Print : this.m_toolStripButtonPrint.Text;
            m_toolStripButtonSave.Text = Localize.ToolStrip_Save != null ? Localize.ToolStrip_Save : this.m_toolStripButtonSave.Text;
            m_toolStripMenuItemSave.Text = Localize.ToolStrip_Save != null ? Localize.ToolStrip_Save : this.m_toolStripMenuItemSave.Text;
            m_toolStripMenuItemSaveAs.Text = Localize.ToolStrip_SaveAs != null ? Localize.ToolStrip_SaveAs : this.m_toolStripMenuItemSaveAs.Text;
            this.toolStripTestButton.Text = Localize.ToolStrip_TestProfile != null ? Localize.ToolStrip_TestProfile : this.toolStripTestButton.Text;
            Views.Text = Localize.ToolStrip_Views != null ? Localize.ToolStrip_Views : this.Views.Text;

            // The profile name label is rebuilt too, because it starts with the localized
            // LoadedProfile text.
            UpdateProfileName();
        }
    }
}
