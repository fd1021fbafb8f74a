namespace ComposerSDK.Util
{
    /// <summary>
    /// Modbus RTU CRC-16 校验
    /// </summary>
    class CRC
    {
        /// <summary>
        /// 初值 0xFFFF，反序多项式 0xA001
        /// </summary>
        public static ushort GetKey(byte[] data)
        {
            ushort tCrc = 0xFFFF;
            foreach (byte tByte in data)
            {
                tCrc ^= tByte;
                for (int i = 0; i < 8; i++)
                {
                    tCrc = (tCrc & 1) != 0 ? (ushort)((tCrc >> 1) ^ 0xA001) : (ushort)(tCrc >> 1);
                }
            }
            return tCrc;
        }
    }
}
