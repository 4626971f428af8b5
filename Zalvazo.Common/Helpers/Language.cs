/*
 * Looks up a language name stored under the current user's GalraZo registry key and, when there is
 * one, gives Localize a culture built from it.
 */
using System.Globalization;
using Microsoft.Win32;
using Pr0fileEditorForms;

namespace Zalvazo.Localization
{
    public static class Language
    {
        private const string LanguageKey = @"Software\GalraZo";

        /// <summary>
        /// Sets Localize.Culture to the saved UI language, if one is saved.
        /// </summary>
        public static void RestoreLocalization()
        {
            using (RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(LanguageKey))
            {
                string name = key == null ? null : key.GetValue("Language") as string;
                if (!string.IsNullOrEmpty(name))
                {
                    // A name that is not a known culture makes the CultureInfo constructor throw,
                    // and nothing here catches that.
                    Localize.Culture = new CultureInfo(name);
                }
            }
        }
    }
}
