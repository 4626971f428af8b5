/*
 * Builds the application window for this controller. ApplicationView creates the profile folder,
 * then the window with a battery indicator and four tabs (programming, settings, support, package
 * update), and wires the battery and update events. The window's ViewInitialized and
 * ViewUninitialized events register and unregister the language, device-change and HID-open
 * handlers and set up or tear down each tab's view. Those handlers use fields that ApplicationView
 * fills, so it must run first. On each device change UpdateDevice swaps the open TorontoDevice,
 * hands it to the settings and programming views, and starts software and driver update checks
 * whose results show or hide the update tab.
 */
using System;
using System.Linq;
using Zalvazo.Interfaces;
using Zalvazo.Devices;
using Zalvazo.Branding.Mainstream;
using Zalvazo.ProfileEvents;
using Zalvazo.CustomArgs;
using Zalvazo.DeviceSeeds;
using System.IO;
using Zalvazo.Helpers;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Reflection;
using Pr0fileEditorForms;
using Zalvazo.WPF_ControlLib;

namespace LYNX9
{
    public class Controller : IProfileDevice, IControllerDllContainsSeed
    {
        /// <summary>
        /// Vendor and product ids sent with both the software and the driver query in
        /// CheckForUpdates.
        /// </summary>
        const ushort DEVICE_VID = 0x0738;
        const ushort DEVICE_PID = 0x5267;
        /// <summary>
        /// Profile folder under the shared root. ApplicationView creates it if it is absent, and
        /// the programming view uses it as its profile root; the links file sits inside it.
        /// </summary>
        static readonly string ControllerProfileDirectory = string.Concat(Zalvazo.Folders.GalraZoRoot, "\\L.Y.N.X.9");        
        static readonly string ProfileLinksFilename = string.Concat(ControllerProfileDirectory, "\\ProgramLinks.xml");
        /// <summary>
        /// Package list queried by both update checks.
        /// </summary>
        static readonly string PackageUpdateUrl = "http://www.downloads.example/downloads/updates/Packages.txt";        

        /// <summary>
        /// Created with the controller, so it exists before the battery handlers queue work on its
        /// Dispatcher.
        /// </summary>
        BatteryChargeIndicator m_battery = new BatteryChargeIndicator();
        /// <summary>
        /// Currently held device. It is null when no seed is plugged in or opening failed;
        /// UpdateDevice is the only code that replaces it.
        /// </summary>
        TorontoDevice m_device;

        TabItem m_programmingTab;
        TabItem m_settingsTab;
        TabItem m_supportTab;
        TabItem m_updateTab;

        Programming m_programming;
        LYNX9_Programming m_lynxProgramming;
        Settings m_settings;
        Support m_support;
        PackageUpdate m_update;

        /// <summary>
        /// Last reported availability for each package type. Each UpdateInformation event refreshes
        /// only its own flag, and the update tab stays visible while either flag is true.
        /// </summary>
        bool m_driverUpdateFound;
        bool m_softwareUpdateFound;
        

        #region Public Methods

        public Controller()
        {

        }        

        /// <summary>
        /// Registers this controller's embedded seed resource with the shared seed list.
        /// </summary>
        public void InstallSeed()
        {
            Seeds.Instance.AddSeed(Properties.Resources.Seed);
        }

        public ReadOnlyCollection<IProfileView> Views()
        {
            return null;
        }

        public ReadOnlyCollection<IProfileView> Views(string skinId)
        {
            return null;
        }

        /// <summary>
        /// skinId is not used. The profile folder is created first because the programming view is
        /// pointed at it below.
        /// </summary>
        public IApplicationView ApplicationView(string skinId)
        {                                    
            CheckAndCreateControlerProfileDirectory();            
            
            // mainstream window
            Mainstream mainstream = new Mainstream();
            mainstream.ViewInitialized += Event_ViewInitialized;
            mainstream.ViewUninitialized += Event_ViewUninitialized;
            
            // battery indicator on the mainstream titlebar
            m_battery.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            // The indicator is pinned to the top right of the title bar, 14 units tall and 46
            // units in from the right edge. It shows zero until the first battery report arrives.
            m_battery.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            m_battery.Height = 14;
            m_battery.Margin = new System.Windows.Thickness(0, 5, 46, 0);
            m_battery.Value = 0;
            m_battery.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);             
            mainstream.AddUIElement(m_battery);

