/*
 * Hosts the three programming pages and connects their command sections to the application.
 * Initialize gathers the sections from all pages into one array, hands it to BrandingParent, then
 * initializes each section and the second page. BrandingParent must therefore be set before
 * Initialize, and Uninitialize walks the same array, so Initialize must run first. Apply and Reset
 * are forwarded to ProgrammingParent, Apply is enabled only while a device is set, and the page
 * pips each start one storyboard.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Zalvazo.ProfileEvents;
using Zalvazo.Branding.Mainstream;
using Zalvazo.WPF_ControlLib;
using Zalvazo.ProfileControl;
using Zalvazo.Devices;
using System.Windows.Media.Animation;
using Zalvazo.CustomArgs;

namespace LYNX9
{
    /// <summary>
    /// The programming screen for the LYNX
    /// </summary>
    public partial class LYNX9_Programming : UserControl
    {
        /// <summary>
        /// Holds every command section across the three pages: 10 from page one (eight numbered
        /// plus back and start), 12 from page two and 8 from page three, 30 in all. It stays null
        /// until Initialize runs.
        /// </summary>
        private CommandSection[] m_sectionList;
        private TorontoDevice m_device = null;

        public LYNX9_Programming()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets the device to this page
        /// </summary>
        public TorontoDevice Device
        {
            // The property is write-only, and storing a device also refreshes the Apply button, so
            // setting null disables Apply again.
            set
            {
                m_device = value;
                UpdateApplyStatus();
            }
        }

        /// <summary>
        /// Gets/Sets the Programming parent
        /// </summary>
        public Programming ProgrammingParent { private get; set; }
        /// <summary>
        /// Gets/Sets the Branding parent
        /// </summary>
        public Mainstream BrandingParent { get; set; }

        /// <summary>
        /// Initializes this user control
        /// </summary>
        public void Initialize()
        {
            m_sectionList = new CommandSection[]{
                w_page1.w_1, w_page1.w_2, w_page1.w_3, w_page1.w_4,
                w_page1.w_5, w_page1.w_6, w_page1.w_7, 
                w_page1.w_8, w_page1.w_back, w_page1.w_start, 
                w_page2.w_1, w_page2.w_2, w_page2.w_3, w_page2.w_4, 
                w_page2.w_5, w_page2.w_6, w_page2.w_7,
                w_page2.w_8, w_page2.w_9, w_page2.w_10, w_page2.w_11, w_page2.w_12,
                w_page3.w_1, w_page3.w_2, w_page3.w_3, w_page3.w_4, 
                w_page3.w_5, w_page3.w_6, w_page3.w_7, w_page3.w_8
            };
            ApplyLocalizationStrings();
            UpdateApplyStatus();

            // Branding setup receives the whole list before any section's own Initialize runs.
            BrandingParent.SetupCommandSection(m_sectionList);

            // Setup all command sections
            foreach (CommandSection section in m_sectionList)
            {
                section.Initialize();
                // The backgrounds are cleared after each section's Initialize, so these null
                // values are what remains even if Initialize assigns one.
                section.ComamandIcon_Background = null;
                section.CommandReceiver_Background = null;
            }

            w_page2.Initialize();
        }

        /// <summary>
        /// Unitializes this user control
        /// </summary>
        public void Uninitialize()
        {
            foreach (CommandSection section in m_sectionList)
            {
                section.Uninitialize();
            }

            w_page2.Uninitialize();
        }

        public void ApplyLocalizationStrings()
        {
            w_apply.Content = Pr0fileEditorForms.Localize.Apply.ToUpper();
            w_reset.Content = Pr0fileEditorForms.Localize.Reset.ToUpper();

            w_page2.ApplyLocalizationStrings();
        }

        // Enables/Disable the apply button depending on the device
        private void UpdateApplyStatus()
        {
            // With no device there is nothing to apply to, so the button stays disabled until the
            // Device setter supplies one.
            if (m_device == null)
            {
                w_apply.IsEnabled = false;
                return;
            }

            w_apply.IsEnabled = true;
        }

        private void Event_Apply_Click(object sender, RoutedEventArgs e)
        {
            // Both buttons do nothing until ProgrammingParent is assigned; its getter is private,
            // so only this control reads it.
            if (ProgrammingParent == null)
                return;
            ProgrammingParent.Apply();
        }

        private void Event_Reset_Click(object sender, RoutedEventArgs e)
        {
            if (ProgrammingParent == null)
                return;
            ProgrammingParent.Reset();
        }

        private void Event_PageChanged_Event(object sender, PagePipSelectedEventArgs e)
        {
            // Ignores pip changes raised before WPF marks the control as initialized, for example
            // while its XAML is still loading.
            if (!this.IsInitialized)
                return;

            // Pips 1 to 3 each start the matching ShowPageN storyboard from the control's
            // resources, and any other selection is ignored.
            switch (w_pagePips.Selected)
            {
                case 1:
                    {
                        Storyboard sb = this.FindResource("ShowPage1") as Storyboard;
                        sb.Begin();
                        break;
                    }
                case 2:
                    {
                        Storyboard sb = this.FindResource("ShowPage2") as Storyboard;
                        sb.Begin();
                        break;
                    }
                case 3:
                    {
                        Storyboard sb = this.FindResource("ShowPage3") as Storyboard;
                        sb.Begin();
                        break;
                    }
                default:
                    break;
            }
        }
    }
}
