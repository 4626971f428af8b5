/*
 * Builds a page of five hyperlinks stacked top to bottom, each marked by a Tag string. Their text
 * and tooltips come from Localize. They are filled in once by the constructor and can be filled in
 * again by calling ApplyLocalizationStrings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Pr0fileEditorForms;

namespace Zalvazo.WPF_ControlLib
{
    /// <summary>
    /// The support page: links to contact, downloads, profiles, the manual and tips. Each link
    /// carries its kind in Tag; the skin around the page raises the matching event.
    /// </summary>
    public class Support : UserControl
    {
        /// <summary>
        /// The Tag strings are all that tell the five links apart; this class never reads them
        /// itself.
        /// </summary>
        private readonly Hyperlink m_contact = new Hyperlink() { Tag = "ContactUs" };
        private readonly Hyperlink m_download = new Hyperlink() { Tag = "DownloadSoftware" };
        private readonly Hyperlink m_profiles = new Hyperlink() { Tag = "DownloadProfiles" };
        private readonly Hyperlink m_manual = new Hyperlink() { Tag = "Manual" };
        private readonly Hyperlink m_tips = new Hyperlink() { Tag = "Tips" };

        public Support()
        {
            StackPanel panel = new StackPanel() { Margin = new Thickness(12) };
            // The array order sets the order on the page; each Hyperlink needs its own TextBlock,
            // since a Hyperlink is an inline and must sit inside text.
            foreach (Hyperlink link in new Hyperlink[] { m_contact, m_download, m_profiles, m_manual, m_tips })
                panel.Children.Add(new TextBlock(link) { Margin = new Thickness(0, 4, 0, 4) });
            Content = panel;

            // Runs here so the links have text before the page is first shown.
            ApplyLocalizationStrings();
        }

        public void Initialize()
        {
        }

        public void Uninitialize()
        {
        }

        public void ApplyLocalizationStrings()
        {
            SetLink(m_contact, Localize.Support_Contact_Link, Localize.Support_Contact_Link_Tip);
            SetLink(m_download, Localize.Support_Download_Link, Localize.Support_Download_Link_Tip);
            SetLink(m_profiles, Localize.Support_Profile_Link, Localize.Support_Profile_Link_Tip);
            SetLink(m_manual, Localize.Support_Manual_Link, Localize.Support_Manual_Link_Tip);
            SetLink(m_tips, Localize.Support_Tips_Link, Localize.Support_Tips_Link_Tip);
        }

        private static void SetLink(Hyperlink link, string text, string tip)
        {
            // Clearing first lets a later call replace the text; without it a second call would
            // show the old and new runs side by side.
            link.Inlines.Clear();
            link.Inlines.Add(new Run(text));
            link.ToolTip = tip;
        }
    }
}
