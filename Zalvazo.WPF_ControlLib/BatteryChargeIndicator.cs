/*
 * Renders a battery outline with a terminal nub, a fill bar proportional to the charge, and a
 * lightning bolt while charging. Everything except the bolt is drawn in the Foreground brush. Both
 * setters are write-only: they store the value and invalidate, so all drawing happens in OnRender.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Zalvazo.WPF_ControlLib
{
    /// <summary>
    /// A battery drawn in Foreground, filled to Value percent, with a bolt while charging.
    /// </summary>
    public class BatteryChargeIndicator : Control
    {
        private int m_value;
        private bool m_isCharging;

        public BatteryChargeIndicator()
        {
            Width = 30;
        }

        /// <summary>
        /// The charge in percent (0..100).
        /// </summary>
        public int Value
        {
            set { m_value = value; InvalidateVisual(); }
        }

        public bool IsCharging
        {
            set { m_isCharging = value; InvalidateVisual(); }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            double width = ActualWidth;
            double height = ActualHeight;
            // At the 4-pixel minimum height, height - 4 keeps the fill rectangle's height from
            // going negative.
            if (width < 4 || height < 4)
                return;

            Pen pen = new Pen(Foreground, 1);
            // The last 3 pixels of width hold the terminal, which is half the height tall and
            // centred vertically.
            double body = width - 3;
            // The 0.5 offsets put the 1-pixel outline on pixel centres so it renders crisply.
            drawingContext.DrawRectangle(null, pen, new Rect(0.5, 0.5, body - 1, height - 1));
            drawingContext.DrawRectangle(Foreground, null, new Rect(body, height / 4, 3, height / 2));

            // Value is clamped to 0..100 first. For example, Width 30 gives a body of 27, so 50
            // percent fills (27 - 4) * 0.5 = 11.5 pixels inside a 2-pixel margin.
            double level = System.Math.Max(0, System.Math.Min(100, m_value)) / 100.0;
            drawingContext.DrawRectangle(Foreground, null, new Rect(2, 2, (body - 4) * level, height - 4));

            if (m_isCharging)
            {
                StreamGeometry bolt = new StreamGeometry();
                using (StreamGeometryContext context = bolt.Open())
                {
                    // The bolt's x positions scale with the body width and its y positions with
                    // the height, so it keeps its shape when the control is resized. The figure is
                    // closed and filled.
                    context.BeginFigure(new Point(body * 0.55, 1), true, true);
                    context.LineTo(new Point(body * 0.35, height * 0.55), true, false);
                    context.LineTo(new Point(body * 0.5, height * 0.55), true, false);
                    context.LineTo(new Point(body * 0.45, height - 1), true, false);
                    context.LineTo(new Point(body * 0.65, height * 0.45), true, false);
                    context.LineTo(new Point(body * 0.5, height * 0.45), true, false);
                }
                drawingContext.DrawGeometry(Brushes.Gold, new Pen(Brushes.Black, 0.5), bolt);
            }
        }
    }
}
