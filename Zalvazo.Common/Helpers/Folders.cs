using System;
using System.IO;

namespace Zalvazo
{
    /// <summary>
    /// The program's folders, without a trailing separator (except Manuals).
    /// </summary>
    public static class Folders
    {
        public static string GalraZoRoot
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GalraZo"); }
        }

        /// <summary>
        /// The controller DLLs.
        /// </summary>
        public static string Controllers
        {
            get { return Path.Combine(GalraZoRoot, "Controllers"); }
        }

        public static string LocalSeed
        {
            get { return Path.Combine(GalraZoRoot, "Seeds"); }
        }

        /// <summary>
        /// The seeds shipped beside the program.
        /// </summary>
        public static string CommonSeed
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Seeds"); }
        }

        public static string Profile
        {
            get { return Path.Combine(GalraZoRoot, "Profiles"); }
        }

        /// <summary>
        /// With a trailing separator: its caller appends the manual's name.
        /// </summary>
        public static string Manuals
        {
            get { return Path.Combine(GalraZoRoot, "Manuals") + Path.DirectorySeparatorChar; }
        }
    }
}
