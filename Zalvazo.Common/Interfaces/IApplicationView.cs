using System;
using System.Collections.Generic;
using Zalvazo.CustomArgs;
using Zalvazo.DeviceSeeds;
using SD = Zalvazo.Common.NodeTree.Schema.SD;

namespace Zalvazo.Interfaces
{
    /// <summary>
    /// The WPF skin that fills the program's window; the implementer is a UserControl that also
    /// implements IShowSeedList.
    /// </summary>
    public interface IApplicationView
    {
        event EventHandler Close_Clicked;
        event EventHandler Maximize_Clicked;
        event EventHandler Minimize_Clicked;
        event ContactUsEventHandler ContactUs_Clicked;
        event DownloadProfilesEventHandler DownloadProfiles_Clicked;
        event DownloadSoftwareEventHandler DownloadSoftware_Clicked;
        event ViewManualEventHandler ViewManual_Clicked;
        event EventHandler ShowTips_Clicked;

        /// <summary>
        /// The sender is the UIElement whose IsVisible tells whether programming is shown.
        /// </summary>
        event EventHandler ProgrammingVisible_Changed;

        /// <summary>
        /// The host for the WinForms editor; may be null.
        /// </summary>
        System.Windows.Forms.Integration.WindowsFormsHost ProfileEditor { get; }

        bool WindowResizeable { get; }
        int WindowWidth { get; }
        int WindowHeight { get; }
        string DriverVersionString { set; }
        string SoftwareVersionString { get; set; }

        void Initialize(SD.Controller controller, SD.Profile profile);
        void Uninitialize();
    }

    public interface IShowSeedList
    {
        /// <summary>
        /// The seeds for the seed picker; may be null.
        /// </summary>
        List<Seed> SeedList { set; }
    }
}