            // programming
            m_programmingTab = mainstream.AddPage(Mainstream.TabPosition.First);
            m_programming = new Programming ();            
            m_programming.SetTheProfileRootDirectory(ControllerProfileDirectory);
            m_programming.CommandEditor.EnableAdvancedEditor = true;
            m_lynxProgramming = new LYNX9_Programming();
            // The device-specific section and the generic programming view reference each other,
            // and the section also gets the window as its branding parent.
            m_lynxProgramming.ProgrammingParent = m_programming;
            m_lynxProgramming.BrandingParent = mainstream;
            m_programming.DeviceProgrammingSection = m_lynxProgramming;
            m_programming.DefaultProfile = Properties.Resources.Default;
            m_programming.ProfileLinksFilename = ProfileLinksFilename;            
            m_programmingTab.Content = m_programming;

            // settings
            m_settingsTab = mainstream.AddPage(Mainstream.TabPosition.Second);            
            m_settings = new Settings();            
            m_settingsTab.Content = m_settings;

            // subscribe to battery events
            Lynx9Interface.Instance.BatteryUpdate += Event_BatteryUpdate;
            Lynx9Interface.Instance.BatteryChargeIndicationUpdate += Event_BatteryChargeIndicationUpdate;

            // support
            m_supportTab = mainstream.AddPage(Mainstream.TabPosition.Third);            
            m_support = new Support ();
            m_supportTab.Content = m_support;

            // package update
            m_updateTab = mainstream.AddPage(Mainstream.TabPosition.Fourth);
            m_update = new PackageUpdate();
            m_updateTab.Content = m_update;
            // Stays hidden until Event_UpdateInformation reports an available software or driver
            // update.
            m_updateTab.Visibility = System.Windows.Visibility.Collapsed;
            m_update.UpdateInformation += Event_UpdateInformation;
            
            // Runs after all four tabs exist, because it sets the header of each one.
            ApplyLocalizationStrings();           
            
            return mainstream;
        }              

        /// <summary>
        /// Sets the tab headers from the current localized strings in upper case; it runs again on
        /// every language change.
        /// </summary>
        void ApplyLocalizationStrings()
        {
            m_programmingTab.Header = Localize.Programming.ToUpper();
            m_settingsTab.Header = Localize.Settings.ToUpper();
            m_supportTab.Header = Localize.Support.ToUpper();
            m_updateTab.Header = Localize.Update.ToUpper();
        }

        #endregion
        #region Private Methods
        
        void CheckAndCreateControlerProfileDirectory()
        {
            if (Directory.Exists(ControllerProfileDirectory) == false)
            {
                Directory.CreateDirectory(ControllerProfileDirectory);
            }
        }

        /// <summary>
        /// Compares a fresh handle with the held device by link name, ignoring case. Same link A:
        /// the fresh handle is closed and the views are not touched. Link B: A is closed, B is kept
        /// and the views get B. Opening throws: the field becomes null and the views get null. No
        /// seed plugged in: any held device is closed and the views get null, even when it was
        /// already null.
        /// </summary>
        void UpdateDevice()
        {
            bool deviceChanged = false;

            if (Seeds.Instance.CurSeedPluggedIn == true)
            {
                try
                {
                    // A handle is opened on every call, even when the same device is still
                    // present; in that case it serves only for the link-name comparison.
                    TorontoDevice device = new TorontoDevice(Seeds.Instance.PluggedInSeed.LinkName);

                    if (m_device == null)
                    {
                        m_device = device;
                        deviceChanged = true;
                    }
                    else if (string.Compare(m_device.LinkName, Seeds.Instance.PluggedInSeed.LinkName, true, System.Globalization.CultureInfo.InvariantCulture) != 0)
                    {
                        m_device.Close();
                        m_device = device;
                        deviceChanged = true;
                    }
                    else
                    {
                        // the same device is still plugged in: close the handle opened above
                        device.Close();
                    }
                }
                catch
                {
                    m_device = null;
                    deviceChanged = true;
                }

            }
            else
            {
                if (m_device != null)
                {
                    m_device.Close();
                }

                m_device = null;
                deviceChanged = true;
            }

            if (deviceChanged == true)
            {
                m_settings.Device = m_device;
                m_lynxProgramming.Device = m_device;
                m_programming.Device = m_device;

                // The checks repeat on every change because the driver version being compared
                // depends on which device is open.
                CheckForUpdates();
            }
        }

