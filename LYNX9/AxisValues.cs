using System;

namespace LYNX9
{
    /// <summary>
    /// The values of one preset of an axis pair, each 0..1. For sticks 1/2 are the X/Y
    /// sensitivity and the inner/outer deadzone, for triggers the L2/R2 sensitivity and deadzone.
    /// </summary>
    public class AxisValues
    {
        public enum Response
        {
            Normal,
            Precision,
            Twitch,
        };

        public enum ValueGroup
        {
            Sticks,
            Triggers,
        };

        /// <summary>
        /// Curvature of the response curve for Twitch; Precision uses the negative.
        /// </summary>
        const double RESPONSE_CURVATURE = 0.5;

        public double Sensitivity1 { get; set; }
        public double Sensitivity2 { get; set; }
        public double Deadband1 { get; set; }
        public double Deadband2 { get; set; }
        public Response ResponseMode { get; set; }

        public AxisValues Clone()
        {
            return (AxisValues)MemberwiseClone();
        }

        /// <summary>
        /// Sensitivity is the curve's output at saturation and the deadzone its dead band. A stick's
        /// outer deadzone is the travel left after saturation; both stick axes share the deadzones.
        /// </summary>
        public void ExportValues(out CurveValues axis1, out CurveValues axis2, ValueGroup group)
        {
            if (group == ValueGroup.Sticks)
            {
                axis1 = MakeCurve(Sensitivity1, Deadband1, 1.0 - Deadband2);
                axis2 = MakeCurve(Sensitivity2, Deadband1, 1.0 - Deadband2);
            }
            else
            {
                axis1 = MakeCurve(Sensitivity1, Deadband1, 1.0);
                axis2 = MakeCurve(Sensitivity2, Deadband2, 1.0);
            }
        }

        public void ImportValues(CurveValues axis1, CurveValues axis2, ValueGroup group)
        {
            Sensitivity1 = axis1.SaturationY;
            Sensitivity2 = axis2.SaturationY;
            Deadband1 = axis1.DeadBand;

            if (group == ValueGroup.Sticks)
            {
                Deadband2 = Math.Round(1.0 - axis1.SaturationX, 3);
            }
            else
            {
                Deadband2 = axis2.DeadBand;
            }

            if (axis1.Curvature > 0.0)
            {
                ResponseMode = Response.Twitch;
            }
            else if (axis1.Curvature < 0.0)
            {
                ResponseMode = Response.Precision;
            }
            else
            {
                ResponseMode = Response.Normal;
            }
        }

        CurveValues MakeCurve(double sensitivity, double deadband, double saturation)
        {
            CurveValues curve = new CurveValues();

            curve.SaturationX = saturation;
            curve.SaturationY = sensitivity;
            curve.DeadBand = deadband;

            switch (ResponseMode)
            {
                case Response.Twitch: curve.Curvature = RESPONSE_CURVATURE; break;
                case Response.Precision: curve.Curvature = -RESPONSE_CURVATURE; break;
            }

            return curve;
        }

        #region Value equality
        /// <summary>
        /// Equal when all five values are; AxisSetting compares presets with their saved clones.
        /// </summary>
        public static bool operator ==(AxisValues left, AxisValues right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
            {
                return false;
            }

            return left.Sensitivity1 == right.Sensitivity1 && left.Sensitivity2 == right.Sensitivity2 &&
                left.Deadband1 == right.Deadband1 && left.Deadband2 == right.Deadband2 &&
                left.ResponseMode == right.ResponseMode;
        }

        public static bool operator !=(AxisValues left, AxisValues right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return this == (obj as AxisValues);
        }

        public override int GetHashCode()
        {
            return Sensitivity1.GetHashCode() ^ Sensitivity2.GetHashCode() ^ Deadband1.GetHashCode() ^
                Deadband2.GetHashCode() ^ ResponseMode.GetHashCode();
        }
        #endregion
    }
}
