using System;
using System.IO;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using Zalvazo;
using Zalvazo.ProfileEditorControl;
using System.Reflection;
using Zalvazo.Interfaces;
using Zalvazo.Devices;
using Zalvazo.File;
using Zalvazo.DeviceSeeds;
using Zalvazo.Helpers;
using Zalvazo.ProfileEvents;
using Pr0fileEditorForms;
using Zalvazo.CustomArgs;
using System.ComponentModel;
using Zalvazo.Internet;
using System.Globalization;
using System.Windows;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace SmartTechnology
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public sealed partial class MainWindow : Window
    {
        private bool m_windowSizedChanged = false;
        private bool m_editorNeedsDevicePluggedIn = true;
        private bool m_showStartupTip = true;
        private const string Identifyer = "ST: ";
        private const int WindowMinimumWidthConst = 750;
        private const int WindowMinimumHeightConst = 750;
        private Zalvazo.ProfileEditorControl.MainForm m_mainForm;
        public static int WindowMinimumWidth { get; set; }
        public static int WindowMinimumHeight { get; set; }
        private WindowRestore m_windowRestore;
        private List<Seed> m_seeds;

        // Default seed
        private String m_connectedDevice = null;
        private Guid m_defaultAlias = Guid.Empty;
        private Guid m_defaultBalias = Guid.Empty;

        // Misc.
        private System.Windows.SplashScreen m_splashScreen = null;
        private string m_currentSkinId = string.Empty;

        private IProfileEvents m_profileEvents = null;
        private string m_singleControllerDllFilename = string.Empty;
        private bool IsSingleInstanceDll {
            get {
                return !(String.IsNullOrEmpty(this.m_singleControllerDllFilename));
            }
        }

        // Controller Dll loading related 
        private IProfileDevice m_loadedControllerDll = null;
        private IApplicationView m_loadedApplicationView = null;
        private Guid m_linkAlias = Guid.Empty;
        private Guid m_linkBalias = Guid.Empty;
        private Zalvazo.Devices.VersionInfo m_driverVersion;
        private System.Version m_softwareVersion;
        private Zalvazo.Devices.VersionInfo DriverVersion {
            get {
                return m_driverVersion;
            }
            set {
                m_driverVersion = value;
                UpdateDriverVersion();
            }
        }

        private bool m_showingError = false;
        private ViewManager m_viewManager = ViewManager.Instance.Manager;
        private System.Threading.ManualResetEvent m_waitForControllDllToLoad = new System.Threading.ManualResetEvent(false); 
            
        #region Constructor / OnApplyTemplate()

        public MainWindow()
        {
            WindowMinimumWidth = WindowMinimumWidthConst;
            WindowMinimumHeight = WindowMinimumHeightConst;

            try {
                double dLeft = SmartTechnology.Properties.Settings.Default.left;
            }
                //if corrupt settings file
            catch (Exception ex) {
                // A settings read that throws is treated as a corrupt user settings file; the
                // inner exception names it (its text reads "(path line N)", so it is not parsed).
                string filePath = ((System.Configuration.ConfigurationErrorsException)ex.InnerException).Filename;

                //delete current(pathological) file
                if (System.IO.File.Exists(filePath)) {
                    // Deleting the file lets the next process start with default settings; the
                    // restarted copy is launched before this one shuts down.
                    System.IO.File.Delete(filePath);

                    ProcessStartInfo startInfo = new ProcessStartInfo(Assembly.GetExecutingAssembly().Location);

                    //restart exe
                    System.Diagnostics.Process.Start(startInfo);
                }

                // Thrown whether or not a file was found and deleted, so this instance never
                // carries on with unreadable settings. The message text is the only thing marking
                // it as a deliberate shutdown.
                throw new System.SystemException("SilentlyShutDown");
            }

            // Show slash screen before the window appears but after so things get loaded. Dure why position could 
            // not be found.
            m_splashScreen = new System.Windows.SplashScreen("SplashScreen.png");
            // Passing true makes the splash close by itself once the application's first window is
            // loaded; CloseSplashScreen may close it sooner.
            m_splashScreen.Show(true);

            // The UI culture is set before the localized strings are restored and before
            // InitializeComponent, so every string lookup made after this point sees "en".
            System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("en");

            //Prepare the localization strings.
            Zalvazo.Localization.Language.RestoreLocalization();


            m_profileEvents = EventsInstance.Events;

            // Event hookups below need the named elements that InitializeComponent creates, so
            // they must come after it.
            InitializeComponent();

            IsVisibleChanged += new DependencyPropertyChangedEventHandler(Event_IsVisibleChanged);
            SourceInitialized += new EventHandler(Event_SourceInitialized);

            ContextMenu_Close.Click += new RoutedEventHandler(Event_CloseButton_Clicked);
            ContextMenu_Maximize.Click += new RoutedEventHandler(Event_MaximizeButton_Clicked);
            ContextMenu_Minimize.Click += new RoutedEventHandler(Event_MinimizeButton_Clicked);
            Window.Title = Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// Runs after ProfileEditor_Initialized, so the seed list and the current seed are already
        /// set here. The checks run in a fixed order: no seeds, then no plugged-in device, then the
        /// editor. The first error found sets m_showingError, which stops any later error grid from
        /// showing.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Hide the controls until the device changes its state.
            this.ProfileEditor.Visibility = Visibility.Hidden;

            // nothing else to do - we are showing an error
            if (m_showingError)
                return;

            // Hide the splash screen so we don't cover up error dialogs!
            CloseSplashScreen();

            // If the driver did not suceed in opening it's seed list then there is no point in proceeding further.
            if (Seeds.Instance.SeedCount == 0) {
                this.w_noSeeds.Visibility = Visibility.Visible;
                m_showingError = true;
                // The error grid's declared size, 400 x 200, becomes the fixed window size.
                WindowNotResizeable((int)this.w_noSeeds.Width, (int)this.w_noSeeds.Height);
            }

            // If the seed list has more than one item in it then we don't need a device plugged in
            if (Seeds.Instance.ShowSeedList) {
                // A selectable seed list means the editor can run with no physical device
                // attached.
                m_editorNeedsDevicePluggedIn = false;
            }

            // Don't want to show this if we are about to show the seed error dialog use !m_showingError
            if (!Seeds.Instance.CurSeedPluggedIn && !m_showingError) {
                // Can be set to false if we have a selectable Seed ie. SST rudder
                if (m_editorNeedsDevicePluggedIn) {
                    this.w_noControllers.Visibility = Visibility.Visible;
                    m_showingError = true;
                    WindowNotResizeable((int)this.w_noControllers.Width, (int)this.w_noControllers.Height);
                }
            }

            // If we are not showing the busy, select seed dialog or the plug-in seed dialog show the main editor
            if (!m_showingError) {
                this.ProfileEditor.Visibility = Visibility.Visible;
                // Restore information is only created when the editor itself is shown, never while
                // an error grid is up.
                m_windowRestore = new WindowRestore(this, 500, 500, this.Left, this.Top, this.WindowState);
            }

            // The device watcher starts after visibility is decided, so device events are only
            // handled once the window state is known.
            ConnectedDevicesManager.Instance.Manager.Start();

            // We can't call this until after m_loadedApplicationView gets initialized (ProfileEditore_Initialized)
            ApplyLocalizationStrings();

            // Blocks the UI thread for at most 2000 ms until InitializeControllerDLL signals. On
            // timeout it carries on without a loaded view, and the return value is ignored.
            m_waitForControllDllToLoad.WaitOne(2000); //2secs should be plenty
        }
        #endregion

        #region Overrides
        /// <summary>
        /// HID input to the editor form is only active while this window has focus, and it is
        /// stopped again in OnDeactivated.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            if (m_mainForm != null) {
                m_mainForm.ActiveHidControlInput();
            }
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);

            if (m_mainForm != null) {
                m_mainForm.DeactivateHidControlInput();
            }
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            // nothing else to do - we are showing an error
            if (m_showingError)
                return;

            // We don't want to show the startup tips dialog for any of these seeds.
            // Not a seed - This bypasses the "Tip Page" entirely
            Guid curBalias = Seeds.Instance.CurBalias;
            // For these two seed Guids the startup tip is never shown, whatever the user setting
            // says.
            if (curBalias == (new Guid("49a934cf-79af-4ad0-8971-84735cec20e1")))
                m_showStartupTip = false;
            // Throttles
            if (curBalias == (new Guid("c265e53d-8e01-4623-82df-a6f16047a580")))
                m_showStartupTip = false;


            // Only show the tip page the first time the pr0fileEditor is started
            if (m_showStartupTip) {
                // Even when m_showStartupTip is still true, StartupPage.ShowStartupPage has the
                // final say.
                if (StartupPage.ShowStartupPage) {
                    StartupPage sp = new StartupPage();
                    sp.Show();
                }
            }

        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            // When the window is fixed-size, right-click-up is marked handled so the
            // Maximize/Minimize context menu does not open over an error grid.
            if (this.Window.ResizeMode == ResizeMode.NoResize) {
                e.Handled = true;
            }

            base.OnMouseRightButtonUp(e);
        }

        #endregion

        #region Static Methods
        /// <summary>
        /// Tries the balias-specific controller DLL first, then the "default" DLL. On return,
        /// filename names the file that supplied the interface, or is empty if neither did, and the
        /// result is then null.
        /// </summary>
        static IProfileDevice GetDeviceInterface(Guid balias, out string filename)
        {
            IProfileDevice piDevice = null;

            string mostSpecificFilename = Filenames.MakeDeviceDLLFilename(balias);
            string fallbackFilename = Filenames.MakeDeviceDLLFilename("default");

            filename = string.Empty;


            //First check in the controllers folder for an version with the specific skin
            piDevice = GetDeviceInterface(mostSpecificFilename);
            if (piDevice != null) {
                filename = mostSpecificFilename;
            }
            else {
                //if no luck use the default
                piDevice = GetDeviceInterface(fallbackFilename);
                if (piDevice != null) {
                    filename = fallbackFilename;
                }
            }

            return piDevice;
        }

        /// <summary>
        /// Returns null when the file is missing or does not expose IProfileDevice.
        /// </summary>
        static IProfileDevice GetDeviceInterface(string filename)
        {
            IProfileDevice piDevice = null;

            if (System.IO.File.Exists(filename)) {
                piDevice = Reflection.GrabInterface(filename, "IProfileDevice") as IProfileDevice;
            }

            return piDevice;
        }

        /// <summary>
        /// The assembly is loaded into the process only to read its version. The result is null if
        /// the file is missing, including when filename is empty.
        /// </summary>
        static Version GetFileVersion(string filename)
        {
            Version ver = null;

            if (System.IO.File.Exists(filename)) {
                ver = Assembly.LoadFile(filename).GetName().Version;
            }

            return ver;
        }
        #endregion

        #region Window Size Control
        /// <summary>
        /// Resets the minimums to 750 x 750 and restores the saved size. The flag tells
        /// WindowNotResizeable there is a resizable size to save later.
        /// </summary>
        private void WindowResizeable()
        {
            WindowMinimumWidth = WindowMinimumWidthConst;
            WindowMinimumHeight = WindowMinimumHeightConst;

            this.MinWidth = WindowMinimumWidthConst;
            this.MinHeight = WindowMinimumHeightConst;

            Window.ResizeMode = ResizeMode.CanResizeWithGrip;

            // make sure we get the window size from the ini file that we saved when we were resizable
            WindowRestore.RestoreWindowSize(this);

            m_windowSizedChanged = true;
        }

        /// <summary>
        /// The resizable size is saved only once, when leaving resizable mode, so a fixed error or
        /// dialog size never replaces the user's saved size.
        /// </summary>
        private void WindowNotResizeable(int width, int height)
        {
            if (m_windowSizedChanged) {
                m_windowSizedChanged = false;
                WindowRestore.Save(this);
            }

            // will stop use changing min size - this gets changed in WindowResize_Changed()
            WindowMinimumWidth = 0;
            WindowMinimumHeight = 0;

            this.MinWidth = 0;
            this.MinHeight = 0;

            // A maximized window would ignore the Width and Height below, so the state is reset to
            // Normal first.
            this.WindowState = WindowState.Normal;

            Window.Width = width;
            Window.Height = height;

            Window.ResizeMode = ResizeMode.NoResize;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Single-instance mode is detected only when the controllers folder holds exactly one DLL.
        /// With zero or two or more DLLs the result is empty and normal seed loading is used.
        /// </summary>
        private static string CheckForSingleInstanceDllStartup()
        {
            string[] fileNames = System.IO.Directory.GetFiles(Folders.Controllers, "*.dll");

            if (fileNames.Length == 1) {
                return fileNames[0];
            }

            return string.Empty;
        }

        private void CloseSplashScreen()
        {
            if (m_splashScreen != null) {
                try {
                    // The 500 ms fade keeps running after Close returns, so the field is cleared
                    // at once to stop a second close. Any exception from Close is ignored.
                    m_splashScreen.Close(new TimeSpan(0, 0, 0, 0, 500));

                    // Remove the reference to null doesn't stop the use from closing the window during the splash 
                    // screen, as it still remains open while it's fading out. The idea was to stop the next else being
                    // hit when the splash screen is still being displayed (considered an error condition) thus bringing
                    // down the error messge on top of the method selection control. User would never see that dialog while
                    // it remained open. It seems that close is still open in some other thread and we need to set it to null.
                    m_splashScreen = null;
                }
                catch {
                }
            }
        }

        // This is called after the settings.xml file has been loaded and it's value 
        // assigned to the lastSelectedProfile variable (which in turn is assigned to 
        // profileDoc.Filename)
        private void ProfileEditor_Initialized(object sender, EventArgs e)
        {
            // Handlers are registered before the seed list is loaded, so a SeedChanged raised by
            // SetInitialSeed below already reaches this window.
            IProfileEvents events = EventsInstance.Events;

            events.SeedChanged.Register(Event_SeedChanged);
            events.LanguageChanged.Register(Event_LanguageChanged);
            events.HidDevicePluggedIn.Register(Event_HidDevicePluggedIn);
            events.HidDeviceRemoved.Register(Event_HidDeviceRemoved);
            events.ProfileRenamed.Register(Event_ProfileRenamed);

            m_mainForm = new Zalvazo.ProfileEditorControl.MainForm();

            // The form is hosted before CreateControl so its handle is created with the WPF host
            // as parent.
            ProfileEditor.Child = m_mainForm;
            m_mainForm.Font = System.Drawing.SystemFonts.DefaultFont;
            m_mainForm.CreateControl();

            m_singleControllerDllFilename = CheckForSingleInstanceDllStartup();

            if (!IsSingleInstanceDll) {
                ProfileDoc.Instance.Profile.SetInitialDirectory(Folders.Profile);
                Seeds.Instance.LoadSeeds();

                PopulateProductList();
            }
            else {
                // The dll might contain a lie about the fsxB0x (and any other new seeds - 936, 937, etc) 
                // to trick the controller management into thinking that the seed is a compatible device.
                // In fact the seed is created and installed as a seed and is present as a device
                //  throughout the life of the pr0fileEditor. The IControllerDllContainsSeed interface might have to 
                // have more sophistication to deal with multiple seeds
                IControllerDllContainsSeed cdcs = (IControllerDllContainsSeed)Reflection.GrabInterface(m_singleControllerDllFilename, "IControllerDllContainsSeed");
                // If the single DLL exposes no IControllerDllContainsSeed, the seed list is left
                // unloaded, and SetInitialSeed runs against it as it stands.
                if (cdcs != null) {
                    Seeds.Instance.InitializeAnEmptySeedList();
                    cdcs.InstallSeed();
                    m_editorNeedsDevicePluggedIn = false;
                    m_showStartupTip = false;
                }
            }

            // If no initial seed can be chosen, index 0 is used, which normally ends in the
            // plug-in-a-device dialog.
            if (!Seeds.Instance.SetInitialSeed()) {
                // Use the first seed in the list - we will end up with a plug in a device dialog
                Seeds.Instance.CurIndex = 0;
            }
        }
        #endregion

        #region Event Handlers
        private void ApplyLocalizationStrings()
        {
            UpdateDriverVersion();
            UpdateSoftwareVersion();
        }

        /// <summary>
        /// The lookup order is: the command-line link device if its balias matches the seed, then a
        /// default-balias seed resolved through the suggested link, then the suggested link name,
        /// then any plugged-in device with the seed's balias. DeviceChanged fires only when the
        /// link name differs from m_connectedDevice; a null device always fires.
        /// </summary>
        private void SetDevice(Seed seed, string suggestedLinkName)
        {
            Device device = null;
            Guid linkAlias = Guid.Empty;
            Guid linkBalias = Guid.Empty;

            // No seeds ("no seeds" screen): a plugged-in device has nothing to show.
            if (seed == null)
                return;

            // Seed can only be
            // - CBNOSE nose axis
            // - FST/SST/MPC/etc.
            // To find the link name code will either
            // 
            // 1. Use the seed passed to this function
            // 2. Guess at the device from the curSeedPluggedIn

            // First try and find the link name that has been defined on the command
            // if it's some obscure device.

            // Is there a command link?
            if (!string.IsNullOrEmpty(Seeds.Instance.CmdLineLink)) {
                // The command-line link is resolved once, and its alias and balias are cached for
                // the life of the window. A failure leaves both as Guid.Empty.
                if (m_linkAlias == Guid.Empty) {
                    try {
                        TorontoDevice td = new TorontoDevice(Seeds.Instance.CmdLineLink);

                        m_linkAlias = td.Alias;
                        m_linkBalias = td.Balias;

                        td.Close();
                    }
                    catch {
                    }
                }
            }

            // If the command link matches the seed then look up the device.
            if (seed.Guid == m_linkBalias) {
                Guid alias = Guid.Empty;

                // If it's still in the registry try and use the Cmd Link then
                // the cached alias as it might not be the right device. i.e the
                // same device is plugged back in after being renamed - Fdf.L3717
                alias = TorontoDevice.GetAlias(Seeds.Instance.CmdLineLink);
                if (alias != Guid.Empty) {
                    // Can still be null'd in SetDmdDevice if the device is not
                    // plugged in again.
                    foreach (Device dev in Seeds.Instance.DeviceList.Devices) {
                        if (string.Compare(
                            dev.LinkName
                            , Seeds.Instance.CmdLineLink
                            , StringComparison.OrdinalIgnoreCase) == 0) {
                            device = dev;
                            break;
                        }
                    }
                }
                else {
                    device = Seeds.Instance.FindPluggedInDeviceWithAlias(m_linkAlias);
                }

                if (device == null || string.Compare(m_connectedDevice, device.LinkName, true, CultureInfo.InvariantCulture) != 0) {
                    FireDeviceChangedEvent(device);
                }

                return;
            }


            // We might be here as a result of Seeds.CurSeedPluggedIn property returning true.  If that happens then searching by seed 
            // won't find a device as we don't have one.  We need to look for it by it's linkname.
            if (device == null) {
                // Is there a suggested link?
                if (!String.IsNullOrEmpty(suggestedLinkName)) {
                    try {
                        TorontoDevice td = new TorontoDevice(suggestedLinkName);

                        linkAlias = td.Alias;
                        linkBalias = td.Balias;

                        td.Close();
                    }
                    catch {
                    }
                }
            }

            // The first time into this method we will be called with the alais of the seed, so see if a device has been plugged in or is it none on the software device seed.
            if (device == null) {
                // When the seed is the one already active, only the suggested link can change the
                // device. Nothing fires if it is not found, so a device that is already connected
                // is not torn down.
                if (seed.Guid == m_defaultBalias) {
                    // Yeap - can't find the device - Fdf.L3356
                    if (device == null) {
                        if (seed.Guid == linkBalias) {
                            device = Seeds.Instance.FindDeviceWithLinkName(suggestedLinkName);
                        }
                    }

                    // If we find a device we can FireDeviceChanged Event
                    if (device != null) {
                        if (string.Compare(m_connectedDevice, device.LinkName, true, CultureInfo.InvariantCulture) != 0) {
                            FireDeviceChangedEvent(device);
                        }
                    }

                    return;
                }
            }

            if (device == null) {
                if (seed.Guid == linkBalias) {
                    device = Seeds.Instance.FindDeviceWithLinkName(suggestedLinkName);
                }

                if (device == null) {
                    device = Seeds.Instance.FindPluggedInDeviceWithBalias(seed.Guid);
                }
            }

            if (device == null) {
                FireDeviceChangedEvent(null);
            }
            else {
                if (string.Compare(m_connectedDevice, device.LinkName, true, CultureInfo.InvariantCulture) != 0) {
                    FireDeviceChangedEvent(device);
                }
            }
        }



        /// <summary>
        /// Sets m_connectedDevice to the new link name, or to empty when device is null or can't be
        /// opened. Listeners receive a null TorontoDevice in that case.
        /// </summary>
        private void FireDeviceChangedEvent(Device device)
        {
            TorontoDevice tDevice = null;
            m_connectedDevice = string.Empty;

            try {
                if (device != null) {
                    tDevice = new TorontoDevice(device.LinkName);
                    m_connectedDevice = device.LinkName;
                }
            }
            catch {
            }

            // Clear the driver version string before anything else happens
            if (tDevice == null) {
                DriverVersion = null;
                UpdateDriverVersion();

                // With no device, a controller DLL still loads unless the current seed is the
                // default one. The cached command-line alias is used as the skin id only when its
                // balias matches.
                if (Seeds.Instance.CurBalias != m_defaultBalias) {
                    // Fake up an alias so that we can consider loading skins based on alias
                    Guid alias = Guid.Empty;

                    if (m_linkBalias != Guid.Empty) {
                        if (m_linkBalias == Seeds.Instance.CurBalias) {
                            alias = m_linkAlias;
                        }
                    }

                    LoadControllerDLL(Seeds.Instance.CurSeed.Guid, alias);
                }
            }
            else {
                DriverVersion = tDevice.Version;

                // If the device changes, load the controller DLL associated with the device
                // This can also be an effect of the seed changing, which is good as
                // the actual device and the seed may not have the same Guid.
                // eg: a plugged in FSUIP4 or FST will have the same device name
                // 
                if (tDevice.Alias != m_defaultAlias) {
                    LoadControllerDLL(Seeds.Instance.CurSeed.Guid, tDevice.Alias);
                }

                m_defaultAlias = tDevice.Alias;
                m_defaultBalias = tDevice.Balias;
            }

            // Tell all interested parties that we have a new device
            EventsInstance.Events.DeviceChanged.Broadcast(new DeviceChangedArgs(tDevice));

            // We might hit a Garbage Collection during loadskin which kills the with no input device
            // Nobody knows why though, but it fixes some controllers
            GC.Collect();
        }

        /// <summary>
        /// In single-instance mode the one DLL is loaded once and later calls reuse it. Otherwise
        /// the DLL is looked up again on every call, while InitializeControllerDLL still skips the
        /// rebuild for an unchanged skin id.
        /// </summary>
        private bool LoadControllerDLL(Guid balias, Guid alias)
        {
            bool success = false;
            string filename = string.Empty;

            if (IsSingleInstanceDll) {
                // Don't reload the Controller DLL if we are showing the same Seed as the
                // last one we showed
                if (m_loadedControllerDll == null) {
                    m_loadedControllerDll = GetDeviceInterface(this.m_singleControllerDllFilename);
                    success = InitializeControllerDLL(m_loadedControllerDll, alias.ToString());


                    m_softwareVersion = GetFileVersion(this.m_singleControllerDllFilename);

                }
                else {
                    success = true;
                }
            }
            else {
                // Load the correct controller DLL
                // If the appropriate controller cannot be found, the device DLL will then try and load controller for the default skin
                m_loadedControllerDll = GetDeviceInterface(balias, out filename);
                m_softwareVersion = GetFileVersion(filename);
                success = InitializeControllerDLL(m_loadedControllerDll, alias.ToString());
            }

            if (success) {
                m_mainForm.ShowController(m_loadedControllerDll, alias);
            }
            else {
                PR("LoadControllerDLL: Failed to get ApplicationView for - " + balias + " - " + alias);
            }

            return success;
        }

        private bool InitializeControllerDLL(IProfileDevice device, string skinId)
        {
            bool success = false;


            // only refresh if the id changes
            if (Guid.Empty != new Guid(skinId))   // There should be an actual device present to get an sguid back from the id string
            {
                if (string.Compare(m_currentSkinId, skinId, true, CultureInfo.InvariantCulture) == 0)
                    return true;
            }

            if (device == null) {
                // A missing DLL interface is fatal: the window closes and false is returned.
                MessageBoxResult result = MessageBox.Show(
                    "The Smart Technology profile editor has failed to start correctly. The most common cause for this problem is missing files. Please check your installation."
                    , "Error"
                    , System.Windows.MessageBoxButton.OK
                    , System.Windows.MessageBoxImage.Hand
                    , MessageBoxResult.OK
                    , MessageBoxOptions.DefaultDesktopOnly);

                Close();

                return false;
            }

            IApplicationView av = null;

            try {
                av = device.ApplicationView(skinId);
            }
            catch (Exception ex) {
                PR("LoadControllerDLL: Failed to get ApplicationView for skinId - " + skinId);
                PR(ex.ToString());
            }

            if (av == null)
                return false;

            // remove the old stuff
            if (m_loadedApplicationView != null) {
                m_loadedApplicationView.Close_Clicked -= new EventHandler(Event_CloseButton_Clicked);
                m_loadedApplicationView.Maximize_Clicked -= new EventHandler(Event_MaximizeButton_Clicked);
                m_loadedApplicationView.Minimize_Clicked -= new EventHandler(Event_MinimizeButton_Clicked);
                m_loadedApplicationView.ContactUs_Clicked -= new ContactUsEventHandler(Event_ContactUs_Clicked);
                m_loadedApplicationView.DownloadProfiles_Clicked -= new DownloadProfilesEventHandler(Event_DownloadProfiles_Clicked);
                m_loadedApplicationView.DownloadSoftware_Clicked -= new DownloadSoftwareEventHandler(Event_DownloadSoftware_Clicked);
                m_loadedApplicationView.ViewManual_Clicked -= new ViewManualEventHandler(Event_ShowManual_Click);
                m_loadedApplicationView.ShowTips_Clicked -= new EventHandler(Event_ShowStartupTipsPage_Click);


                m_loadedApplicationView.ProgrammingVisible_Changed -= new EventHandler(Event_ProgrammingVisible_Changed);
                m_loadedApplicationView.Uninitialize();
            }

            // Make the loaded application view the current application view
            m_loadedApplicationView = av;

            if (m_loadedApplicationView != null) {
                ((IShowSeedList)m_loadedApplicationView).SeedList = m_seeds;

                // subscribe to close events
                m_loadedApplicationView.Close_Clicked += new EventHandler(Event_CloseButton_Clicked);
                m_loadedApplicationView.Maximize_Clicked += new EventHandler(Event_MaximizeButton_Clicked);
                m_loadedApplicationView.Minimize_Clicked += new EventHandler(Event_MinimizeButton_Clicked);
                m_loadedApplicationView.ContactUs_Clicked += new ContactUsEventHandler(Event_ContactUs_Clicked);
                m_loadedApplicationView.DownloadProfiles_Clicked += new DownloadProfilesEventHandler(Event_DownloadProfiles_Clicked);
                m_loadedApplicationView.DownloadSoftware_Clicked += new DownloadSoftwareEventHandler(Event_DownloadSoftware_Clicked);
                m_loadedApplicationView.ViewManual_Clicked += new ViewManualEventHandler(Event_ShowManual_Click);
                m_loadedApplicationView.ShowTips_Clicked += new EventHandler(Event_ShowStartupTipsPage_Click);

                m_loadedApplicationView.ProgrammingVisible_Changed += new EventHandler(Event_ProgrammingVisible_Changed);

                m_loadedApplicationView.Initialize(ProfileDoc.Instance.Profile.CurrentController, ProfileDoc.Instance.Profile.CurrentProfile);

                // The Method Panel is now part of the Application view
                if (m_mainForm != null && m_loadedApplicationView.ProfileEditor != null) {
                    // The form is moved into the new view's host; views are hidden during the
                    // move.
                    m_viewManager.ViewsVisible = false;
                    m_loadedApplicationView.ProfileEditor.Child = m_mainForm;
                }

                if (m_loadedApplicationView.WindowResizeable) {
                    WindowResizeable();
                }
                else {
                    WindowNotResizeable(
                        m_loadedApplicationView.WindowWidth
                        , m_loadedApplicationView.WindowHeight);
                }

                // The view replaces everything in LayoutRoot, including the error grids and the
                // original host.
                LayoutRoot.Children.Clear();
                LayoutRoot.Children.Add(m_loadedApplicationView as System.Windows.Controls.UserControl);

                success = true;
            }
            else {
                PR("LoadControllerDll: Failed to grab an application view");
            }
            UpdateDriverVersion();
            UpdateSoftwareVersion();

            // Releases the wait in OnApplyTemplate. This is reached on success and on a null-view
            // failure, but not on the earlier returns.
            m_waitForControllDllToLoad.Set();

            // Recorded even on failure, so a later call with the same non-empty id returns true at
            // once.
            m_currentSkinId = skinId;
            return success;
        }

        private void UpdateDriverVersion()
        {
            if (m_loadedApplicationView != null) {
                if (DriverVersion == null)
                    m_loadedApplicationView.DriverVersionString = Localize.DriverNotLoaded != null ? Localize.DriverNotLoaded : string.Empty; 
                else
                    m_loadedApplicationView.DriverVersionString = Localize.DriverVersion + " - " + DriverVersion.ToString();
            }
        }

        private void UpdateSoftwareVersion()
        {
            if (m_loadedApplicationView != null && m_softwareVersion != null) {
                //check for Localisation strings and default if not found
                m_loadedApplicationView.SoftwareVersionString = Localize.SoftwareVersion != null ? Localize.SoftwareVersion + " - " + m_softwareVersion.ToString()
                                                                                                 : m_loadedApplicationView.SoftwareVersionString;
            }
        }

        private void PopulateProductList()
        {
            // Ensure the list is up to date
            Seeds.Instance.LoadSeeds();
            Seeds items = Seeds.Instance;

            m_seeds = new List<Seed>();

            // Populate the list with current seeds (which DeviceSeed uses to build the list 
            // in the seeds popup)
            foreach (Seed seed in items) {
                m_seeds.Add(seed);
            }
        }
        #endregion

        #region WPF Event Handlers
        private void Event_SourceInitialized(object sender, EventArgs e)
        {
            // Needed for maximized window not covering taskbar
            MaximiseWindow.InstallWndProcHook();
        }

        private void Event_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (m_mainForm != null) {
                m_viewManager.ViewsVisible = this.IsVisible;
            }
        }

        private void Event_CloseButton_Clicked(object sender, EventArgs e)
        {
            this.Close();
        }

        private void Event_MinimizeButton_Clicked(object sender, EventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void Event_MaximizeButton_Clicked(object sender, EventArgs e)
        {
            switch(this.WindowState) {
                case WindowState.Normal:
                case WindowState.Minimized:
                    WindowState = WindowState.Maximized;
                    break;

                case WindowState.Maximized:
                    WindowState = WindowState.Normal;
                    break;
            }
        }

        private void Event_ProgrammingVisible_Changed(object sender, EventArgs e)
        {
            UIElement ve = sender as UIElement;
            if (ve != null) {
                m_viewManager.ViewsVisible = ve.IsVisible;
            }
            else {
                m_viewManager.ViewsVisible = true;
            }
        }
        #endregion

        #region SST Profile Editor Event Handlers
        private void Event_SeedChanged(SeedChangedArgs args)
        {
            // Reset the default aliases
            m_defaultAlias = Guid.Empty;
            m_defaultBalias = Guid.Empty;

            this.SetDevice(args.Seed, string.Empty);
        }

        private void Event_HidDevicePluggedIn(DeviceChangeEventArgs args)
        {
            SetDevice(Seeds.Instance.CurSeed, args.Device.LinkName);
        }

        private void Event_HidDeviceRemoved(DeviceChangeEventArgs args)
        {
            // A removal is ignored unless it is the connected device; when nothing is connected,
            // every removal is handled.
            if (!string.IsNullOrEmpty(m_connectedDevice)) {
                if (string.Compare(args.Device.LinkName, m_connectedDevice, true) != 0) {
                    return;
                }
            }

            this.FireDeviceChangedEvent(null);
            SetDevice(Seeds.Instance.CurSeed, null);
        }

        private void Event_LanguageChanged(NoArgs args)
        {
            ApplyLocalizationStrings();
        }

        private void Event_ProfileRenamed(ProfileRenamedEventArgs args)
        {
            // If the new filename is the startup profile. Docs/Filenames can't check
            // currently plugged in seed.
            Guid alias = Seeds.Instance.CurAlias;
            string startupProfile = string.Empty;

            // The startup profile follows the rename only if the old name was the startup profile
            // for the current alias.
            Zalvazo.Registry.GetStartupProfile(alias, ref startupProfile);

            // Change in case clash results in smart suggestion - Bz2806
            if (string.Compare(args.OldFilename, startupProfile, true, CultureInfo.InvariantCulture) == 0)
                Zalvazo.Registry.SetStartupProfile(alias, args.NewFilename);
        }
        private void Event_Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            CloseSplashScreen();

            // Window size and state are saved before the form is asked, so they are stored even if
            // the close is cancelled.
            WindowRestore.Save(this);

            EventsInstance.Events.EditorClosing.Broadcast(null);

            if (m_viewManager != null) {
                m_viewManager.SaveViewsStatus();
            }

            if (m_mainForm != null) {
                // The form may veto the close, for example over unsaved changes. The view is
                // uninitialized only once the close goes ahead.
                if (!m_mainForm.AskForClose()) {
                    e.Cancel = true;
                }
            }

            if (this.m_loadedApplicationView != null && !e.Cancel) {
                try {
                    this.m_loadedApplicationView.Uninitialize();
                }
                catch {
                }
            }
        }

        private void Event_ContactUs_Clicked(object sender, ContactUsArgs e)
        {
            Url.Launch(e.url, "http://www.devicemaker.example/uk/info/contact.htm");
        }

        private void Event_DownloadProfiles_Clicked(object sender, DownloadProfilesArgs e)
        {
            Url.Launch(e.url, "http://www.devicemaker.example/uk/down/profiles.htm");
        }

        private void Event_DownloadSoftware_Clicked(object sender, DownloadSoftwareArgs e)
        {
            Url.Launch(e.url, "http://www.devicemaker.example/uk/down/drivers.php");
        }

        private void Event_ShowManual_Click(object sender, ViewManualArgs e)
        {
            bool launchedManual = false;

            launchedManual = Url.Launch(e.url, e.htmlFile);

            // If the specific manual can't be opened, the localized manual under the manuals
            // folder is opened instead.
            if (!launchedManual) {
                // Alternative is to launch direcory of manuals
                string manuals = Folders.Manuals;
                string manualPath = manuals + Localize.Manual;

                Url.Launch(manualPath, null);
            }
        }

        private void Event_ShowStartupTipsPage_Click(object sender, EventArgs e)
        {
            StartupPage sp = new StartupPage();
            sp.Show();
        }
        #endregion

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        void Event_CloseButton_Clicked(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void PR(string message)
        {
            System.Diagnostics.Debug.Print(MainWindow.Identifyer + " " + message);
        }
    }
}
