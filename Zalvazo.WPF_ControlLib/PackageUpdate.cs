/*
 * Checks a downloaded package list for a newer software or driver package matching a device's
 * vendor and product ids, then shows the result as plain text or as a download link.
 * CheckForUpdatedPackage downloads asynchronously and picks the update url with FindUpdate. On the
 * dispatcher it then stores that url for the package type, redraws both status texts and raises
 * UpdateInformation. ApplyLocalizationStrings rebuilds both texts from the stored urls, so calling
 * it again re-renders them in the current language.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Pr0fileEditorForms;

namespace Zalvazo.WPF_ControlLib
{
    public class UpdateInformationEventArgs : EventArgs
    {
        public UpdateInformationEventArgs(PackageUpdate.PackageType packageType, bool updateAvaiable)
        {
            PackageType = packageType;
            UpdateAvaiable = updateAvaiable;
        }

        public PackageUpdate.PackageType PackageType { get; private set; }
        public bool UpdateAvaiable { get; private set; }
    }

    /// <summary>
    /// The update page. The packages list is text, one package a line:
    /// "vid pid type version url" (vid and pid in hex, type Software or Driver); lines starting
    /// with # are comments.
    /// </summary>
    public class PackageUpdate : UserControl
    {
        public enum PackageType
        {
            Software,
            Driver
        }

        private readonly TextBlock m_software = new TextBlock();
        private readonly TextBlock m_driver = new TextBlock();
        /// <summary>
        /// The array is indexed by (int)PackageType: Software is 0 and Driver is 1. Null means no
        /// update, which is also the state before any check.
        /// </summary>
        private readonly string[] m_updateUrls = new string[2];

        public PackageUpdate()
        {
            StackPanel panel = new StackPanel() { Margin = new Thickness(12) };
            panel.Children.Add(m_software);
            panel.Children.Add(m_driver);
            Content = panel;
        }

        public event EventHandler<UpdateInformationEventArgs> UpdateInformation;

        public void Initialize()
        {
        }

        public void Uninitialize()
        {
        }

        public void ApplyLocalizationStrings()
        {
            ShowState(m_software, m_updateUrls[(int)PackageType.Software], Localize.SoftwareUpdateAvailable, Localize.YourSoftwareIsUpToDate);
            ShowState(m_driver, m_updateUrls[(int)PackageType.Driver], Localize.DriverUpdateAvailable, Localize.YourDriverIsUpToDate);
        }

        /// <summary>
        /// Reads the packages list in the background and raises UpdateInformation on this
        /// control's thread. A list that can't be read means no update.
        /// </summary>
        public void CheckForUpdatedPackage(string url, ushort vid, ushort pid, Version current, PackageType type)
        {
            // Each call makes its own WebClient and disposes it in its completion handler, so
            // overlapping checks for the two types never share a client.
            WebClient client = new WebClient();
            client.DownloadStringCompleted += (sender, e) =>
            {
                // A failed or cancelled download counts as no update, and e.Result is read only
                // when neither happened.
                string updateUrl = e.Error == null && e.Cancelled == false ? FindUpdate(e.Result, vid, pid, current, type) : null;
                client.Dispose();
                // The field update, the text changes and the event all run through the control's
                // Dispatcher, which owns the TextBlocks.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    m_updateUrls[(int)type] = updateUrl;
                    ApplyLocalizationStrings();
                    if (UpdateInformation != null)
                        UpdateInformation(this, new UpdateInformationEventArgs(type, updateUrl != null));
                }));
            };
            client.DownloadStringAsync(new Uri(url));
        }

        /// <summary>
        /// The url of a listed package for vid/pid/type newer than current, or null.
        /// </summary>
        private static string FindUpdate(string packages, ushort vid, ushort pid, Version current, PackageType type)
        {
            using (StringReader reader = new StringReader(packages))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Splitting on null separators with RemoveEmptyEntries splits on any
                    // whitespace and drops repeats, so columns may be aligned with several spaces
                    // or tabs. Fields after the fifth are ignored.
                    string[] fields = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    ushort lineVid, linePid;
                    Version version;
                    // Malformed lines are skipped rather than failing the whole check. HexNumber
                    // accepts digits such as 1A2B but not a 0x prefix.
                    if (fields.Length < 5 || fields[0].StartsWith("#")
                        || !ushort.TryParse(fields[0], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out lineVid)
                        || !ushort.TryParse(fields[1], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out linePid)
                        || !Version.TryParse(fields[3], out version))
                        continue;

                    // The first matching line wins even if a later line lists a newer version.
                    // Versions compare numerically, so 1.10 is newer than 1.2, and an equal
                    // version is not an update.
                    if (lineVid == vid && linePid == pid && string.Equals(fields[2], type.ToString(), StringComparison.OrdinalIgnoreCase) && version > current)
                        return fields[4];
                }
            }
            return null;
        }

        /// <summary>
        /// The state text; an available update is a download link (handled by the skin).
        /// </summary>
        private static void ShowState(TextBlock text, string updateUrl, string available, string upToDate)
        {
            text.Inlines.Clear();
            if (updateUrl == null)
            {
                text.Inlines.Add(new Run(upToDate));
                return;
            }

            Uri uri;
            // Software and driver links carry the same Tag. A url that is not absolute still shows
            // the link, just without a NavigateUri.
            Hyperlink link = new Hyperlink(new Run(available)) { Tag = "DownloadSoftware" };
            if (Uri.TryCreate(updateUrl, UriKind.Absolute, out uri))
                link.NavigateUri = uri;
            text.Inlines.Add(link);
        }
    }
}
