namespace SmartTechnology.Properties
{
    /// <summary>
    /// User settings: the main window's placement and whether the startup page is shown.
    /// </summary>
    internal sealed partial class Settings : System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [System.Configuration.UserScopedSettingAttribute()]
        [System.Configuration.DefaultSettingValueAttribute("0")]
        public double left
        {
            get { return ((double)(this["left"])); }
            set { this["left"] = value; }
        }

        [System.Configuration.UserScopedSettingAttribute()]
        [System.Configuration.DefaultSettingValueAttribute("0")]
        public double top
        {
            get { return ((double)(this["top"])); }
            set { this["top"] = value; }
        }

        [System.Configuration.UserScopedSettingAttribute()]
        [System.Configuration.DefaultSettingValueAttribute("750")]
        public double width
        {
            get { return ((double)(this["width"])); }
            set { this["width"] = value; }
        }

        [System.Configuration.UserScopedSettingAttribute()]
        [System.Configuration.DefaultSettingValueAttribute("750")]
        public double height
        {
            get { return ((double)(this["height"])); }
            set { this["height"] = value; }
        }

        [System.Configuration.UserScopedSettingAttribute()]
        [System.Configuration.DefaultSettingValueAttribute("0")]
        public int state
        {
            get { return ((int)(this["state"])); }
            set { this["state"] = value; }
        }

        [System.Configuration.UserScopedSettingAttribute()]
        [System.Configuration.DefaultSettingValueAttribute("True")]
        public bool showStartupPage
        {
            get { return ((bool)(this["showStartupPage"])); }
            set { this["showStartupPage"] = value; }
        }
    }
}
