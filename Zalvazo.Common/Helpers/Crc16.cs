namespace Zalvazo
{
    /// <summary>
    /// A CRC-16 with the given polynomial, initial value, reflection and final xor.
    /// </summary>
    public class Crc16
    {
        private readonly ushort m_polynomial;
        private readonly ushort m_initialValue;
        private readonly bool m_reflectIn;
        private readonly bool m_reflectOut;
        private readonly ushort m_xorOut;

        public Crc16(ushort polynomial, ushort initialValue, bool reflectIn, bool reflectOut, ushort xorOut)
        {
            m_polynomial = polynomial;
            m_initialValue = initialValue;
            m_reflectIn = reflectIn;
            m_reflectOut = reflectOut;
            m_xorOut = xorOut;
        }

        public ushort Compute(byte[] data, int offset, int count)
        {
            ushort crc = m_initialValue;

            for (int i = offset; i < offset + count; i++)
            {
                byte value = m_reflectIn ? (byte)Reflect(data[i], 8) : data[i];
                crc ^= (ushort)(value << 8);

                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ m_polynomial) : (ushort)(crc << 1);
                }
            }

            if (m_reflectOut)
            {
                crc = (ushort)Reflect(crc, 16);
            }

            return (ushort)(crc ^ m_xorOut);
        }

        private static int Reflect(int value, int bits)
        {
            int result = 0;
            for (int i = 0; i < bits; i++)
            {
                if ((value & (1 << i)) != 0)
                {
                    result |= 1 << (bits - 1 - i);
                }
            }
            return result;
        }
    }
}
