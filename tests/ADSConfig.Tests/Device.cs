using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace nsADSConfig.Tests
{
    /// <summary>
    /// The device stand-in that test.sh starts: its address and log come from the environment, its
    /// NetId, host name, version and state are the stand-in's fixed values.
    /// </summary>
    public static class Device
    {
        public const string NetId = "5.0.0.1.1.1";
        public const string Host = "ADS-DEVICE";
        public const string Version = "3.1.4024";
        public const string State = "Run";

        /// <summary>
        /// Each is read from the environment on every access; an unset variable gives null.
        /// </summary>
        public static string Ip { get { return Environment.GetEnvironmentVariable("ADS_DEVICE_IP"); } }
        public static string Name { get { return Environment.GetEnvironmentVariable("ADS_DEVICE_NAME"); } }
        public static string NoDeviceIp { get { return Environment.GetEnvironmentVariable("ADS_NO_DEVICE_IP"); } }

        public static List<string> Log()
        {
            using (StreamReader reader = new StreamReader(new FileStream(Environment.GetEnvironmentVariable("ADS_DEVICE_LOG"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        /// <summary>
        /// The stand-in's symbol list: index group, index offset, size, name, type, comment.
        /// </summary>
        public static List<string[]> Symbols()
        {
            return File.ReadAllLines(Environment.GetEnvironmentVariable("ADS_DEVICE_SYMBOLS"))
                .Where(line => line.Trim().Length > 0 && !line.StartsWith("#"))
                .Select(line => line.Split(new[] { ';' }, 6))
                .Select(f => new[] { Convert.ToUInt32(f[0], 16).ToString(), f[1], f[2], f[3], f[4], f[5] })
                .ToList();
        }
    }

    /// <summary>
    /// The binary symbol file: u32 format version, symbol version byte, 24-byte upload info, the
    /// symbol table, the data type table.
    /// </summary>
    public static class Adr
    {
        public static List<string[]> ReadSymbols(byte[] file)
        {
            Assert(BitConverter.ToUInt32(file, 0) == 1, "format version");
            // Upload info starts at 5: symbol count, symbol table size, an unread value, data type
            // table size. The symbol table starts at 29 = 4 + 1 + 24.
            int count = BitConverter.ToInt32(file, 5), size = BitConverter.ToInt32(file, 9), typesSize = BitConverter.ToInt32(file, 17);
            Assert(29 + size + typesSize == file.Length, "sizes");
            List<string[]> symbols = new List<string[]>();
            // Each entry's first u32 is its whole length, so stepping by it reaches the next
            // entry.
            for (int entry = 29; entry < 29 + size; entry += BitConverter.ToInt32(file, entry))
            {
                // The name starts at 30, and each text is followed by a zero byte, so type starts
                // at 31 + name and comment at 32 + name + type.
                int nameLength = BitConverter.ToUInt16(file, entry + 24), typeLength = BitConverter.ToUInt16(file, entry + 26), commentLength = BitConverter.ToUInt16(file, entry + 28);
                symbols.Add(new[] { BitConverter.ToUInt32(file, entry + 4).ToString(), BitConverter.ToUInt32(file, entry + 8).ToString(), BitConverter.ToUInt32(file, entry + 12).ToString(),
                    Encoding.ASCII.GetString(file, entry + 30, nameLength),
                    Encoding.ASCII.GetString(file, entry + 31 + nameLength, typeLength),
                    Encoding.ASCII.GetString(file, entry + 32 + nameLength + typeLength, commentLength) });
            }
            Assert(symbols.Count == count, "symbol count");
            return symbols;
        }

        public static byte[] Write(List<string[]> symbols)
        {
            MemoryStream table = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(table);
            foreach (string[] s in symbols)
            {
                // 33 is 30 fixed bytes plus three zero terminators, e.g. name "A", type "INT",
                // empty comment gives 37. Text lengths equal byte counts only for ASCII text.
                writer.Write(33 + s[3].Length + s[4].Length + s[5].Length);
                // The two zeros are the data type id and the flags.
                foreach (string number in new[] { s[0], s[1], s[2], "0", "0" })
                    writer.Write(uint.Parse(number));
                foreach (string text in new[] { s[3], s[4], s[5] })
                    writer.Write((ushort)text.Length);
                foreach (string text in new[] { s[3], s[4], s[5] })
                    writer.Write(Encoding.ASCII.GetBytes(text + "\0"));
            }
            MemoryStream file = new MemoryStream();
            writer = new BinaryWriter(file);
            writer.Write(1u);
            writer.Write((byte)1);
            // The data type table size is 0, so the file is 29 plus the table, as ReadSymbols
            // checks.
            foreach (uint value in new[] { (uint)symbols.Count, (uint)table.Length, 0u, 0u, 0u, 0u })
                writer.Write(value);
            writer.Write(table.ToArray());
            return file.ToArray();
        }

        static void Assert(bool condition, string what)
        {
            if (!condition)
                throw new InvalidDataException("not an .adr file: " + what);
        }
    }
}
