namespace BraneRio
{
    /// <summary>
    /// CRC-16 of the reader's frames: polynomial 0x1021, initial value 0xFFFF, no reflection and
    /// no final xor.
    /// </summary>
    public static class CRC16Util
    {
        /// <summary>
        /// Returns the CRC of all the bytes, high byte first.
        /// </summary>
        public static byte[] makeCrc16_1021(byte[] data)
        {
            int crc = 0xFFFF;
            foreach (byte b in data)
            {
                crc ^= b << 8;
                for (int i = 0; i < 8; i++)
                {
                    if ((crc & 0x8000) != 0)
                        crc = ((crc << 1) ^ 0x1021) & 0xFFFF;
                    else
                        crc = (crc << 1) & 0xFFFF;
                }
            }
            return new byte[] { (byte)(crc >> 8), (byte)crc };
        }
    }
}
