using System.Windows.Controls;
using Zalvazo.Devices;

namespace LYNX9
{
    /// <summary>
    /// The settings tab: left and right stick, triggers and sleep timer.
    /// </summary>
    public partial class Settings : UserControl
    {
        const uint LEFT_STICK_X_ID = 0x00010030;
        const uint LEFT_STICK_Y_ID = 0x00010031;
        const uint RIGHT_STICK_X_ID = 0x00010032;
        const uint RIGHT_STICK_Y_ID = 0x00010035;
        const uint L2_ID = 0x00010033;
        const uint R2_ID = 0x00010034;

        const int AXIS_MINIMUM = 0;
        const int AXIS_MAXIMUM = 255;

        static Settings s_instance;

        ISetting[] m_settings;

        public Settings()
        {
            InitializeComponent();

            s_instance = this;

            w_leftStick.XAxisId = LEFT_STICK_X_ID;
            w_leftStick.YAxisId = LEFT_STICK_Y_ID;
            w_rightStick.XAxisId = RIGHT_STICK_X_ID;
            w_rightStick.YAxisId = RIGHT_STICK_Y_ID;
            w_triggers.L2AxisId = L2_ID;
            w_triggers.R2AxisId = R2_ID;

            foreach (StickSetting stick in new StickSetting[] { w_leftStick, w_rightStick })
            {
                stick.XMinimum = AXIS_MINIMUM;
                stick.XMaximum = AXIS_MAXIMUM;
                stick.YMinimum = AXIS_MINIMUM;
                stick.YMaximum = AXIS_MAXIMUM;
            }

            w_triggers.L2Minimum = AXIS_MINIMUM;
            w_triggers.L2Maximum = AXIS_MAXIMUM;
            w_triggers.R2Minimum = AXIS_MINIMUM;
            w_triggers.R2Maximum = AXIS_MAXIMUM;

            // Fills each AxisSetting's defaults (ResetToDefaults needs them) before any device
            // is set. The radio group names must differ per instance.
            SetStickDefaults(w_leftStick.Setting, "LeftStick");
            SetStickDefaults(w_rightStick.Setting, "RightStick");
            w_triggers.Setting.SetDefaultValues(
                MakeValues(1.0, 1.0, 0.1, 0.1, AxisValues.Response.Twitch),
                MakeValues(1.0, 1.0, 0.0, 0.0, AxisValues.Response.Normal),
                MakeValues(1.0, 1.0, 0.2, 0.2, AxisValues.Response.Twitch),
                MakeValues(1.0, 1.0, 0.0, 0.0, AxisValues.Response.Normal),
                "TriggersPresets", "TriggersModes");

            m_settings = new ISetting[] { w_leftStick, w_rightStick, w_triggers, w_sleepTimer };
        }

        /// <summary>
        /// The settings tab Controller created
        /// </summary>
        public static Settings Instance
        {
            get
            {
                return s_instance;
            }
        }

        /// <summary>
        /// The device to work with, null when there is none. Lynx9Interface gets it first, as the
        /// settings read their values through it.
        /// </summary>
        public HidDevice Device
        {
            set
            {
                Lynx9Interface.Instance.Device = value;

                foreach (ISetting setting in m_settings)
                {
                    setting.Device = value;
                }
            }
        }

        public void Initialize()
        {
            // The texts are set here too: Controller passes ApplyLocalizationStrings on only when
            // the language changes.
            ApplyLocalizationStrings();

            foreach (ISetting setting in m_settings)
            {
                setting.Initialize();
            }
        }

        public void Uninitialize()
        {
            foreach (ISetting setting in m_settings)
            {
                setting.Uninitialize();
            }
        }

        public void ApplyLocalizationStrings()
        {
            foreach (ISetting setting in m_settings)
            {
                setting.ApplyLocalizationStrings();
            }
        }

        static void SetStickDefaults(AxisSetting setting, string name)
        {
            setting.SetDefaultValues(
                MakeValues(0.8, 0.8, 0.1, 0.05, AxisValues.Response.Precision),
                MakeValues(1.0, 0.6, 0.05, 0.05, AxisValues.Response.Normal),
                MakeValues(1.0, 1.0, 0.15, 0.1, AxisValues.Response.Twitch),
                MakeValues(1.0, 1.0, 0.0, 0.0, AxisValues.Response.Normal),
                name + "Presets", name + "Modes");
        }

        static AxisValues MakeValues(double sensitivity1, double sensitivity2, double deadband1, double deadband2, AxisValues.Response responseMode)
        {
            AxisValues values = new AxisValues();

            values.Sensitivity1 = sensitivity1;
            values.Sensitivity2 = sensitivity2;
            values.Deadband1 = deadband1;
            values.Deadband2 = deadband2;
            values.ResponseMode = responseMode;

            return values;
        }
    }
}
