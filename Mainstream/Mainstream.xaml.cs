using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Pr0fileEditorForms;
using Zalvazo.Common.NodeTree;
using Zalvazo.CustomArgs;
using Zalvazo.DeviceSeeds;
using Zalvazo.Interfaces;
using Zalvazo.ProfileControl;
using Zalvazo.ProfileEvents;
using SD = Zalvazo.Common.NodeTree.Schema.SD;

namespace Zalvazo.Branding.Mainstream
{
    /// <summary>
    /// The skin's application view: title bar, the editor's tool strip, the pages a plug-in adds
    /// as tabs, and the links and versions at the bottom.
    /// </summary>
    public partial class Mainstream : UserControl, IApplicationView, IShowSeedList
    {
        public enum TabPosition
        {
            First,
            Second,
            Third,
            Fourth
        }

        private readonly TabItem[] m_pages = new TabItem[4];
        private bool m_settingSeed;

        public Mainstream()
        {
            InitializeComponent();

            // Every link in the view, those on the pages included, ends up here.
            AddHandler(Hyperlink.ClickEvent, new RoutedEventHandler(Event_Link_Click));
            ApplyLocalizationStrings();
        }

        public event EventHandler Close_Clicked;
        public event EventHandler Maximize_Clicked;
        public event EventHandler Minimize_Clicked;
        public event ContactUsEventHandler ContactUs_Clicked;
        public event DownloadProfilesEventHandler DownloadProfiles_Clicked;
        public event DownloadSoftwareEventHandler DownloadSoftware_Clicked;
        public event ViewManualEventHandler ViewManual_Clicked;
        public event EventHandler ShowTips_Clicked;
        public event EventHandler ProgrammingVisible_Changed;

        public event EventHandler ViewInitialized;
        public event EventHandler ViewUninitialized;

        public System.Windows.Forms.Integration.WindowsFormsHost ProfileEditor
        {
            get { return w_profileEditor; }
        }

        public bool WindowResizeable
        {
            get { return false; }
        }

        public int WindowWidth
        {
            get { return (int)Width; }
        }

        public int WindowHeight
        {
            get { return (int)Height; }
        }

        public string DriverVersionString
        {
            set { w_driverVersion.Text = value; }
        }

        public string SoftwareVersionString
        {
            get { return w_softwareVersion.Text; }
            set { w_softwareVersion.Text = value; }
        }

