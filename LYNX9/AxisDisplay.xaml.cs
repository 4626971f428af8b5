using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.Timers;
using Zalvazo;

namespace LYNX9
{
	public partial class AxisDisplay : UserControl
	{
		private Timer m_initTimer;

		public static readonly DependencyProperty InnerDeadzoneProperty = DependencyProperty.Register
			("InnerDeadzone", typeof(double), typeof(AxisDisplay),
				new PropertyMetadata(0.0, new PropertyChangedCallback(InnerDeadzonePropertyChanged)));
		public static readonly DependencyProperty OuterDeadzoneProperty = DependencyProperty.Register
			("OuterDeadzone", typeof(double), typeof(AxisDisplay),
			new PropertyMetadata(1.0, new PropertyChangedCallback(OuterDeadzonePropertyChanged)));
		public static readonly DependencyProperty XSensitivityProperty = DependencyProperty.Register
			("XSensitivity", typeof(double), typeof(AxisDisplay),
				new PropertyMetadata(1.0, new PropertyChangedCallback(XSensitivityPropertyChanged)));
		public static readonly DependencyProperty YSensitivityProperty = DependencyProperty.Register
			("YSensitivity", typeof(double), typeof(AxisDisplay),
				new PropertyMetadata(1.0, new PropertyChangedCallback(YSensitivityPropertyChanged)));

		public static readonly RoutedEvent InnerDeadzoneChangedEvent =
			EventManager.RegisterRoutedEvent("InnerDeadzoneChanged", RoutingStrategy.Bubble,
				typeof(RoutedEventHandler), typeof(AxisDisplay));
		public static readonly RoutedEvent OuterDeadzoneChangedEvent =
			EventManager.RegisterRoutedEvent("OuterDeadzoneChanged", RoutingStrategy.Bubble,
				typeof(RoutedEventHandler), typeof(AxisDisplay));
		public static readonly RoutedEvent XSensitivityChangedEvent =
			EventManager.RegisterRoutedEvent("XSensitivityChanged", RoutingStrategy.Bubble,
				typeof(RoutedEventHandler), typeof(AxisDisplay));
		public static readonly RoutedEvent YSensitivityChangedEvent =
			EventManager.RegisterRoutedEvent("YSensitivityChanged", RoutingStrategy.Bubble,
				typeof(RoutedEventHandler), typeof(AxisDisplay));

		/// <summary>
		/// One args instance per event, reused for every raise; Handled is cleared before each.
		/// </summary>
		private RoutedEventArgs w_innerDeadzoneChangedEventArgs =
			new RoutedEventArgs(AxisDisplay.InnerDeadzoneChangedEvent);
		private RoutedEventArgs w_outerDeadzoneChangedEventArgs =
			new RoutedEventArgs(AxisDisplay.OuterDeadzoneChangedEvent);
		private RoutedEventArgs w_xSensitivityChangedEventArgs =
			new RoutedEventArgs(AxisDisplay.XSensitivityChangedEvent);
		private RoutedEventArgs w_ySensitivityChangedEventArgs =
			new RoutedEventArgs(AxisDisplay.YSensitivityChangedEvent);

		private enum Deadzone { Outer, Inner }

		#region Events

		public event RoutedEventHandler InnerDeadzoneChanged
		{
			add { AddHandler(AxisDisplay.InnerDeadzoneChangedEvent, value); }
			remove { RemoveHandler(AxisDisplay.InnerDeadzoneChangedEvent, value); }
		}

		public event RoutedEventHandler OuterDeadzoneChanged
		{
			add { AddHandler(AxisDisplay.OuterDeadzoneChangedEvent, value); }
			remove { RemoveHandler(AxisDisplay.OuterDeadzoneChangedEvent, value); }
		}

		public event RoutedEventHandler XSensitivityChanged
		{
			add { AddHandler(AxisDisplay.XSensitivityChangedEvent, value); }
			remove { RemoveHandler(AxisDisplay.XSensitivityChangedEvent, value); }
		}

