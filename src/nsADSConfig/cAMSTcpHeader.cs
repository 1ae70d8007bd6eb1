/*
 * Holds the 6-byte AMS/TCP header: a 2-byte reserved field followed by a 4-byte length, both in
 * host byte order through BitConverter.
 */
using System;

namespace nsADSConfig {
    public class cAMSTcpHeader {
        // bytes:  0-5 (Reserved/Length)
        public ushort Reserved; // 0 +2 bytes
        public ulong Length;    // 2 +4 bytes, size of packet after header (without this 'Length' field)

        public cAMSTcpHeader() { }
        public cAMSTcpHeader(byte[] bBuffer, int iStartPosition) {
            UnpackHeader(bBuffer, iStartPosition);
        }

        /// <summary>
        /// Always writes 0 as the reserved field, whatever Reserved holds. Only the first 4 of the
        /// 8 bytes of the ulong Length are copied.
        /// </summary>
        public byte[] GetBytes()
        {
            byte[] bBuffer = new byte[cAMSTcpHeader.SizeOf];

            Buffer.BlockCopy(BitConverter.GetBytes((ushort)0), 0, bBuffer, 0, 2);
            Buffer.BlockCopy(BitConverter.GetBytes(this.Length), 0, bBuffer, 2, 4);

            return bBuffer;
        }

        public void UnpackHeader(byte[] bBuffer, int iStartPosition) {
            Reserved = BitConverter.ToUInt16(bBuffer, iStartPosition);
            Length = BitConverter.ToUInt32(bBuffer, iStartPosition+2);
            }

        public static int SizeOf = 2+4; // 6 bytes
    }
}