        /// <summary>
        /// The seeds to pick from; the picker shows only with more than one.
        /// </summary>
        public List<Seed> SeedList
        {
            set
            {
                List<string> names = new List<string>();
                if (value != null)
                {
                    foreach (Seed seed in value)
                        names.Add(SeedName(seed));
                }

                m_settingSeed = true;
                w_seedList.ItemsSource = names;
                w_seedList.SelectedIndex = value == null ? -1 : value.IndexOf(Seeds.Instance.CurSeed);
                m_settingSeed = false;
                w_seedList.Visibility = value != null && value.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public void Initialize(SD.Controller controller, SD.Profile profile)
        {
            EventsInstance.Events.LanguageChanged.Register(Event_LanguageChanged);

            if (ViewInitialized != null)
                ViewInitialized(this, EventArgs.Empty);
        }

        public void Uninitialize()
        {
            EventsInstance.Events.LanguageChanged.Unregister(Event_LanguageChanged);

            if (ViewUninitialized != null)
                ViewUninitialized(this, EventArgs.Empty);
        }

        /// <summary>
        /// Adds an element on top of the title bar.
        /// </summary>
        public void AddUIElement(UIElement element)
        {
            w_titleBar.Children.Add(element);
        }

        /// <summary>
        /// The tab at that position, made and placed in position order.
        /// </summary>
        public TabItem AddPage(TabPosition position)
        {
            int index = 0;
            for (int i = 0; i < (int)position; i++)
            {
                if (m_pages[i] != null)
                    index++;
            }

            TabItem page = new TabItem();
            m_pages[(int)position] = page;
            w_tabs.Items.Insert(index, page);
            return page;
        }

        /// <summary>
        /// Section i programs the controller's control i (in control list order).
        /// </summary>
        public void SetupCommandSection(CommandSection[] sections)
        {
            List<SD.NodeControl> controls = new List<SD.NodeControl>();
            SD.Controller controller = ProfileParts.Instance.Controller;
            Base controlList = controller == null ? null : controller.FindChildRecursive(SD.ControlList.StaticTag);
            if (controlList != null)
            {
                foreach (Base child in controlList)
                {
                    SD.NodeControl control = child as SD.NodeControl;
                    if (control != null)
                        controls.Add(control);
                }
            }

            for (int i = 0; i < sections.Length; i++)
                sections[i].TemplateControl = i < controls.Count ? controls[i] : null;
        }

        private void ApplyLocalizationStrings()
        {
            w_title.Text = Localize.ProfileEditor;
            SetLinkText(w_contactUs, Localize.ContactUs);
            SetLinkText(w_downloadProfiles, Localize.DownloadProfiles);
            SetLinkText(w_downloadSoftware, Localize.DownloadDriversAndSoftware);
            SetLinkText(w_manual, Localize.ToolStrip_Manual);
            SetLinkText(w_tips, Localize.ToolStrip_ShowTips);
        }

        /// <summary>
        /// "Group (Member, Member)", as the product is named in print.
        /// </summary>
        private static string SeedName(Seed seed)
        {
            List<string> members = new List<string>();
            foreach (Base child in seed.Controller)
            {
                SD.Member member = child as SD.Member;
                if (member != null)
                    members.Add(member.Name);
            }
            return seed.Controller.Group + " (" + string.Join(", ", members) + ")";
        }

        private static void SetLinkText(Hyperlink link, string text)
        {
            link.Inlines.Clear();
            link.Inlines.Add(new Run(text));
        }

        #region Event Handlers

        private void Event_LanguageChanged(NoArgs args)
        {
            ApplyLocalizationStrings();
        }

        private void Event_Link_Click(object sender, RoutedEventArgs e)
        {
            Hyperlink link = e.OriginalSource as Hyperlink;
            if (link == null)
                return;

            string url = link.NavigateUri == null ? string.Empty : link.NavigateUri.ToString();
            switch (link.Tag as string)
            {
                case "ContactUs":
                    if (ContactUs_Clicked != null)
                        ContactUs_Clicked(this, new ContactUsArgs(url));
                    break;
                case "DownloadProfiles":
                    if (DownloadProfiles_Clicked != null)
                        DownloadProfiles_Clicked(this, new DownloadProfilesArgs(url));
                    break;
                case "DownloadSoftware":
                    if (DownloadSoftware_Clicked != null)
                        DownloadSoftware_Clicked(this, new DownloadSoftwareArgs(url));
                    break;
                case "Manual":
                    if (ViewManual_Clicked != null)
                        ViewManual_Clicked(this, new ViewManualArgs(url, string.Empty));
                    break;
                case "Tips":
                    if (ShowTips_Clicked != null)
                        ShowTips_Clicked(this, EventArgs.Empty);
                    break;
            }
        }

        private void Event_Close_Click(object sender, RoutedEventArgs e)
        {
            if (Close_Clicked != null)
                Close_Clicked(this, EventArgs.Empty);
        }

        private void Event_Maximize_Click(object sender, RoutedEventArgs e)
        {
            if (Maximize_Clicked != null)
                Maximize_Clicked(this, EventArgs.Empty);
        }

        private void Event_Minimize_Click(object sender, RoutedEventArgs e)
        {
            if (Minimize_Clicked != null)
                Minimize_Clicked(this, EventArgs.Empty);
        }

        private void Event_SeedList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_settingSeed == false && w_seedList.SelectedIndex >= 0)
                Seeds.Instance.CurIndex = w_seedList.SelectedIndex;
        }

        /// <summary>
        /// The editor shows with the first page (programming).
        /// </summary>
        private void Event_Tabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.OriginalSource != w_tabs)
                return;

            w_profileEditor.Visibility = w_tabs.SelectedItem == m_pages[(int)TabPosition.First] ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Event_ProfileEditor_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (w_profileEditor.IsVisible)
                EventsInstance.Events.ToolStripVisible.Broadcast(new ToolStripVisibleArgs(true));

            if (ProgrammingVisible_Changed != null)
                ProgrammingVisible_Changed(w_profileEditor, EventArgs.Empty);
        }

        #endregion
    }
}
