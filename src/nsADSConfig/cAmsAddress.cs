/*
 * Converts between an AMS address, given as a dotted six-part NetId string plus a port, and its
 * 8-byte packed form. GetBytes packs it, and Unpack reads the bytes back into the string and port,
 * writing each part in decimal.
 */
using System;
using System.Text;

namespace nsADSConfig
{
    public class cAmsAddress
    {
        public static int SizeOf = 8;

        public string TargetAmsNetId;
        public UInt16 TargetPort;

        public cAmsAddress()
        {
        }

        public cAmsAddress(string TargetAmsNetId, UInt16 TargetPort)
        {
            this.TargetAmsNetId = TargetAmsNetId;
            this.TargetPort = TargetPort;

            GetBytes();

        }

        ~cAmsAddress()
        { 
        }

        public byte[] GetBytes()
        { 
            //Pack AmsAddress
            byte[] bBuff = new byte[cAmsAddress.SizeOf];
            // Split runs outside the try, so a null TargetAmsNetId throws instead of being caught.
            string[] sNetIdPart = TargetAmsNetId.Split('.');

            // A missing or unparsable part stops packing at that byte, and the exception is
            // swallowed. Later bytes, the port included, stay zero, so "5.1.x.1.1.1" packs as 5,1
            // followed by six zeros.
            try
            {
                bBuff[0] = (byte)(Int16.Parse(sNetIdPart[0]));
                bBuff[1] = (byte)(Int16.Parse(sNetIdPart[1]));
                bBuff[2] = (byte)(Int16.Parse(sNetIdPart[2]));
                bBuff[3] = (byte)(Int16.Parse(sNetIdPart[3]));
                bBuff[4] = (byte)(Int16.Parse(sNetIdPart[4]));
                bBuff[5] = (byte)(Int16.Parse(sNetIdPart[5]));
                Buffer.BlockCopy(BitConverter.GetBytes(TargetPort), 0, bBuff, 6, 2);
            }
            catch
            {
                ;
            }

            return bBuff;
        }

        /// <summary>
        /// Needs eight bytes from iStartPosition: six NetId bytes, then the port at offset 6.
        /// </summary>
        public void Unpack(byte[] bBuffer, int iStartPosition)
        {
            TargetAmsNetId = bBuffer[iStartPosition + 0].ToString() + '.';
            TargetAmsNetId += bBuffer[iStartPosition + 1].ToString() + '.';
            TargetAmsNetId += bBuffer[iStartPosition + 2].ToString() + '.';
            TargetAmsNetId += bBuffer[iStartPosition + 3].ToString() + '.';
            TargetAmsNetId += bBuffer[iStartPosition + 4].ToString() + '.';
            TargetAmsNetId += bBuffer[iStartPosition + 5].ToString();
            TargetPort = BitConverter.ToUInt16(bBuffer, iStartPosition + 6);

        }
    }
}