		public event RoutedEventHandler YSensitivityChanged
		{
			add { AddHandler(AxisDisplay.YSensitivityChangedEvent, value); }
			remove { RemoveHandler(AxisDisplay.YSensitivityChangedEvent, value); }
		}

		#endregion

		#region Properties

		[Category("AxisDisplay")]
		public bool PointerVisible
		{
			get { return w_axisBox.PointerVisible; }
			set { w_axisBox.PointerVisible = value; }
		}

		/// <summary>
		/// The X coordinate of the axial data
		/// </summary>
		[Category("AxisDisplay")]
		public int X
		{
			// Returns the translated box position, not the value last assigned.
			get { return (int)w_axisBox.X; }
			set
			{
				// The label shows the raw input, not the translated position.
				w_xValueLabel.Content = value;
				
				// No translation needed, just bump it to the center
				int minimum = (int)w_axisBox.X_Minimum;
				int range = (int)(w_axisBox.X_Maximum - w_axisBox.X_Minimum);
				int half = range >> 1;

				// Compared against minimum plus half the range, the value CenterPointer sets.
				if (value == minimum + half)
				{
					w_axisBox.X = minimum + half;
					return;
				}
				else
				{
					double scaledInnerDeadzone =	w_innerDeadzone.Width / w_axisBox.Width;
					double scaledOuterDeadzone =	1 - scaledInnerDeadzone;
					// The fraction runs 0..1 from the minimum to the maximum.
					double valueFraction =			(double)(value - minimum) / range;
					double translatedTo;

					// From inner deadzone size to 100%, 100% value is the outer deadzone size
					// E.g. We have a 60% deadzone. The fraction of the input is 0.5 (in this case half of
					// range, so 50%). So we know that because we have 40% left and half way,
					// means the value is between 60% - 80%. Therefore we just scale outer deadzone size
					// - 60% to complement the inner deadzone size, multiply by the valueFraction and add
					// the half way mark along with half the outer deadzone size
					if (valueFraction < 0.5)
						translatedTo = scaledOuterDeadzone * valueFraction;
					else
					{
						valueFraction -= 0.5;
						// E.g. an inner circle 60 wide in a 200-wide box gives 0.3 inner and 0.7
						// outer. A fraction of 0.25 maps to 0.175, and 0.75 maps to 0.5 + 0.15 +
						// 0.175 = 0.825. The band 0.35..0.65 is skipped, so the pointer jumps over
						// the inner dead zone.
						translatedTo = 0.5 + scaledInnerDeadzone / 2 + scaledOuterDeadzone * valueFraction;
					}

					// The cast truncates, so with a range of 1000 the value 0.175 gives 175, placed
					// past the minimum.
					Int32 axisValue = (Int32)(range * translatedTo);
					w_axisBox.X = minimum + axisValue;
				}
			}
		}

		[Category("AxisDisplay")]
		public int XMaximum
		{
			get { return (int)w_axisBox.X_Maximum; }
			set { w_axisBox.X_Maximum = value; }
		}

		[Category("AxisDisplay")]
		public int XMinimum
		{
			get { return (int)w_axisBox.X_Minimum; }
			set { w_axisBox.X_Minimum = value; }
		}

