using System;
using System.Windows;
using System.Windows.Controls;
using Pr0fileEditorForms;

namespace Zalvazo.Branding.Mainstream
{
    /// <summary>
    /// Picks a timeout in seconds, in whole minutes up to MaximumTimeout.
    /// </summary>
    public class AdjustableTimer : UserControl
    {
        private readonly Slider m_slider = new Slider();
        private readonly TextBlock m_text = new TextBlock();

        public AdjustableTimer()
        {
            m_slider.Minimum = 0;
            m_slider.Maximum = MaximumTimeout;
            m_slider.TickFrequency = 60;
            m_slider.SmallChange = 60;
            m_slider.LargeChange = 600;
            m_slider.IsSnapToTickEnabled = true;

            StackPanel panel = new StackPanel();
            panel.Children.Add(m_slider);
            panel.Children.Add(m_text);
            Content = panel;

            ApplyLocalizationStrings();
            // Hooked last, so building the control raises nothing.
            m_slider.ValueChanged += Event_Slider_ValueChanged;
        }

        public event EventHandler ValueChanged;

        public uint MaximumTimeout
        {
            get { return 3600; }
        }

        public uint Value
        {
            get { return (uint)m_slider.Value; }
            set { m_slider.Value = value; }
        }

        public void ApplyLocalizationStrings()
        {
            uint minutes = Value / 60;
            m_text.Text = minutes + " " + (minutes == 1 ? Localize.Minute : Localize.Minutes);
        }

        private void Event_Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ApplyLocalizationStrings();

            if (ValueChanged != null)
                ValueChanged(this, EventArgs.Empty);
        }
    }
}
