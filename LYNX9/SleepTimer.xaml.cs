/*
 * Edits the device's sleep timeout through w_timer and writes it with Lynx9Interface.Instance. The
 * last value read from or written to the device is kept in m_savedValue. Assigning a non-null
 * Device enables the control and loads the current timeout. Apply is enabled only while the timer
 * shows a different value, and a clock hand turns in proportion to the timer's maximum.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Zalvazo.Devices;

namespace LYNX9
{
    public partial class SleepTimer : UserControl, ISetting
    {
        /// <summary>
        /// Value that ResetToDefaults puts in the timer. It reaches the device only through Apply.
        /// </summary>
        private const int DEFAULT_SLEEP_TIME = 1200;

        HidDevice m_hidDevice;

        RotateTransform w_clockHandRotateTransform = new RotateTransform();

        //
        // Saved value is set after successful writes to device and after reads.
        // When UI shows a value different from our saved value then we go into an Unsaved state.
        //
        ushort m_savedValue;

        public SleepTimer()
        {
            InitializeComponent();

            IsEnabled = false;
        }

        /// <summary>
        /// True whenever the timer differs from the last value confirmed with the device.
        /// </summary>
        public bool IsApplyNeeded => !(m_savedValue == w_timer.Value);

        public HidDevice Device
        {
            set
            {
                m_hidDevice = value;

                // Without a device the whole control is disabled and no read is attempted.
                if (null == m_hidDevice)
                {
                    IsEnabled = false;
                    return;
                }

                IsEnabled = true;
                UpdateUiWithValuesFromDevice();
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Attaches the field's transform to the template hand, so
            // Event_SleepTimer_ValueChanged can rotate it by changing Angle.
            w_clockHand.RenderTransform = w_clockHandRotateTransform;
        }

        public void Initialize()
        {
        }

        public void Uninitialize()
        {
        }

        public void ApplyLocalizationStrings()
        {
            w_timer.ApplyLocalizationStrings();
            w_description.Text = Pr0fileEditorForms.Localize.SleepTimerDescription;
            w_apply.Content = Pr0fileEditorForms.Localize.Apply.ToUpper();
            w_reset.Content = Pr0fileEditorForms.Localize.Reset.ToUpper();
        }
        
        public void Apply()
        {
            // The timer value is narrowed to ushort, the type kept in m_savedValue.
            ushort value = (ushort)w_timer.Value;

            // The saved value moves only on a successful write, so a failed write leaves Apply
            // enabled for another try.
            if (Lynx9Interface.Instance.SetSleepTimeout(value))
            {
                m_savedValue = value;
                UpdateApplyStatus();
            }
        }

        public void Reset()
        {
            // Restores the timer from the saved value without contacting the device.
            w_timer.Value = (uint)m_savedValue;
        }

        public void ResetToDefaults()
        {
            w_timer.Value = DEFAULT_SLEEP_TIME;
        }

        private void UpdateUiWithValuesFromDevice()
        {
            ushort value;

            if (Lynx9Interface.Instance.GetSleepTimeout(out value))
            {
                w_timer.Value = value;
                m_savedValue = value;
            }

            // Both keep their old values when the read fails. The status is refreshed here
            // because m_savedValue changes after the timer was set.
            UpdateApplyStatus();
        }

        private void UpdateApplyStatus()
        {
            if (m_savedValue == w_timer.Value)
            {
                w_apply.IsEnabled = false;
            }
            else
            {
                w_apply.IsEnabled = true;
            }
        }

        #region Event Handlers

        private void Event_Reset_Click(object sender, RoutedEventArgs e)
        {
            Reset();
        }

        private void Event_Apply_Click(object sender, RoutedEventArgs e)
        {
            Apply();
        }

        private void Event_SleepTimer_ValueChanged(object sender, EventArgs e)
        {
            UpdateApplyStatus();

            // Angle is the timer's share of MaximumTimeout times 180. A value half the maximum
            // gives 90 degrees, and the maximum gives 180.
            w_clockHandRotateTransform.Angle = (double)w_timer.Value / (double)w_timer.MaximumTimeout * 180.0;
        }
        #endregion
    }
}
