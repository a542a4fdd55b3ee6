namespace Masque1GImageLib
{
    /// <summary>
    /// CRC-16/CCITT engine: polynomial 0x1021, initial value 0xFFFF, most significant bit first,
    /// no final XOR. It is fed one byte a call; running it over data followed by its own CRC,
    /// high byte first, leaves 0.
    /// </summary>
    public class CRC
    {
        private const uint Polynomial = 0x1021;

        public uint InitCRCEngine()
        {
            return 0xFFFF;
        }

        public uint CalCRCEngine(uint crc, byte b)
        {
            crc ^= (uint)b << 8;

            for (int i = 0; i < 8; i++)
            {
                if ((crc & 0x8000) != 0)
                {
                    crc = (crc << 1) ^ Polynomial;
                }
                else
                {
                    crc <<= 1;
                }
            }

            return crc & 0xFFFF;
        }
    }
}
