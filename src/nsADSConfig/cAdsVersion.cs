/*
 * Holds a 4-byte ADS version record read from a buffer offset: a version byte, a revision byte,
 * then a 16-bit build number.
 */
using System;

namespace nsADSConfig
{
    public class cAdsVersion
    {
        public static int SizeOf = 4;

        public byte bVersion;
        public byte bRevision;
        public Int16 iBuild;

        public cAdsVersion()
        {
        }

        public cAdsVersion(byte[] bBuffer, int iStartPosition)
        {
            Unpack(bBuffer, iStartPosition);
        }

        public void Unpack(byte[] bBuffer, int iStartPosition)
        {
            bVersion = bBuffer[iStartPosition];
            bRevision = bBuffer[iStartPosition + 1];
            // The build number takes bytes 2 and 3 in the machine's byte order.
            iBuild = BitConverter.ToInt16(bBuffer, iStartPosition + 2);
        }
    }
}
