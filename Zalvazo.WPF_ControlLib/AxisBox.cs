/*
 * Draws a square frame with centre cross lines and, when enabled, a round pointer whose position
 * maps X and Y from their configured ranges onto the rendered width and height. Every property
 * setter invalidates the visual, so the next render pass redraws with the new values.
 */
using System.Windows;
using System.Windows.Media;

namespace Zalvazo.WPF_ControlLib
{
    /// <summary>
    /// The area of a stick (250 x 250) with a pointer at the stick's position. X and Y are placed
    /// proportionally between their minimum (left, top) and maximum (right, bottom).
    /// </summary>
    public class AxisBox : FrameworkElement
    {
        /// <summary>
        /// The pen is static, so all instances share it for the frame, the cross and the pointer
        /// outline.
        /// </summary>
        private static readonly Pen m_framePen = new Pen(Brushes.Gray, 1);
        private bool m_pointerVisible = true;
        private double m_x;
        private double m_y;
        private double m_xMinimum;
        /// <summary>
        /// The ranges default to 0 through 1, so without any configuration X and Y are already
        /// fractions of the box.
        /// </summary>
        private double m_xMaximum = 1.0;
        private double m_yMinimum;
        private double m_yMaximum = 1.0;

        public AxisBox()
        {
            Width = 250;
            Height = 250;
        }

        public bool PointerVisible
        {
            get { return m_pointerVisible; }
            set { m_pointerVisible = value; InvalidateVisual(); }
        }

        public double X
        {
            get { return m_x; }
            set { m_x = value; InvalidateVisual(); }
        }

        public double Y
        {
            get { return m_y; }
            set { m_y = value; InvalidateVisual(); }
        }

        public double X_Minimum
        {
            get { return m_xMinimum; }
            set { m_xMinimum = value; InvalidateVisual(); }
        }

        public double X_Maximum
        {
            get { return m_xMaximum; }
            set { m_xMaximum = value; InvalidateVisual(); }
        }

        public double Y_Minimum
        {
            get { return m_yMinimum; }
            set { m_yMinimum = value; InvalidateVisual(); }
        }

        public double Y_Maximum
        {
            get { return m_yMaximum; }
            set { m_yMaximum = value; InvalidateVisual(); }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            double width = ActualWidth;
            double height = ActualHeight;

            drawingContext.DrawRectangle(Brushes.Transparent, m_framePen, new Rect(0, 0, width, height));
            drawingContext.DrawLine(m_framePen, new Point(width / 2, 0), new Point(width / 2, height));
            drawingContext.DrawLine(m_framePen, new Point(0, height / 2), new Point(width, height / 2));

            if (m_pointerVisible)
            {
                // For example, X = 0.25 with the range 0..1 on a 250-wide box lands at 62.5.
                // Values outside the range are not clamped, so the pointer can sit beyond the
                // frame.
                Point pointer = new Point(Fraction(m_x, m_xMinimum, m_xMaximum) * width, Fraction(m_y, m_yMinimum, m_yMaximum) * height);
                drawingContext.DrawEllipse(Brushes.White, m_framePen, pointer, 5, 5);
            }
        }

        private static double Fraction(double value, double minimum, double maximum)
        {
            // A zero-width range would divide by zero, so it centres the pointer instead. An
            // inverted range mirrors the axis: with minimum 1 and maximum 0, a value of 0.25 gives
            // 0.75.
            return maximum == minimum ? 0.5 : (value - minimum) / (maximum - minimum);
        }
    }
}
