using System;
using System.Drawing;
using System.Windows.Forms;
using Zalvazo;
using Zalvazo.CustomArgs;
using Zalvazo.DeviceSeeds;
using Zalvazo.Devices;
using Zalvazo.Interfaces;
using Zalvazo.ProfileEditorControl;
using Zalvazo.ProfileEvents;

namespace EditorHost
{
    /// <summary>
    /// Does for the editor control what the program's WPF window does (MainWindow's
    /// ProfileEditor_Initialized and its device handlers), without WPF, so the editor runs under
    /// Mono. A .pr0 named on the command line is opened by the editor itself at load.
    /// </summary>
    class EditorHostForm : Form
    {
        private MainForm m_mainForm;
        private string m_connectedDevice = string.Empty;

        [STAThread]
        static void Main()
        {
            Application.Run(new EditorHostForm());
        }

        EditorHostForm()
        {
            Text = "EditorHost";
            ClientSize = new Size(800, 300);

            IProfileEvents events = EventsInstance.Events;
            events.SeedChanged.Register(Event_SeedChanged);
            events.HidDevicePluggedIn.Register(Event_HidDevicePluggedIn);
            events.HidDeviceRemoved.Register(Event_HidDeviceRemoved);

            m_mainForm = new MainForm();
            m_mainForm.Dock = DockStyle.Fill;
            m_mainForm.Font = SystemFonts.DefaultFont;
            Controls.Add(m_mainForm);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // The editor loads first (its OnLoad), then the seeds are loaded and the initial seed picked.
            m_mainForm.CreateControl();

            ProfileDoc.Instance.Profile.SetInitialDirectory(Folders.Profile);
            Seeds.Instance.LoadSeeds();
            if (!Seeds.Instance.SetInitialSeed())
                Seeds.Instance.CurIndex = 0;

            SmartTechnology.ConnectedDevicesManager.Instance.Manager.Start();

            m_mainForm.Show();
            EventsInstance.Events.ToolStripVisible.Broadcast(new ToolStripVisibleArgs(true));
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            m_mainForm.ActiveHidControlInput();
        }

        protected override void OnDeactivate(EventArgs e)
        {
            base.OnDeactivate(e);
            m_mainForm.DeactivateHidControlInput();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (!m_mainForm.AskForClose())
                e.Cancel = true;
            base.OnFormClosing(e);
        }

        void Event_SeedChanged(SeedChangedArgs args)
        {
            SetDevice();
        }

        void Event_HidDevicePluggedIn(DeviceChangeEventArgs args)
        {
            SetDevice();
        }

        void Event_HidDeviceRemoved(DeviceChangeEventArgs args)
        {
            // Only the removal of the editor's device matters.
            if (!string.IsNullOrEmpty(m_connectedDevice) && string.Compare(args.Device.LinkName, m_connectedDevice, true) != 0)
                return;
            SetDevice();
        }

        /// <summary>
        /// The first plugged-in device of the current seed's product is the editor's device; no
        /// device is always told, a device only when it is another one.
        /// </summary>
        void SetDevice()
        {
            Seed seed = Seeds.Instance.CurSeed;
            Device device = seed == null ? null : Seeds.Instance.FindPluggedInDeviceWithBalias(seed.Guid);

            if (device == null || string.Compare(device.LinkName, m_connectedDevice, true) != 0)
            {
                m_connectedDevice = device == null ? string.Empty : device.LinkName;
                TorontoDevice torontoDevice = device == null ? null : new TorontoDevice(device.LinkName);
                EventsInstance.Events.DeviceChanged.Broadcast(new DeviceChangedArgs(torontoDevice));
            }
        }
    }
}
