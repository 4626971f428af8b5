using System.Diagnostics;

namespace Zalvazo.Internet
{
    public static class Url
    {
        /// <summary>
        /// Opens the url with the shell; if it is empty or fails, opens the fallback. True if
        /// either was opened.
        /// </summary>
        public static bool Launch(string url, string fallbackUrl)
        {
            return Open(url) || Open(fallbackUrl);
        }

        private static bool Open(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }

            try
            {
                Process.Start(url);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
