using System;

namespace Zalvazo.WPF_ControlLib
{
    /// <summary>
    /// The response curve of one axis. Inputs and outputs are fractions of the axis travel from
    /// its rest position: inputs up to DeadBand give 0, inputs from SaturationX on give
    /// SaturationY, and in between the output rises from 0 to SaturationY along the curve.
    /// </summary>
    public class AxisResponseCurve
    {
        /// <summary>
        /// The shape between dead band and saturation: output = t to the power 4^-Curvature, so
        /// 0 is straight, positive values answer faster near the start, negative ones slower.
        /// </summary>
        public enum CurveType : byte
        {
            Power = 0
        }

        public double SaturationX { get; set; }
        public double SaturationY { get; set; }
        public double DeadBand { get; set; }
        public double Curvature { get; set; }
        public CurveType Curve { get; set; }

        /// <summary>
        /// The lookup table: 2^valueSize entries (entry i is the input i / (entries - 1)), each
        /// the output scaled to 0..2^valueSize-1, in (valueSize + 7) / 8 bytes, high byte first.
        /// </summary>
        public byte[] GetResponseCurveData(int valueSize)
        {
            int entries = 1 << valueSize;
            int entrySize = (valueSize + 7) / 8;
            int maximum = entries - 1;
            byte[] data = new byte[entries * entrySize];

            for (int i = 0; i < entries; i++)
            {
                int value = (int)Math.Round(Response((double)i / maximum) * maximum);
                for (int b = 0; b < entrySize; b++)
                    data[i * entrySize + b] = (byte)(value >> (8 * (entrySize - 1 - b)));
            }
            return data;
        }

        private double Response(double input)
        {
            if (input <= DeadBand)
                return 0.0;
            if (input >= SaturationX)
                return SaturationY;

            double t = (input - DeadBand) / (SaturationX - DeadBand);
            return Math.Pow(t, Math.Pow(4.0, -Curvature)) * SaturationY;
        }
    }
}
