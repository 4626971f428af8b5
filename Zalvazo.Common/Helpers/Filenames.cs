using System;
using System.IO;

namespace Zalvazo.Helpers
{
    public static class Filenames
    {
        /// <summary>
        /// The controller DLL for the balias, in the controllers folder.
        /// </summary>
        public static string MakeDeviceDLLFilename(Guid balias)
        {
            return MakeDeviceDLLFilename(balias.ToString());
        }

        public static string MakeDeviceDLLFilename(string name)
        {
            return Path.Combine(Folders.Controllers, name + ".dll");
        }
    }
}
