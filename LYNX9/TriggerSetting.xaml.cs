/*
 * Connects a pair of trigger axes, L2 and R2, to a shared AxisSetting panel and a TriggerDisplay
 * preview. The panel's two sensitivity sliders and two deadband sliders feed the display's left
 * and right sensitivity and deadzone and rebuild their own titles. Deadzones dragged on the
 * display flow back into the sliders. Assigning a device enables the panel and loads curve data
 * for L2AxisId and R2AxisId in the Triggers group, falling back to defaults, and Apply writes it
 * back. Between Initialize and Uninitialize, device readings for those ids update the display on
 * the UI thread.
 */
using Pr0fileEditorForms;
using Zalvazo.Branding.Mainstream;
using Zalvazo.ProfileEvents;
using System.Windows;
using System.Windows.Controls;

namespace LYNX9
{
    public partial class TriggerSetting : UserControl, ISetting
    {
        /// <summary>
        /// Aliases for the panel's sliders, taken after InitializeComponent. Slot 1 is L2 and slot
        /// 2 is R2, for both sensitivity and deadband.
        /// </summary>
        private LabeledSlider m_leftSensitivity;
        private LabeledSlider m_rightSensitivity;
        private LabeledSlider m_leftDeadzone;
        private LabeledSlider m_rightDeadzone;

        public TriggerSetting()
        {
            InitializeComponent();

            //Disable the axissettings first.
            IsEnabled = false;

            m_leftSensitivity = w_axisSetting.Sensitivity1;
            m_rightSensitivity = w_axisSetting.Sensitivity2;
            m_leftDeadzone = w_axisSetting.Deadband1;
            m_rightDeadzone = w_axisSetting.Deadband2;

            w_axisSetting.ApplyClicked += Event_AxisSetting_ApplyClicked;
        }

        ////////////////////////////////////////////////////////////////////////
        // ISetting Interface implementation
        #region    ISetting
        public Zalvazo.Devices.HidDevice Device
        {
            set
            {
                // The device itself is not kept; it only decides whether the panel is enabled and
                // whether curve data is loaded.
                if (value == null)
                {
                    IsEnabled = false;
                }
                else
                {
                    IsEnabled = true;

                    //Get interface data
                    if (!Lynx9Interface.Instance.GetCurveData(
                        L2AxisId, R2AxisId, w_axisSetting, AxisValues.ValueGroup.Triggers))
                    {
                        // Reached when the read fails; defaults replace whatever the sliders held.
                        ResetToDefaults();
                    }
                    // Runs after the load or the reset, so the saved values are the ones now in
                    // the sliders, and IsApplyNeeded is measured from them.
                    w_axisSetting.SaveCurrentValues();
                }
            }

            get
            {
                return null;
            }
        }

        public bool IsApplyNeeded
        {
            get
            {
                return w_axisSetting.IsApplyNeeded;
            }
        }

        #region    Dependency Properties
        /// <summary>
        /// The display range properties forward through TriggerDisplay to the left or right
        /// Trigger, so they read back what the display holds.
        /// </summary>
        [System.ComponentModel.Category("TriggerSetting")]
        public Thickness TriggerDisplayMargin 
        {
            set
            {
                w_triggerDisplay.Margin = value;
            }

            get
            {
                return w_triggerDisplay.Margin;
            }
        }

        [System.ComponentModel.Category("TriggerSetting")]
        public uint L2AxisId { get; set; }

        [System.ComponentModel.Category("TriggerSetting")]
        public int L2Maximum 
        {
            get
            {
                return w_triggerDisplay.LeftMaximum;
            }

            set
            {
                w_triggerDisplay.LeftMaximum = value;
            }
        }

        [System.ComponentModel.Category("TriggerSetting")]
        public int L2Minimum
        {
            get
            {
                return w_triggerDisplay.LeftMinimum;
            }

            set
            {
                w_triggerDisplay.LeftMinimum = value;
            }
        }

        [System.ComponentModel.Category("TriggerSetting")]
        public uint R2AxisId { get; set; }

        [System.ComponentModel.Category("TriggerSetting")]
        public int R2Maximum
        {
            get
            {
                return w_triggerDisplay.RightMaximum;
            }

            set
            {
                w_triggerDisplay.RightMaximum = value;
            }
        }

        [System.ComponentModel.Category("TriggerSetting")]
        public int R2Minimum
        {
            get
            {
                return w_triggerDisplay.RightMinimum;
            }

            set
            {
                w_triggerDisplay.RightMinimum = value;
            }
        }

        public AxisSetting Setting
        {
            get
            {
                return w_axisSetting;
            }
        }
        #endregion /* Dependency Properties */
        #endregion /* ISetting */

        ////////////////////////////////////////////////////////////////////////
        // Public methods
        #region    Public methods
        public void Initialize()
        {
            // Pair with Uninitialize; the same handler delegate is registered here and removed
            // there.
            EventsInstance.Events.ControlValueChanged.Register(Event_ControlValueChanged);
        }

