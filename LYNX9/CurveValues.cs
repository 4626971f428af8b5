/*
 * Packs an axis response curve into a fixed 9-byte record and unpacks it again. Serialize turns
 * the four double settings into 16-bit values with Zalvazo.Helpers.GeneralHelpers, places them at
 * offsets 0, 2, 4 and 6, and puts the curve type in byte 8. Deserialize reads the same layout back
 * and range-checks the four 16-bit values before assigning them.
 */
using System;

namespace LYNX9
{
    /// <summary>
    /// Sub-class to hold the curve values and do some serializing to it
    /// </summary>
    public class CurveValues : Zalvazo.WPF_ControlLib.AxisResponseCurve
    {
        /// <summary>
        /// Four 16-bit fields plus one curve-type byte, so a caller writing into a larger buffer
        /// needs this many bytes from its index.
        /// </summary>
        public const int SERIALIZED_SIZE = 2 + 2 + 2 + 2 + 1;

        public CurveValues() : base() { }

        public byte[] Serialize()
        {
            byte[] result = new byte[SERIALIZED_SIZE];

            // Fractions are stored in thousandths, rounded to the nearest, e.g. 0.2504 becomes 250.
            ushort saturationX = (ushort)Math.Round(SaturationX * 1000.0);
            ushort saturationY = (ushort)Math.Round(SaturationY * 1000.0);
            ushort deadBand = (ushort)Math.Round(DeadBand * 1000.0);
            // Maps curvature from -1..1 onto 0..1000 and truncates instead of rounding: -1 gives
            // 0, -0.5 gives 250, 0 gives 500 and 0.5 gives 750.
            ushort curvature = (ushort)((Curvature + 1.0) * 500.0);

            byte[] saturationByteX = Zalvazo.Helpers.GeneralHelpers.ToByteArray(saturationX, false);
            byte[] saturationByteY = Zalvazo.Helpers.GeneralHelpers.ToByteArray(saturationY, false);
            byte[] deadBandByte = Zalvazo.Helpers.GeneralHelpers.ToByteArray(deadBand, false);
            byte[] curvatureByte = Zalvazo.Helpers.GeneralHelpers.ToByteArray(curvature, false);

            Array.Copy(saturationByteX, 0, result, 0, 2);
            Array.Copy(saturationByteY, 0, result, 2, 2);
            Array.Copy(deadBandByte, 0, result, 4, 2);
            Array.Copy(curvatureByte, 0, result, 6, 2);
            // Byte 8 holds the curve type's numeric value, which Deserialize reads back and checks
            // with Enum.IsDefined.
            result[8] = (byte)Curve;

            return result;
        }

        /// <summary>
        /// Writes the 9-byte record into data starting at index, so data must hold at least index +
        /// SERIALIZED_SIZE bytes.
        /// </summary>
        public void Serialize(byte[] data, int index)
        {
            byte[] serializeValues = Serialize();
            Array.Copy(serializeValues, 0, data, index, serializeValues.Length);
        }

        /// <summary>
        /// Reads a record written by Serialize from data at index and needs 9 bytes from there.
        /// Returns false if any 16-bit field exceeds 1000, in which case no property is changed.
        /// Also returns false if byte 8 is not a defined CurveType, but by then the four fractions
        /// have already been assigned.
        /// </summary>
        public bool Deserialize(byte[] data, int index)
        {
            ushort saturationX = Zalvazo.Helpers.GeneralHelpers.ToUShort(data, index, false);
            ushort saturationY = Zalvazo.Helpers.GeneralHelpers.ToUShort(data, index + 2, false);
            ushort deadBand = Zalvazo.Helpers.GeneralHelpers.ToUShort(data, index + 4, false);
            ushort curvature = Zalvazo.Helpers.GeneralHelpers.ToUShort(data, index + 6, false);

            if (saturationX > 1000)
                return false;
            if (saturationY > 1000)
                return false;
            if (deadBand > 1000)
                return false;
            if (curvature > 1000)
                return false;

            SaturationX = (double)saturationX / 1000.0;
            SaturationY = (double)saturationY / 1000.0;
            DeadBand = (double)deadBand / 1000.0;
            // Reverses the curvature mapping, with the subtraction done in int so it can go below
            // zero: 250 gives (250 - 500) / 500 = -0.5.
            Curvature = (double)(curvature - 500) / 500.0;
            if (Enum.IsDefined(typeof(CurveType), data[index + 8]))
                Curve = (CurveType)data[index + 8];
            else
                return false;
            return true;
        }
    }
}
