namespace CRC
{
    /// <summary>
    /// Modbus CRC-16 (reflected polynomial 0xA001), folded one byte at a time.
    /// </summary>
    class CRCModbus
    {
        public int CRCCheck(int crc, byte data)
        {
            crc ^= data;
            for (int i = 0; i < 8; i++)
            {
                if ((crc & 0x0001) != 0)
                {
                    crc = (crc >> 1) ^ 0xA001;
                }
                else
                {
                    crc >>= 1;
                }
            }
            return crc;
        }
    }
}
