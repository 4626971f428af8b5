/*
 * Binds a two-axis stick's curve settings to a live preview and to the device. A child AxisSetting
 * holds four sliders: two sensitivities, plus an inner and an outer deadzone. Changes to those
 * sliders are copied onto an axis display and into the slider titles, and deadzone edits made on
 * the display flow back into the sliders. Assigning Device enables the control and loads curve
 * data for XAxisId and YAxisId, falling back to defaults, and Apply writes the sliders back.
 * Between Initialize and Uninitialize, incoming control values for the two axis ids move the
 * display pointer on the UI thread.
 */
using Pr0fileEditorForms;
using Zalvazo.Branding.Mainstream;
using Zalvazo.ProfileEvents;
using System.Windows;
using System.Windows.Controls;

namespace LYNX9
{
    public partial class StickSetting : UserControl, ISetting
    {
        /// <summary>
        /// Aliases for the AxisSetting's sliders, taken once in the constructor after
        /// InitializeComponent has created them. Slot 1 is X and slot 2 is Y, while deadband 1 is
        /// the inner deadzone and deadband 2 the outer.
        /// </summary>
        private LabeledSlider m_xAxisSensivitySlider;
        private LabeledSlider m_yAxisSensivitySlider;
        private LabeledSlider m_innerDeadzoneSlider;
        private LabeledSlider m_outerDeadzoneSlider;
        /// <summary>
        /// Last device assigned through Device and returned by its getter; null goes with the
        /// control being disabled.
        /// </summary>
        private Zalvazo.Devices.HidDevice m_device;

        public StickSetting()
        {
            InitializeComponent();
            // Stays disabled until a non-null Device is assigned.
            IsEnabled = false;

            m_xAxisSensivitySlider = w_axisSetting.Sensitivity1;
            m_yAxisSensivitySlider = w_axisSetting.Sensitivity2;
            m_innerDeadzoneSlider = w_axisSetting.Deadband1;
            m_outerDeadzoneSlider = w_axisSetting.Deadband2;

            // The child's Apply button routes to Apply, the same path an outside caller uses.
            w_axisSetting.ApplyClicked += Event_AxisSetting_ApplyClicked;
        }

        ////////////////////////////////////////////////////////////////////////
        // ISetting interface.
        #region    ISetting Interface
        public Zalvazo.Devices.HidDevice Device
        {
            set
            {
                m_device = value;

                // Null hides the pointer and disables the whole control, sliders included.
                if (value == null)
                {
                    w_axisDisplay.PointerVisible = false;
                    IsEnabled = false;
                }
                else
                {
                    IsEnabled = true;
                    w_axisDisplay.PointerVisible = true;
                    // The pointer starts centred until the first control value arrives through
                    // Event_ControlValueChanged.
                    w_axisDisplay.CenterPointer();

                    // Fills the sliders from the device's stored curve for both axis ids in the
                    // Sticks group. A false result puts defaults in instead.
                    if (!Lynx9Interface.Instance.GetCurveData(
                        XAxisId, YAxisId, w_axisSetting, AxisValues.ValueGroup.Sticks))
                    {
                        ResetToDefaults();
                    }
                    // Runs after either branch, so it records whichever values ended up in the
                    // sliders. IsApplyNeeded is read from this same AxisSetting.
                    w_axisSetting.SaveCurrentValues();
                }
            }

            get
            {
                return m_device;
            }
        }

        public bool IsApplyNeeded
        {
            get
            {
                return w_axisSetting.IsApplyNeeded;
            }
        }

        ////////////////////////////////////////////////////////////////////////
        // Dependency properties
        #region    Dependency Properties
        [System.ComponentModel.Category("StickSetting")]
        public uint XAxisId { get; set; }

        /// <summary>
        /// The range properties forward to the axis display without storing anything here, so they
        /// read back whatever the display holds.
        /// </summary>
        [System.ComponentModel.Category("StickSetting")]
        public int XMaximum {
            get
            {
                return w_axisDisplay.XMaximum;
            }

            set
            {
                w_axisDisplay.XMaximum = value;
            }
        }

        [System.ComponentModel.Category("StickSetting")]
        public int XMinimum
        {
            get
            {
                return w_axisDisplay.XMinimum;
            }

            set
            {
                w_axisDisplay.XMinimum = value;
            }
        }

        [System.ComponentModel.Category("StickSetting")]
        public uint YAxisId { get; set; }

        [System.ComponentModel.Category("StickSetting")]
        public int YMaximum
        {
            get
            {
                return w_axisDisplay.YMaximum;
            }

            set
            {
                w_axisDisplay.YMaximum = value;
            }
        }

        [System.ComponentModel.Category("StickSetting")]
        public int YMinimum
        {
            get
            {
                return w_axisDisplay.YMinimum;
            }

            set
            {
                w_axisDisplay.YMinimum = value;
            }
        }

        [System.ComponentModel.Category("StickSetting")]
        public Thickness AxisDisplayMargin
        {
            set
            {
                w_axisDisplay.Margin = value;
            }

            get
            {
                return w_axisDisplay.Margin;
            }
        }

        /// <summary>
        /// Exposes the child AxisSetting itself, so callers can reach its sliders and presets
        /// directly.
        /// </summary>
        public AxisSetting Setting
        {
            get
            {
                return w_axisSetting;
            }
        }
        #endregion /* Dependency Properties */
        #endregion /* ISetting Interface */

