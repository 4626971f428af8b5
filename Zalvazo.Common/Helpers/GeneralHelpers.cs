/*
 * Converts between a ushort and two bytes in either byte order. The overload that returns an array
 * allocates two bytes and hands them to the in-place writer, and ToUShort reverses that writer.
 */
namespace Zalvazo.Helpers
{
    /// <summary>
    /// Two-byte conversions; littleEndian false puts the high byte first.
    /// </summary>
    public static class GeneralHelpers
    {
        public static byte[] ToByteArray(ushort value, bool littleEndian)
        {
            byte[] bytes = new byte[2];
            ToByteArray(value, littleEndian, bytes, 0);
            return bytes;
        }

        public static void ToByteArray(ushort value, bool littleEndian, byte[] destination, int index)
        {
            byte high = (byte)(value >> 8);
            byte low = (byte)value;

            // For example, 0x1234 with littleEndian true writes 0x34 and then 0x12, and with false
            // it writes 0x12 and then 0x34. The destination must have room at index and index + 1.
            destination[index] = littleEndian ? low : high;
            destination[index + 1] = littleEndian ? high : low;
        }

        public static ushort ToUShort(byte[] data, int index, bool littleEndian)
        {
            if (littleEndian)
            {
                return (ushort)(data[index] | (data[index + 1] << 8));
            }

            return (ushort)((data[index] << 8) | data[index + 1]);
        }
    }
}
