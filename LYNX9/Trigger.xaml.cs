/*
 * A vertical bar control that shows a trigger's current reading above a draggable deadzone band,
 * with a line marking sensitivity. Deadzone and Sensitivity are dependency properties whose change
 * callbacks redraw the parts and raise the bubbling DeadzoneChanged and SensitivityChanged events.
 * Value, Minimum and Maximum are plain fields that redraw the reading bar. All sizes are fractions
 * of ActualHeight, so after the template is applied a short timer waits until the control has a
 * height before drawing the deadzone for the first time.
 */
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace LYNX9
{
    public partial class Trigger : UserControl
    {
        /// <summary>
        /// Both default to 0.0 and are treated as fractions from 0 to 1; the change callbacks
        /// ignore values outside that range.
        /// </summary>
        public static readonly DependencyProperty DeadzoneProperty;
        public static readonly DependencyProperty SensitivityProperty;

        public static readonly RoutedEvent DeadzoneChangedEvent;
        public static readonly RoutedEvent SensitivityChangedEvent;

        public event RoutedEventHandler DeadzoneChanged
        {
            add
            {
                AddHandler(DeadzoneChangedEvent, value);
            }

            remove
            {
                RemoveHandler(DeadzoneChangedEvent, value);
            }
        }

        public event RoutedEventHandler SensitivityChanged
        {
            add
            {
                AddHandler(SensitivityChangedEvent, value);
            }

            remove
            {
                RemoveHandler(SensitivityChangedEvent, value);
            }
        }

        /// <summary>
        /// One args object per event is reused for every raise. The static constructor has already
        /// registered the events by the time these initializers run, so the args carry a valid
        /// routed event.
        /// </summary>
        private RoutedEventArgs w_deadzoneChangedEventArgs = new RoutedEventArgs(DeadzoneChangedEvent);
        private RoutedEventArgs w_sensitivityChangedEventArgs = new RoutedEventArgs(SensitivityChangedEvent);
        /// <summary>
        /// One-shot timer that lives only until the first non-zero height is seen, then is disposed
        /// and set to null.
        /// </summary>
        private System.Timers.Timer m_initTimer;

        private int m_minimum;
        private int m_maximum;
        private int m_value;

        static Trigger()
        {
            // WPF calls these callbacks only when the stored value actually changes, so the
            // default 0.0 is never drawn through them; the init timer covers that first draw.
            DeadzoneProperty = DependencyProperty.Register("Deadzone", typeof(double), typeof(Trigger),
                new PropertyMetadata(0.0, new PropertyChangedCallback(Trigger.DeadzonePropertyChanged)));

            SensitivityProperty = DependencyProperty.Register("Sensitivity", typeof(double), typeof(Trigger),
                new PropertyMetadata(0.0, new PropertyChangedCallback(Trigger.SensitivityPropertyChanged)));

            DeadzoneChangedEvent = EventManager.RegisterRoutedEvent("DeadzoneChanged", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(Trigger));

            SensitivityChangedEvent = EventManager.RegisterRoutedEvent("SensitivityChanged", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(Trigger));


        }

        public Trigger()
        {
            InitializeComponent();
        }

        [System.ComponentModel.Category("Trigger")]
        [System.ComponentModel.DisplayName("Deadzone")]
        public double Deadzone
        {
            set
            {
                SetValue(DeadzoneProperty, value);
            }

            get
            {
                return (double)GetValue(DeadzoneProperty);
            }
        }

        [System.ComponentModel.Category("Trigger")]
        [System.ComponentModel.DisplayName("Sensitivity")]
        public double Sensitivity
        {
            set
            {
                SetValue(SensitivityProperty, value);
            }

            get
            {
                return (double)GetValue(SensitivityProperty);
            }
        }

        /// <summary>
        /// Each of these setters stores its field and redraws the reading bar against the other two
        /// values.
        /// </summary>
        [System.ComponentModel.Category("Trigger")]
        [System.ComponentModel.DisplayName("Value")]
        public int Value
        {
            set
            {
                m_value = value;
                UpdateValueBar();
            }

            get
            {
                return m_value;
            }
        }

        [System.ComponentModel.Category("Trigger")]
        [System.ComponentModel.DisplayName("Minimum")]
        public int Minimum
        {
            set
            {
                m_minimum = value;
                UpdateValueBar();
            }

            get
            {
                return m_minimum;
            }
        }

        [System.ComponentModel.Category("Trigger")]
        [System.ComponentModel.DisplayName("Maximum")]
        public int Maximum
        {
            set
            {
                m_maximum = value;
                UpdateValueBar();
            }

            get
            {
                return m_maximum;
            }
        }

        ////////////////////////////////////////////////////////////////////////
        // Public methods
        #region    Public Methods
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Timers.Timer fires on a worker thread, so the handler marshals back through the
            // Dispatcher. With AutoReset off, each Start gives exactly one tick after 10 ms.
            m_initTimer = new System.Timers.Timer(10);
            m_initTimer.Elapsed += Event_InitTimer_Elapsed;
            m_initTimer.AutoReset = false;
            m_initTimer.Start();
        }
        #endregion /* Public Methods */

        ////////////////////////////////////////////////////////////////////////
        // Private methods.
        #region    Private Methods
        private static void DeadzonePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Trigger trigger = (Trigger)d;
            trigger.DeadzonePropertyChanged((double)e.NewValue);
        }

        private static void SensitivityPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Trigger trigger = (Trigger)d;
            trigger.SensitivityPropertyChanged((double)e.NewValue);
        }

        private void DeadzonePropertyChanged(double value)
        {
            // Out-of-range values stay stored in the dependency property, but nothing is redrawn
            // and no event is raised.
            if (value < 0.0 || value > 1.0)
            {
                return;
            }

            // dmargin is the distance from the top down to the upper edge of the deadzone band.
            // With ActualHeight 200 and value 0.25 it is 150, so the fill gets a bottom margin of
            // 50. The thumb's top is 150 minus its height, which puts its lower edge on the band's
            // edge.
            double dmargin = ActualHeight - value * ActualHeight;

            w_deadzoneFill.Margin = new Thickness(0, 0, 0, ActualHeight - dmargin);
            w_thumbLine.Margin = w_deadzoneFill.Margin;

            Canvas.SetTop(w_thumb, dmargin - w_thumb.Height);

            // The reading bar and the sensitivity line both depend on Deadzone, so they are
            // redrawn after the band moves.
            UpdateValueBar();
            UpdateSensitivityLine();

            // A listener may have marked the shared args as handled on the last raise. Clearing
            // the flag lets this raise reach handlers that skip handled events.
            w_deadzoneChangedEventArgs.Handled = false;
            RaiseEvent(w_deadzoneChangedEventArgs);
        }

        private void SensitivityPropertyChanged(double value)
        {
            if (value < 0.0 || value > 1.0)
            {
                return;
            }

            UpdateSensitivityLine();
            w_sensitivityChangedEventArgs.Handled = false;
            RaiseEvent(w_sensitivityChangedEventArgs);
        }

        private void SetBoundedThumbPosition(Thumb thumb, double verticalChange)
        {
            // top is the thumb's lower edge after the drag, which is where the band edge sits. It
            // is clamped to 0..ActualHeight and turned into a fraction measured from the bottom.
            // With height 200, an edge at 150 dragged down by 10 becomes 160, giving a Deadzone of
            // 0.2. The thumb itself moves only when the new Deadzone redraws it.
            double top = Canvas.GetTop(thumb) + verticalChange + w_thumb.Height;
            double maxTop = ActualHeight;
            double minTop = 0;

            if (top < minTop)
            {
                top = minTop;
            }

            if (top > maxTop)
            {
                top = maxTop;
            }

            Deadzone = 1 - (top - minTop) / (maxTop - minTop);
        }

        private void UpdateValueBar()
        {
            // The reading fills the space above the deadzone band in proportion to where Value
            // lies between Minimum and Maximum. With Minimum 0, Maximum 255, Value 51, height 100
            // and Deadzone 0.25, percVal is 0.2, and the bar starts 25 up and is 15 high.
            double range = m_maximum - m_minimum;
            double offsetValue = m_value - m_minimum;
            double percVal = offsetValue / range;

            double availableSpace = ActualHeight * Deadzone;
            w_value.Height = (ActualHeight - availableSpace) * percVal;
            w_value.Margin = new Thickness(0, 0, 0, availableSpace);
        }

        private void UpdateSensitivityLine()
        {
            // The line sits inside the area above the band, measured down from the top.
            // Sensitivity 1 puts it at the top and 0 puts it at the band's edge. With height 200,
            // Deadzone 0.25 and Sensitivity 0.5, it is 75 from the top.
            double offset = (1 - Sensitivity) * ((1 - Deadzone) * ActualHeight);
            w_sensitivityLine.Margin = new Thickness(0, offset, 0, 0);
        }
        #endregion /* Private Methods */

        ////////////////////////////////////////////////////////////////////////
        // Event handler methods.
        #region    Event Handler Events
        private void Event_Deadzone_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // The canvas position is read from the dragged thumb, while the height added to it
            // comes from w_thumb.
            Thumb thumb = e.Source as Thumb;
            SetBoundedThumbPosition(thumb, e.VerticalChange);
        }

        private void Event_InitTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Dispatcher.Invoke(new System.Action(() =>
            {
                // A zero height means layout has not happened yet, so the timer is restarted to
                // check again 10 ms later.
                if (ActualHeight != 0)
                {
                    m_initTimer.Stop();
                    m_initTimer.Elapsed -= Event_InitTimer_Elapsed;
                    m_initTimer.Dispose();
                    m_initTimer = null;
                    // Draws the band from the current Deadzone now that sizes are known. This also
                    // redraws the bar and the line and raises DeadzoneChanged.
                    DeadzonePropertyChanged(Deadzone);
                }
                else
                {
                    m_initTimer.Start();
                }
            }));
        }
        #endregion /* Event Handler Methods */
    }
}
