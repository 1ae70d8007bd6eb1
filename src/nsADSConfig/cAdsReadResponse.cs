/*
 * Reads an 8-byte response from an offset in a buffer: a 32-bit result first, then a 32-bit
 * length, both widened to UInt64.
 */
using System;

namespace nsADSConfig
{
    public class cAdsReadResponse
    {
        public static int SizeOf = 8;

        public UInt64 Result;
        public UInt64 Length;

        public cAdsReadResponse(byte[] bBuffer, int iStartPosition)
        {
            Unpack(bBuffer, iStartPosition);
        }

        public void Unpack(byte[] bBuffer, int iStartPosition)
        {
            Result = BitConverter.ToUInt32(bBuffer, iStartPosition);
            Length = BitConverter.ToUInt32(bBuffer, iStartPosition + 4);
        }
    }
}
