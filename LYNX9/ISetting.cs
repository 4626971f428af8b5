using Zalvazo.Devices;

namespace LYNX9
{
    /// <summary>
    /// One part of the settings tab (a stick, the triggers, the sleep timer).
    /// </summary>
    public interface ISetting
    {
        /// <summary>
        /// The device to read from and write to; null disables the setting.
        /// </summary>
        HidDevice Device { set; }

        bool IsApplyNeeded { get; }

        void Initialize();
        void Uninitialize();
        void Apply();
        void ResetToDefaults();
        void ApplyLocalizationStrings();
    }
}
