/*
 * Packs index group, index offset and length into a 12-byte request, four bytes each, in that
 * order.
 */
using System;
using System.Text;

namespace nsADSConfig
{
    public class cAdsReadRequest
    {
        public static int SizeOf = 12;

        public UInt64 IndexGroup;
        public UInt64 IndexOffset;
        public UInt64 Length;

        public cAdsReadRequest(UInt64 ulIndexGroup, UInt64 ulIndexOffset, UInt64 ulLength)
        {
            IndexGroup = ulIndexGroup;
            IndexOffset = ulIndexOffset;
            Length = ulLength;
        }

        public byte[] GetBytes()
        { 
            //Pack AdsReadRequest
            byte[] bBuff = new byte[cAdsReadRequest.SizeOf];
            // Each UInt64 contributes its first four BitConverter bytes, which are the low 32 bits
            // on little-endian hardware.
            Buffer.BlockCopy(BitConverter.GetBytes(IndexGroup), 0, bBuff, 0, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(IndexOffset), 0, bBuff, 4, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(Length), 0, bBuff, 8, 4);
            return bBuff;
        }
    }
}