        ////////////////////////////////////////////////////////////////////////
        // Public methods
        #region    Public Methods
        public void Initialize()
        {
            // Must be paired with Uninitialize, which removes the same handler. Until Initialize
            // is called, the display does not follow device readings.
            EventsInstance.Events.ControlValueChanged.Register(Event_ControlValueChanged);
        }

        public void Uninitialize()
        {
            EventsInstance.Events.ControlValueChanged.Unregister(Event_ControlValueChanged);
        }

        public void Apply()
        {
            // Writes the current slider values for both ids. Only on success is the selected
            // preset recorded as loaded and the values saved, so a failed write leaves the
            // previous saved state in place.
            if (Lynx9Interface.Instance.SetCurveData(XAxisId, YAxisId,
                w_axisSetting, AxisValues.ValueGroup.Sticks))
            {
                w_axisSetting.LoadedPreset = w_axisSetting.SelectedPreset;
                w_axisSetting.SaveCurrentValues();
            }
        }

        public void ResetToDefaults()
        {
            w_axisSetting.ResetToDefaults();
        }

        public void ApplyLocalizationStrings()
        {
            // Child strings are refreshed first, then the four titles are rebuilt from the
            // localized format strings with the current slider values.
            w_axisSetting.ApplyLocalizationStrings();

            UpdateInnerDeadzoneLabel();
            UpdateOuterDeadzoneLabel();
            UpdateXAxisSensitivityLabel();
            UpdateYAxisSensitivityLabel();
        }
        #endregion  /* Public Methods */

        ////////////////////////////////////////////////////////////////////////
        // Slider label update methods.
        private void UpdateXAxisSensitivityLabel()
        {
            // The format gets the axis letter and the value as a whole percent, truncated toward
            // zero: a slider value of 0.755 gives 75.
            m_xAxisSensivitySlider.Title = string.Format(
                Localize.AxisSensitivityPercent.ToUpper(), "X", (int)(m_xAxisSensivitySlider.Value * 100.0));
        }

        private void UpdateYAxisSensitivityLabel()
        {
            m_yAxisSensivitySlider.Title = string.Format(
                Localize.AxisSensitivityPercent.ToUpper(), "Y", (int)(m_yAxisSensivitySlider.Value * 100.0));
        }

        private void UpdateOuterDeadzoneLabel()
        {
            m_outerDeadzoneSlider.Title = string.Format(
                Localize.OuterDeadzonePercent.ToUpper(), (int)(m_outerDeadzoneSlider.Value * 100.0));
        }

        private void UpdateInnerDeadzoneLabel()
        {
            m_innerDeadzoneSlider.Title = string.Format(
                Localize.InnerDeadzonePercent.ToUpper(), (int)(m_innerDeadzoneSlider.Value * 100.0));
        }


        ////////////////////////////////////////////////////////////////////////
        // Event handlers
        #region    Axis Settings Event Handlers
        private void Event_AxisSetting_InnerDeadzoneValueChanged(object sender, RoutedEventArgs e)
        {
            // Copies the slider into the display; the title is not rebuilt here.
            w_axisDisplay.InnerDeadzone = m_innerDeadzoneSlider.Value;
        }

        private void Event_AxisSetting_OuterDeadzoneValueChanged(object sender, RoutedEventArgs e)
        {
            w_axisDisplay.OuterDeadzone = m_outerDeadzoneSlider.Value;
            UpdateOuterDeadzoneLabel();
        }

        private void Event_AxisDisplay_InnerDeadzoneChanged(object sender, RoutedEventArgs e)
        {
            // Display-side edits flow back into the slider and its title, so dragging on the
            // display and moving the slider stay in step.
            m_innerDeadzoneSlider.Value = w_axisDisplay.InnerDeadzone;
            UpdateInnerDeadzoneLabel();
        }

        private void Event_AxisDisplay_OuterDeadzoneChanged(object sender, RoutedEventArgs e)
        {
            // Only the slider value is set here; no title is rebuilt in this handler.
            m_outerDeadzoneSlider.Value = w_axisDisplay.OuterDeadzone;
        }

        private void Event_AxisSetting_XAxisSensitivity_ValueChanged(object sender, RoutedEventArgs e)
        {
            UpdateXAxisSensitivityLabel();
            w_axisDisplay.XSensitivity = w_axisSetting.Sensitivity1.Value;
        }

        private void Event_AxisSetting_YAxisSensitivity_ValueChanged(object sender, RoutedEventArgs e)
        {
            UpdateYAxisSensitivityLabel();
            w_axisDisplay.YSensitivity = w_axisSetting.Sensitivity2.Value;
        }
        #endregion /* Axis Setting Event Handlers */

        #region    Event Handler Methods
        private void Event_ControlValueChanged(Zalvazo.Devices.HidControlEventArgs args)
        {
            // Dispatcher.Invoke runs the update on the control's thread and blocks the caller
            // until it finishes, so control values can arrive from any thread.
            Dispatcher.Invoke(new System.Action(() =>
            {
                // X is checked first and returns, so if both ids were equal only the X position
                // would move. Values for any other id are ignored.
                if (args.Id == XAxisId)
                {
                    w_axisDisplay.X = args.Value;
                    return;
                }

                if (args.Id == YAxisId)
                {
                    w_axisDisplay.Y = args.Value;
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
