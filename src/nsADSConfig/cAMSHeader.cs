/*
 * Converts a 32-byte AMS header to and from fields: two NetIds with their ports, then the command
 * id, state flags, length, error code and invoke id. GetBytes packs the fields, reading each NetId
 * as six dot-separated decimal numbers. UnpackHeader, also run by the buffer constructor, reads
 * them back from an offset into a larger buffer and writes the NetIds in the same dotted form.
 * Multi-byte values go through BitConverter and so follow the machine's byte order.
 */
using System;
using System.Text;

namespace nsADSConfig
{
    public class cAMSHeader
    {
        /// <summary>
        /// Byte size of the packed header and of the buffer GetBytes returns; UnpackHeader needs
        /// this many bytes from its start position.
        /// </summary>
        public static int SizeOf = 32;

        public string TargetAmsNetId;
        public UInt16 TargetPort;
        public string SourceAmsNetId;
        public UInt16 SourcePort;
        public UInt16 CommandId;
        public UInt16 StateFlags;
        /// <summary>
        /// Length, ErrorCode and InvokeId are held as UInt64 but take four bytes each in the packed
        /// form.
        /// </summary>
        public UInt64 Length;
        public UInt64 ErrorCode;
        public UInt64 InvokeId;

        public cAMSHeader()
        {
        }

        public cAMSHeader(byte[] bBuffer, int iStartPosition)
        {
            UnpackHeader(bBuffer, iStartPosition);
        }
        public byte[] GetBytes()
        { 
            //Pack ADSHeader
            byte[] bBuff = new byte[cAMSHeader.SizeOf];

            //Target NetId
            string[] sNetIdPart = TargetAmsNetId.Split('.');
            // Each part is parsed as Int16 and cast to byte, keeping its low 8 bits, so
            // "192.168.1.10.1.1" fills bytes 0 to 5 with 192,168,1,10,1,1. Fewer than six parts
            // throws IndexOutOfRangeException, and parts past the sixth are ignored.
            bBuff[0] = (byte)(Int16.Parse(sNetIdPart[0]));
            bBuff[1] = (byte)(Int16.Parse(sNetIdPart[1]));
            bBuff[2] = (byte)(Int16.Parse(sNetIdPart[2]));
            bBuff[3] = (byte)(Int16.Parse(sNetIdPart[3]));
            bBuff[4] = (byte)(Int16.Parse(sNetIdPart[4]));
            bBuff[5] = (byte)(Int16.Parse(sNetIdPart[5]));
            // The port takes bytes 6 and 7 in the machine's byte order, low byte first on
            // little-endian hardware.
            Buffer.BlockCopy(BitConverter.GetBytes(TargetPort), 0, bBuff, 6, 2);

            //Source NetId
            sNetIdPart = SourceAmsNetId.Split('.');
            bBuff[8] = (byte)(Int16.Parse(sNetIdPart[0]));
            bBuff[9] = (byte)(Int16.Parse(sNetIdPart[1]));
            bBuff[10] = (byte)(Int16.Parse(sNetIdPart[2]));
            bBuff[11] = (byte)(Int16.Parse(sNetIdPart[3]));
            bBuff[12] = (byte)(Int16.Parse(sNetIdPart[4]));
            bBuff[13] = (byte)(Int16.Parse(sNetIdPart[5]));
            Buffer.BlockCopy(BitConverter.GetBytes(SourcePort), 0, bBuff, 14, 2);

            //Data
            Buffer.BlockCopy(BitConverter.GetBytes(CommandId), 0, bBuff, 16, 2);
            Buffer.BlockCopy(BitConverter.GetBytes(StateFlags), 0, bBuff, 18, 2);
            // Only the first four of the eight bytes BitConverter gives for a UInt64 are copied;
            // on little-endian hardware these are the low 32 bits.
            Buffer.BlockCopy(BitConverter.GetBytes(Length), 0, bBuff, 20, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(ErrorCode), 0, bBuff, 24, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(InvokeId), 0, bBuff, 28, 4);
            return bBuff;
        }
        public void UnpackHeader(byte[] bBuffer, int iStartPosition)
        {
            //Target NetId
            TargetAmsNetId = bBuffer[iStartPosition + 0].ToString() + '.';
            TargetAmsNetId += bBuffer[iStartPosition + 1].ToString() + '.';
            TargetAmsNetId += bBuffer[iStartPosition + 2].ToString() + '.';
            TargetAmsNetId += bBuffer[iStartPosition + 3].ToString() + '.';
            TargetAmsNetId += bBuffer[iStartPosition + 4].ToString() + '.';
            TargetAmsNetId += bBuffer[iStartPosition + 5].ToString();
            TargetPort = BitConverter.ToUInt16(bBuffer, iStartPosition + 6);

            //Source NetId
            SourceAmsNetId = bBuffer[iStartPosition + 8].ToString() + '.';
            SourceAmsNetId += bBuffer[iStartPosition + 9].ToString() + '.';
            SourceAmsNetId += bBuffer[iStartPosition + 10].ToString() + '.';
            SourceAmsNetId += bBuffer[iStartPosition + 11].ToString() + '.';
            SourceAmsNetId += bBuffer[iStartPosition + 12].ToString() + '.';
            SourceAmsNetId += bBuffer[iStartPosition + 13].ToString();
            SourcePort = BitConverter.ToUInt16(bBuffer, iStartPosition + 14);

            //Data
            CommandId = BitConverter.ToUInt16(bBuffer, iStartPosition + 16);
            StateFlags = BitConverter.ToUInt16(bBuffer, iStartPosition + 18);
            // These values are read as UInt32 and widened, so after unpacking they never exceed
            // 4294967295.
            Length = BitConverter.ToUInt32(bBuffer, iStartPosition + 20);
            ErrorCode = BitConverter.ToUInt32(bBuffer, iStartPosition + 24);
            InvokeId = BitConverter.ToUInt32(bBuffer, iStartPosition + 28);
        }
    }
}
