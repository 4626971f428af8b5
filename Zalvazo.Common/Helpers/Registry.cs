/*
 * Maps each alias, by the string form of its Guid, to a profile file stored as a registry value.
 * Reading opens the key read-only, writing creates the key when needed, and removal walks every
 * value under it.
 */
using System;
using System.Globalization;
using Microsoft.Win32;

namespace Zalvazo
{
    /// <summary>
    /// The startup profile of each alias, kept under HKCU as one value per alias.
    /// </summary>
    public static class Registry
    {
        private const string StartupProfilesKey = @"Software\GalraZo\StartupProfiles";

        /// <summary>
        /// Returns false and leaves profile untouched when the key or value is missing or is not a
        /// string, so the caller's own default stays in place.
        /// </summary>
        public static bool GetStartupProfile(Guid alias, ref string profile)
        {
            using (RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(StartupProfilesKey))
            {
                string value = key == null ? null : key.GetValue(alias.ToString()) as string;
                if (value == null)
                {
                    return false;
                }

                profile = value;
                return true;
            }
        }

        public static void SetStartupProfile(Guid alias, string file)
        {
            using (RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(StartupProfilesKey))
            {
                // Overwrites any earlier entry for the same alias, so each alias keeps at most one
                // startup profile.
                key.SetValue(alias.ToString(), file);
            }
        }

        /// <summary>
        /// Removes every startup entry that names the file.
        /// </summary>
        public static void RemoveStartupProfile(string file)
        {
            using (RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(StartupProfilesKey, true))
            {
                if (key == null)
                {
                    return;
                }

                foreach (string name in key.GetValueNames())
                {
                    // The match ignores case under the invariant culture, so entries that differ
                    // only in letter case are deleted too. A non-string value reads as null and
                    // never matches a non-null file.
                    if (string.Compare(key.GetValue(name) as string, file, true, CultureInfo.InvariantCulture) == 0)
                    {
                        key.DeleteValue(name);
                    }
                }
            }
        }
    }
}
