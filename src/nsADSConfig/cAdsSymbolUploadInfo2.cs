using System;

namespace nsADSConfig
{
    /// <summary>
    /// Symbol upload info block: six 32-bit little-endian counters, 24 bytes in all.
    /// </summary>
    public class cAdsSymbolUploadInfo2
    {
        public static int SizeOf = 24;
        
        public UInt64 nSymbols;   //Number of symbols
        public UInt64 nSymSize;   //Length of symbol information in [byte]
        public UInt64 nDatatypes; //Number of data types
        public UInt64 nDatatypeSize;//Length of data type information in [byte]
        public UInt64 nMaxDynSymbols; //Maximum number of dynamic symbols possible
        public UInt64 nUsedDynSymbols;//Number of used dynamic symbols

        public cAdsSymbolUploadInfo2(byte[] bBuffer, int iStartPosition)
        {
            Unpack(bBuffer, iStartPosition);
        }

        /// <summary>
        /// Requires at least 24 bytes from iStartPosition; each field is widened from UInt32, so
        /// its top 32 bits are always zero.
        /// </summary>
        public void Unpack(byte[] bBuffer, int iStartPosition)
        {
            nSymbols = BitConverter.ToUInt32(bBuffer, iStartPosition);
            nSymSize = BitConverter.ToUInt32(bBuffer, iStartPosition + 4);
            nDatatypes = BitConverter.ToUInt32(bBuffer, iStartPosition + 8);
            nDatatypeSize = BitConverter.ToUInt32(bBuffer, iStartPosition + 12);
            nMaxDynSymbols = BitConverter.ToUInt32(bBuffer, iStartPosition + 16);
            nUsedDynSymbols = BitConverter.ToUInt32(bBuffer, iStartPosition + 20);
        }
    }
}
