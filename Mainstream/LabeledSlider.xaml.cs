using System.Windows;
using System.Windows.Controls;

namespace Zalvazo.Branding.Mainstream
{
    /// <summary>
    /// A slider with its title above it. The range is 0..1 unless set.
    /// </summary>
    public partial class LabeledSlider : Slider
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(LabeledSlider));

        public LabeledSlider()
        {
            InitializeComponent();

            Minimum = 0.0;
            Maximum = 1.0;
            LargeChange = 0.1;
            SmallChange = 0.01;
        }

        /// <summary>
        /// Raised on every change of Value, with this slider as sender.
        /// </summary>
        public new event RoutedEventHandler ValueChanged;

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);

            if (ValueChanged != null)
                ValueChanged(this, new RoutedEventArgs());
        }
    }
}
