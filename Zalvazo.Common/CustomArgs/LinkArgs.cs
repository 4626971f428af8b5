using System;

namespace Zalvazo.CustomArgs
{
    public delegate void ContactUsEventHandler(object sender, ContactUsArgs e);
    public delegate void DownloadProfilesEventHandler(object sender, DownloadProfilesArgs e);
    public delegate void DownloadSoftwareEventHandler(object sender, DownloadSoftwareArgs e);
    public delegate void ViewManualEventHandler(object sender, ViewManualArgs e);

    public class ContactUsArgs : EventArgs
    {
        public ContactUsArgs(string url)
        {
            this.url = url;
        }

        public string url { get; private set; }
    }

    public class DownloadProfilesArgs : EventArgs
    {
        public DownloadProfilesArgs(string url)
        {
            this.url = url;
        }

        public string url { get; private set; }
    }

    public class DownloadSoftwareArgs : EventArgs
    {
        public DownloadSoftwareArgs(string url)
        {
            this.url = url;
        }

        public string url { get; private set; }
    }

    /// <summary>
    /// The manual's url, and the file opened when the url can't be.
    /// </summary>
    public class ViewManualArgs : EventArgs
    {
        public ViewManualArgs(string url, string htmlFile)
        {
            this.url = url;
            this.htmlFile = htmlFile;
        }

        public string url { get; private set; }
        public string htmlFile { get; private set; }
    }
}
