using System;

namespace Helper
{
    public static class HexEncoding
    {
        /// <summary>
        /// The bytes of a string of hex digit pairs, e.g. "036614" gives 03 66 14.
        /// </summary>
        public static byte[] GetBytes(string sHex)
        {
            byte[] bBuffer = new byte[sHex.Length / 2];
            for (int i = 0; i < bBuffer.Length; i++)
            {
                bBuffer[i] = Convert.ToByte(sHex.Substring(i * 2, 2), 16);
            }
            return bBuffer;
        }
    }
}