        void CheckForUpdates()
        {            
            Version v = Assembly.GetCallingAssembly().GetName().Version;

            // software update check
            m_update.CheckForUpdatedPackage(PackageUpdateUrl, DEVICE_VID, DEVICE_PID, v, PackageUpdate.PackageType.Software);

            // driver update check
            if (m_device != null)
            {
                VersionInfo vi = TorontoDevice.GetDriverVersion(m_device.LinkName);
                v = new Version(vi.ToString());
            }
            else
            {
                v = new Version(0, 0, 0, 0);
            }

            m_update.CheckForUpdatedPackage(PackageUpdateUrl, DEVICE_VID, DEVICE_PID, v, PackageUpdate.PackageType.Driver);
        }

        #endregion
        #region Event Callbacks

        /// <summary>
        /// The shared event subscriptions are made here rather than in ApplicationView, so they
        /// last only as long as the view does.
        /// </summary>
        void Event_ViewInitialized(object sender, EventArgs e)
        {
            // subscribe to the events
            EventsInstance.Events.LanguageChanged.Register(Event_LanguagedChanged);
            EventsInstance.Events.DeviceChanged.Register(Event_DeviceChanged);
            EventsInstance.Events.HidDeviceOpened.Register(Event_HidDeviceOpened);

            // initialize the views
            m_programming.Initialize();
            m_lynxProgramming.Initialize();
            m_settings.Initialize();
            m_support.Initialize();            
            m_update.Initialize();
        }

        /// <summary>
        /// Mirrors Event_ViewInitialized so that no shared event keeps calling into views that have
        /// been torn down.
        /// </summary>
        void Event_ViewUninitialized(object sender, EventArgs e)
        {                      
            // unsubscribe to the events
            EventsInstance.Events.LanguageChanged.Unregister(Event_LanguagedChanged);
            EventsInstance.Events.DeviceChanged.Unregister(Event_DeviceChanged);
            EventsInstance.Events.HidDeviceOpened.Unregister(Event_HidDeviceOpened);

            // uninitialize the views
            m_programming.Uninitialize();
            m_lynxProgramming.Uninitialize();
            m_settings.Uninitialize();
            m_support.Uninitialize();
            m_update.Uninitialize();                        
        }

        void Event_LanguagedChanged(NoArgs args)
        {
            ApplyLocalizationStrings();
            m_settings.ApplyLocalizationStrings();
            m_lynxProgramming.ApplyLocalizationStrings();            
            m_support.ApplyLocalizationStrings();
            m_update.ApplyLocalizationStrings();
        }

        void Event_HidDeviceOpened(HidDeviceOpenedArgs args)
        {
            // hide the anti-jitter from the HID device
            args.HidDevice.AntiJitterActivated = false;
        }

        void Event_DeviceChanged(DeviceChangedArgs args)
        {
            // Every device change, whether a plug or an unplug, goes through UpdateDevice.
            UpdateDevice();
        }
        
        void Event_BatteryUpdate(object sender, EventArgs e)
        {
            // Battery events arrive from the battery polling thread. BeginInvoke leaves that thread
            // free, as Lynx9Interface joins it on the UI thread when the device changes.
            m_battery.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                // Reads the latest level when the queued call runs, so several queued calls may
                // all show the same value.
                m_battery.Value = Lynx9Interface.Instance.BatteryLevel;
            }));
        }

        void Event_BatteryChargeIndicationUpdate(object sender, EventArgs e)
        {
            // Invoke blocks the raising thread until the UI thread has applied the charging flag.
            m_battery.Dispatcher.Invoke(new System.Action(() =>
            {
                 m_battery.IsCharging = Lynx9Interface.Instance.IsBatteryCharging;
            }));
        }

        /// <summary>
        /// Stores the flag for the reported type, then shows the tab if either flag is set. For
        /// example, software reports true and then driver reports false: the tab stays visible
        /// because the software flag is still true. Any other package type changes no flag but
        /// still re-evaluates visibility.
        /// </summary>
        void Event_UpdateInformation(object sender, UpdateInformationEventArgs e)
        {
            switch (e.PackageType)
            {
                case PackageUpdate.PackageType.Software:
                    m_softwareUpdateFound = e.UpdateAvaiable;
                    break;
                case PackageUpdate.PackageType.Driver:
                    m_driverUpdateFound = e.UpdateAvaiable;
                    break;
            }

            if ((m_driverUpdateFound == true) || (m_softwareUpdateFound == true))
            {
                m_updateTab.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                m_updateTab.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        #endregion
    }
}
