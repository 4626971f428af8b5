using System.IO;
using System.Windows;
using System.Windows.Controls;
using Zalvazo.CustomArgs;
using Zalvazo.Devices;
using Zalvazo.ProfileEditorControl;
using Zalvazo.ProfileEvents;

namespace Zalvazo.WPF_ControlLib
{
    /// <summary>
    /// The programming page: the command editor beside the device's own programming section.
    /// Apply writes the edited profile to the device; Reset reloads the profile the device has
    /// (or the default profile).
    /// </summary>
    public class Programming : UserControl
    {
        private const string DEFAULT_PROFILE_FILENAME = "Default.pr0";

        private readonly CommandEditor m_commandEditor = new CommandEditor();
        private readonly ContentControl m_deviceProgrammingSection = new ContentControl();
        private string m_profileRootDirectory = string.Empty;
        private TorontoDevice m_device;

        public Programming()
        {
            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(200) });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.Children.Add(m_commandEditor);
            Grid.SetColumn(m_deviceProgrammingSection, 1);
            grid.Children.Add(m_deviceProgrammingSection);
            Content = grid;
        }

        public CommandEditor CommandEditor
        {
            get { return m_commandEditor; }
        }

        public UIElement DeviceProgrammingSection
        {
            set { m_deviceProgrammingSection.Content = value; }
        }

        /// <summary>
        /// The built-in profile (profile XML), used by Reset when the device has none.
        /// </summary>
        public string DefaultProfile { private get; set; }

        /// <summary>
        /// The file that links programs to profiles. Kept for the device's pages; nothing here
        /// reads it.
        /// </summary>
        public string ProfileLinksFilename { get; set; }

        public TorontoDevice Device
        {
            set { m_device = value; }
        }

        /// <summary>
        /// The folder the profile dialogs start in, which also holds the default profile file.
        /// </summary>
        public void SetTheProfileRootDirectory(string directory)
        {
            m_profileRootDirectory = directory;
            ProfileDoc.Instance.Profile.SetInitialDirectory(directory);
        }

        public void Initialize()
        {
            EventsInstance.Events.NewProfileData.Register(Event_NewProfileData);
            EventsInstance.Events.ControlDataChange.Register(Event_ControlDataChange);
            m_commandEditor.Refresh();
        }

        public void Uninitialize()
        {
            EventsInstance.Events.NewProfileData.Unregister(Event_NewProfileData);
            EventsInstance.Events.ControlDataChange.Unregister(Event_ControlDataChange);
        }

        /// <summary>
        /// Saves the profile and gives it to the device (the editor's Pr0file command).
        /// </summary>
        public void Apply()
        {
            EventsInstance.Events.Command_ActivateProfile.Broadcast(new NoArgs());
        }

        /// <summary>
        /// Drops the edits: reopens the device's profile file, or the default profile.
        /// </summary>
        public void Reset()
        {
            string path = m_device == null ? null : m_device.Profile;
            if (string.IsNullOrEmpty(path) || System.IO.File.Exists(path) == false)
            {
                if (string.IsNullOrEmpty(DefaultProfile))
                    return;

                path = Path.Combine(m_profileRootDirectory, DEFAULT_PROFILE_FILENAME);
                System.IO.File.WriteAllText(path, DefaultProfile);
            }

            if (ProfileDoc.Instance.Profile.Doc.File.Open(path))
                ProfileDoc.Instance.Profile.OnNewDoc();
        }

        private void Event_NewProfileData(NewProfileDataArgs args)
        {
            m_commandEditor.Refresh();
        }

        private void Event_ControlDataChange(ControlDataChangeArgs args)
        {
            if (args.Data is Zalvazo.Common.NodeTree.Schema.SD.Command)
                m_commandEditor.Refresh();
        }
    }
}