		/// <summary>
		/// The Y coordinate of the axial data
		/// </summary>
		[Category("AxisDisplay")]
		public int Y
		{
			get { return (int)w_axisBox.Y; }
			set
			{
				w_yValueLabel.Content = value;

				// No translation needed, just bump it to the center
				int minimum = (int)w_axisBox.Y_Minimum;
				int range = (int)(w_axisBox.Y_Maximum - w_axisBox.Y_Minimum);
				int half = range >> 1;

				if (value == minimum + half)
				{
					w_axisBox.Y = minimum + half;
					return;
				}
				else
				{
					double scaledInnerDeadzone =	w_innerDeadzone.Height / w_axisBox.Height;
					double scaledOuterDeadzone =	1 - scaledInnerDeadzone;
					double valueFraction =			(double)(value - minimum) / range;
					double translatedTo;

					// From inner deadzone size to 100%, 100% value is the outer deadzone size
					// E.g. We have a 60% deadzone. The fraction of the input is 0.5 (in this case half of
					// range, so 50%). So we know that because we have 40% left and half way,
					// means the value is between 60% - 80%. Therefore we just scale outer deadzone size
					// - 60% to complement the inner deadzone size, multiply by the valueFraction and add
					// the half way mark along with half the outer deadzone size
					if (valueFraction < 0.5)
						translatedTo = scaledOuterDeadzone * valueFraction;
					else
					{
						valueFraction -= 0.5;
						translatedTo = 0.5 + scaledInnerDeadzone / 2 + scaledOuterDeadzone * valueFraction;
					}

					Int32 axisValue = (Int32)(range * translatedTo);
					w_axisBox.Y = minimum + axisValue;
				}
			}
		}

		[Category("AxisDisplay")]
		public int YMaximum
		{
			get { return (int)w_axisBox.Y_Maximum; }
			set { w_axisBox.Y_Maximum = value; }
		}

		[Category("AxisDisplay")]
		public int YMinimum
		{
			get { return (int)w_axisBox.Y_Minimum; }
			set { w_axisBox.Y_Minimum = value; }
		}

		/// <summary>
		/// Inner deadzone range. Between 0.0 and 1.0 where 0.0 is 0% and 1.0 is 100%
		/// </summary>
		[Category("AxisDisplay")]
		[DisplayName("Inner deadzone")]
		public double InnerDeadzone
		{
			get { return (double) GetValue(AxisDisplay.InnerDeadzoneProperty); }
			set { SetValue(AxisDisplay.InnerDeadzoneProperty, value); }
		}

		/// <summary>
		/// Outer deadzone range. Between 0.0 and 1.0 where 0.0 is 0% and 1.0 is 100%
		/// </summary>
		[Category("AxisDisplay")]
		[DisplayName("Outer deadzone")]
		public double OuterDeadzone
		{
			get { return (double)GetValue(AxisDisplay.OuterDeadzoneProperty); }
			set { SetValue(AxisDisplay.OuterDeadzoneProperty, value); }
		}

		/// <summary>
		/// X Sensitivity. Between 0.0 and 1.0 where 0.0 is 0% and 1.0 is 100%
		/// </summary>
		[Category("AxisDisplay")]
		[DisplayName("X Axis Sensitivity")]
		public double XSensitivity
		{
			get { return (double)GetValue(AxisDisplay.XSensitivityProperty); }
			set { SetValue(AxisDisplay.XSensitivityProperty, value); }
		}

		/// <summary>
		/// Y Sensitivity. Between 0.0 and 1.0 where 0.0 is 0% and 1.0 is 100%
		/// </summary>
		[Category("AxisDisplay")]
		[DisplayName("Y Axis Sensitivity")]
		public double YSensitivity {
			get { return (double) GetValue(AxisDisplay.YSensitivityProperty); }
			set { SetValue(AxisDisplay.YSensitivityProperty, value); }
		}

		/// <summary>
		/// Zero until the grid has been laid out.
		/// </summary>
		private double WorkingHeight {
			get { return w_axisUi.ActualHeight; }
		}

		#endregion

		public AxisDisplay()
		{
			InitializeComponent();
			PointerVisible = false;
			// The outer default is 1.0, so this runs its callback before layout, while
			// WorkingHeight is still 0. The inner value equals its default and runs nothing. The
			// init timer redraws both once there is a height.
			OuterDeadzone = 0.0;
			InnerDeadzone = 0.0;
		}

		/// <summary>
		/// Overridden to queue an event after the control has been initialised
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// One-shot 10 ms timer. AutoReset is off, and the handler restarts it until the
			// control has a height.
			m_initTimer = new Timer(10);
			m_initTimer.Elapsed += Event_InitTimer_Elapsed;
			m_initTimer.AutoReset = false;
			m_initTimer.Start();
		}