        public void Uninitialize()
        {
            EventsInstance.Events.ControlValueChanged.Unregister(Event_ControlValueChanged);
        }

        public void Apply()
        {
            // Only a successful write records the selected preset as loaded and saves the values.
            // On failure, the previous saved state stays.
            if (Lynx9Interface.Instance.SetCurveData(L2AxisId, R2AxisId,
                w_axisSetting, AxisValues.ValueGroup.Triggers))
            {
                w_axisSetting.LoadedPreset = w_axisSetting.SelectedPreset;
                w_axisSetting.SaveCurrentValues();
            }
        }

        public void ResetToDefaults()
        {
            // The Custom preset is selected before the values are reset. StickSetting, by
            // contrast, leaves the preset to AxisSetting.ResetToDefaults.
            w_axisSetting.SelectedPreset = AxisSetting.Preset.Custom;
            w_axisSetting.ResetToDefaults();
        }

        public void ApplyLocalizationStrings()
        {
            w_axisSetting.ApplyLocalizationStrings();

            UpdateLeftDeadzoneLabel();
            UpdateRightDeadzoneLabel();
            UpdateLeftSensitivityLabel();
            UpdateRightSensitivityLabel();
        }

        #endregion /* Public methods */

        ////////////////////////////////////////////////////////////////////////
        // Slider label update methods.
        private void UpdateLeftDeadzoneLabel()
        {
            // The shared format gets the side name and the value as a whole percent, truncated
            // toward zero: a value of 0.199 shows as 19.
            m_leftDeadzone.Title = string.Format(
                Localize.DeadzonePercent.ToUpper(), "L2", (int)(m_leftDeadzone.Value * 100.0));
        }

        private void UpdateRightDeadzoneLabel()
        {
            m_rightDeadzone.Title = string.Format(
                Localize.DeadzonePercent.ToUpper(), "R2", (int)(m_rightDeadzone.Value * 100.0));
        }

        private void UpdateLeftSensitivityLabel()
        {
            m_leftSensitivity.Title = string.Format(
                Localize.AxisSensitivityPercent.ToUpper(), "L2", (int)(m_leftSensitivity.Value * 100.0));
        }

        private void UpdateRightSensitivityLabel()
        {
            m_rightSensitivity.Title = string.Format(
                Localize.AxisSensitivityPercent.ToUpper(), "R2", (int)(m_rightSensitivity.Value * 100.0));
        }


        ////////////////////////////////////////////////////////////////////////
        // Event handlers
        #region    Trigger Display Events
        private void Event_LeftTriggerDeadzoneChanged(object sender, RoutedEventArgs e)
        {
            // Runs when the left Trigger's deadzone changes, for instance from a drag, and copies
            // it into the slider so both stay in step. Setting the display back to an equal value
            // does not raise the event again, because the dependency property only reports real
            // changes.
            m_leftDeadzone.Value = w_triggerDisplay.LeftDeadzone;
        }

        private void Event_RightTriggerDeadzoneChanged(object sender, RoutedEventArgs e)
        {
            m_rightDeadzone.Value = w_triggerDisplay.RightDeadzone;
        }

        private void Event_LeftDeadzone_ValueChanged(object sender, RoutedEventArgs e)
        {
            // Pushes the slider into the left Trigger, which redraws only for values from 0 to 1,
            // then rebuilds the title from the slider itself.
            w_triggerDisplay.LeftDeadzone = m_leftDeadzone.Value;
            UpdateLeftDeadzoneLabel();
        }

        private void Event_RightDeadzone_ValueChanged(object sender, RoutedEventArgs e)
        {
            w_triggerDisplay.RightDeadzone = m_rightDeadzone.Value;
            UpdateRightDeadzoneLabel();
        }

        private void Event_LeftSensitivity_ValueChanged(object sender, RoutedEventArgs e)
        {
            // The title is rebuilt before the display is updated, and both read the same slider
            // value.
            UpdateLeftSensitivityLabel();
            w_triggerDisplay.LeftSensitivity = m_leftSensitivity.Value;
        }

        private void Event_RightSensitivity_ValueChanged(object sender, RoutedEventArgs e)
        {
            UpdateRightSensitivityLabel();
            w_triggerDisplay.RightSensitivity = m_rightSensitivity.Value;
        }
        #endregion /* Trigger Display Events */

        #region    Event Handler Methods
        private void Event_ControlValueChanged(Zalvazo.Devices.HidControlEventArgs args)
        {
            // Invoke runs on the control's thread and blocks the caller until done, so readings
            // may come from any thread. L2 is checked first and returns, and readings for any
            // other id are ignored.
            Dispatcher.Invoke(new System.Action(() =>
            {
                if (args.Id == L2AxisId)
                {
                    w_triggerDisplay.LeftValue = args.Value;
                    return;
                }

                if (args.Id == R2AxisId)
                {
                    w_triggerDisplay.RightValue = args.Value;
                }
            }));
        }

        private void Event_AxisSetting_ApplyClicked(object sender, System.EventArgs e)
        {
            Apply();
        }
        #endregion /* Event Handler Methods */
    }
}
