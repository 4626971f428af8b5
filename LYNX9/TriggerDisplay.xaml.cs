/*
 * Pairs two Trigger bars, left and right, each with a value label, and exposes their settings
 * under Left and Right names. Every property forwards straight to the matching Trigger, so nothing
 * is stored here; setting a value also writes it as text into its label. The two deadzone events
 * attach handlers to one Trigger each rather than to this control, so a listener hears only the
 * side it subscribed to.
 */
using System.Windows;
using System.Windows.Controls;

namespace LYNX9
{
    public partial class TriggerDisplay : UserControl
    {
        public TriggerDisplay()
        {
            InitializeComponent();
        }

        /// <summary>
        /// DeadzoneChanged bubbles, so a handler on this control would catch both triggers;
        /// attaching it to the child keeps left and right apart. Removing a handler needs the same
        /// delegate that was added.
        /// </summary>
        public event RoutedEventHandler LeftTriggerDeadzoneChanged
        {
            add
            {
                w_leftTrigger.AddHandler(Trigger.DeadzoneChangedEvent, value);
            }

            remove
            {
                w_leftTrigger.RemoveHandler(Trigger.DeadzoneChangedEvent, value);
            }
        }

        public event RoutedEventHandler RightTriggerDeadzoneChanged
        {
            add
            {
                w_rightTrigger.AddHandler(Trigger.DeadzoneChangedEvent, value);
            }

            remove
            {
                w_rightTrigger.RemoveHandler(Trigger.DeadzoneChangedEvent, value);
            }
        }

        ////////////////////////////////////////////////////////////////////////
        // Dependency properties
        #region  Dependency Properties
        [System.ComponentModel.Category("TriggerDisplay")]
        public double LeftDeadzone 
        {
            // Setting a deadzone goes through the Trigger's dependency property. It redraws and
            // raises DeadzoneChanged only when the value changes and lies within 0 to 1.
            get
            {
                return w_leftTrigger.Deadzone;
            }

            set
            {
                w_leftTrigger.Deadzone = value;
            }

        }

        [System.ComponentModel.Category("TriggerDisplay")]
        public double RightDeadzone
        {
            get
            {
                return w_rightTrigger.Deadzone;
            }

            set
            {
                w_rightTrigger.Deadzone = value;
            }
        }

        /// <summary>
        /// Sensitivity follows the same rule: out-of-range values are kept but neither drawn nor
        /// announced.
        /// </summary>
        [System.ComponentModel.Category("TriggerDisplay")]
        public double LeftSensitivity
        {
            get
            {
                return w_leftTrigger.Sensitivity;
            }
            
            set
            {
                w_leftTrigger.Sensitivity = value;
            }
        }

        [System.ComponentModel.Category("TriggerDisplay")]
        public double RightSensitivity
        {
            get
            {
                return w_rightTrigger.Sensitivity;
            }

            set
            {
                w_rightTrigger.Sensitivity = value;
            }
        }

        [System.ComponentModel.Category("TriggerDisplay")]
        public int LeftValue
        {
            get
            {
                return w_leftTrigger.Value;
            }

            set
            {
                w_leftTrigger.Value = value;
                // The label shows the raw reading in decimal, such as 128, regardless of Minimum
                // and Maximum. The getter reads back from the Trigger, not from the label.
                w_leftValueLabel.Content = string.Format("{0}", value);
            }
        }

        /// <summary>
        /// Limits can be set in any order, since each one redraws the bar against the current
        /// Value.
        /// </summary>
        [System.ComponentModel.Category("TriggerDisplay")]
        public int LeftMinimum
        {
            get
            {
                return w_leftTrigger.Minimum;
            }

            set
            {
                w_leftTrigger.Minimum = value;
            }
        }

        [System.ComponentModel.Category("TriggerDisplay")]
        public int LeftMaximum
        {
            get
            {
                return w_leftTrigger.Maximum;
            }

            set
            {
                w_leftTrigger.Maximum = value;
            }
        }

        [System.ComponentModel.Category("TriggerDisplay")]
        public int RightValue
        {
            get
            {
                return w_rightTrigger.Value;
            }

            set
            {
                w_rightTrigger.Value = value;
                // Same order as the left side: the bar is updated first, then the label.
                w_rightValueLabel.Content = string.Format("{0}", value);
            }
        }

        [System.ComponentModel.Category("TriggerDisplay")]
        public int RightMinimum
        {
            get
            {
                return w_rightTrigger.Minimum;
            }

            set
            {
                w_rightTrigger.Minimum = value;
            }
        }

        [System.ComponentModel.Category("TriggerDisplay")]
        public int RightMaximum
        {
            get
            {
                return w_rightTrigger.Maximum;
            }

            set
            {
                w_rightTrigger.Maximum = value;
            }
        }

        #endregion
    }
}