		public void CenterPointer()
		{
			// Midpoint offset by the minimum. E.g. 0..1023 gives 511.
			X = (XMaximum - XMinimum) / 2 + XMinimum;
			Y = (YMaximum - YMinimum) / 2 + YMinimum;
		}

		private static void InnerDeadzonePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((AxisDisplay)d).InnerDeadzonePropertyChanged((double)e.NewValue);
		}

		private static void OuterDeadzonePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((AxisDisplay)d).OuterDeadzonePropertyChanged((double)e.NewValue);
		}

		private static void XSensitivityPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((AxisDisplay)d).XSensitivityPropertyChanged((double)e.NewValue);
		}

		private static void YSensitivityPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((AxisDisplay)d).YSensitivityPropertyChanged((double)e.NewValue);
		}

		private void InnerDeadzonePropertyChanged(double value)
		{
			// Out-of-range values are not drawn and raise no event, but the property still holds
			// them.
			if (value < 0 || value > 1)
				return;

			double workingHeight = WorkingHeight;
			double deadzoneSize = workingHeight * value;
			// E.g. height 300, value 0.2, thumb 16: 150 * 0.8 - 16 = 104. The thumb's bottom edge
			// sits on the top of the 60-high circle at 120.
			double top = workingHeight / 2 * ((value - 1) * -1) - w_innerDeadzoneThumb.Height;

			Canvas.SetTop(w_innerDeadzoneThumb, top);
			w_innerDeadzone.Width = deadzoneSize;
			w_innerDeadzone.Height = deadzoneSize;

			double outerDeadzone = 1 - value;

			// Just to satisfy the > 1.0 check for the outer deadzone
			if (outerDeadzone < OuterDeadzone)
				OuterDeadzone = outerDeadzone;

			UpdateDeadzoneFill();
			UpdateSensitivity();

			w_innerDeadzoneChangedEventArgs.Handled = false;
			this.RaiseEvent(w_innerDeadzoneChangedEventArgs);
		}

		private void OuterDeadzonePropertyChanged(double value)
		{
			if (value < 0 || value > 1)
				return;

			double workingHeight = WorkingHeight;
			double deadzoneSize = workingHeight - workingHeight * value;
			// E.g. height 300, value 0.2, thumb 16: 300 - 16 - 30 = 254. The thumb's bottom edge
			// sits on the bottom of the 240-high circle at 270.
			double top = workingHeight - w_outerDeadzoneThumb.Height - (workingHeight / 2 * value);

			Canvas.SetTop(w_outerDeadzoneThumb, top);
			w_outerDeadzone.Width = deadzoneSize;
			w_outerDeadzone.Height = deadzoneSize;

			double innerDeadzone = 1 - value;

			// Just to satisfy the > 1.0 check for the inner deadzone
			if (InnerDeadzone > innerDeadzone)
				InnerDeadzone = innerDeadzone;

			UpdateDeadzoneFill();
			UpdateSensitivity();

			w_outerDeadzoneChangedEventArgs.Handled = false;
			this.RaiseEvent(w_outerDeadzoneChangedEventArgs);
		}

		private void XSensitivityPropertyChanged(double value)
		{
			if (value < 0 || value > 1)
				return;

			XSensitivity = value;
			UpdateSensitivity();

			w_xSensitivityChangedEventArgs.Handled = false;
			this.RaiseEvent(w_xSensitivityChangedEventArgs);
		}

		private void YSensitivityPropertyChanged(double value)
		{
			if (value < 0 || value > 1)
				return;

			YSensitivity = value;
			UpdateSensitivity();

			w_ySensitivityChangedEventArgs.Handled = false;
			this.RaiseEvent(w_ySensitivityChangedEventArgs);
		}

		private double OuterToInnerValue(double value)
		{
			return (value - 0.5) * 2;
		}

		private double InnerToOuterValue(double value)
		{
			return value / 2 + 0.5;
		}

		private void UpdateDeadzoneFill()
		{
			// Half the gap between the circles fills the ring. E.g. outer 240 and inner 60 give a
			// stroke of 90.
			w_deadzoneFill.StrokeThickness = (w_outerDeadzone.Height - w_innerDeadzone.Height) / 2;
		}

		private void UpdateSensitivity()
		{
			double xSpace = w_outerDeadzone.Width - w_innerDeadzone.Width;
			double ySpace = w_outerDeadzone.Height - w_innerDeadzone.Height;
			// Sensitivity 0 puts the ring on the inner circle, and 1 puts it on the outer circle.
			// E.g. inner 60, outer 240, sensitivity 0.5 gives 150.
			double xSize = XSensitivity * xSpace;
			double ySize = YSensitivity * ySpace;

			w_sensitivity.Width = w_innerDeadzone.Width + xSize;
			w_sensitivity.Height = w_innerDeadzone.Height + ySize;
		}

		/// <summary>
		/// Clamps the dragged top into the thumb's travel range and converts it to 0..1. The inner
		/// thumb runs from -thumb.Height (value 1) to half height (value 0). The outer thumb runs
		/// from half height (value 1) to the bottom (value 0).
		/// </summary>
		private double SetBoundedThumbPosition(Thumb thumb, double verticalChange, Deadzone deadzone)
		{
			// The thumb is not moved here. Setting the property repositions it through
			// Canvas.SetTop in the changed callback.
			double top = Canvas.GetTop(thumb) + verticalChange;
			double max = 0;
			double min = 0;
			double returnValue;

			switch (deadzone)
			{
				case Deadzone.Inner:
				{
					max = WorkingHeight / 2 - thumb.Height;
					min = -thumb.Height;
					break;
				}
				case Deadzone.Outer:
				{
					max = WorkingHeight - thumb.Height;
					min = WorkingHeight / 2 - thumb.Height;
					break;
				}
			}

			if (top < min)
				top = min;

			if (top > max)
				top = max;

			// max - min is WorkingHeight / 2 for both thumbs.
			returnValue = (top - min) / (max - min);

			switch (deadzone)
			{
				case Deadzone.Inner: InnerDeadzone = 1 - returnValue; break;
				case Deadzone.Outer: OuterDeadzone = 1 - returnValue; break;
			}

			return top;
		}

		# region Event handlers

		private void Event_InnerDeadzone_DragDelta(Object sender, DragDeltaEventArgs e)
		{
			Thumb senderThumb = e.Source as Thumb;
			double verticalChange = e.VerticalChange;

			SetBoundedThumbPosition(senderThumb, verticalChange, Deadzone.Inner);
		}

		private void Event_OuterDeadzone_DragDelta(Object sender, DragDeltaEventArgs e)
		{
			Thumb senderThumb = e.Source as Thumb;
			double verticalChange = e.VerticalChange;

			SetBoundedThumbPosition(senderThumb, verticalChange, Deadzone.Outer);
		}

		/// <summary>
		/// Initialisation hack. Reapplies the deadzone properties once the control has a height.
		/// </summary>
		private void Event_InitTimer_Elapsed(Object sender, ElapsedEventArgs e)
		{
			// System.Timers.Timer raises Elapsed on a thread-pool thread, so all control access is
			// marshalled onto the dispatcher thread.
			Dispatcher.Invoke(new Action(() => {
				// ActualHeight is 0 until the first layout pass. Until then, retry every 10 ms
				// instead of drawing with zero sizes.
				if (ActualHeight != 0)
				{
					m_initTimer.Stop();
					m_initTimer.Elapsed -= Event_InitTimer_Elapsed;
					m_initTimer.Dispose();
					m_initTimer = null;

					// Called directly because assigning an unchanged value to a dependency
					// property does not run its changed callback.
					OuterDeadzonePropertyChanged(OuterDeadzone);
					InnerDeadzonePropertyChanged(InnerDeadzone);
				}
				else
				{
					m_initTimer.Start();
				}
			}));
		}

		#endregion
	}
}
