// Stand-in for an ADS device (a controller and its router), so that ADSConfig can be tried and
// tested without hardware. It is not a controller: it answers the requests ADSConfig sends, from
// fixed settings and a symbol list file, and prints one line for each request it answers.
//   UDP 48899: search (command 1) and add route (command 6).
//   TCP 48898 (AMS/TCP): read device info, read state, and reads of the symbol upload index groups.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace AdsDevice
{
    static class Program
    {
        static readonly byte[] netId = { 5, 0, 0, 1, 1, 1 };
        static readonly string hostName = "ADS-DEVICE";
        static readonly byte[] version = { 3, 1, 0xB8, 0x0F };  // 3.1.4024
        static readonly ushort adsState = 5;                    // Run
        static readonly ushort plcPort = 801;
        static readonly string userName = "Administrator";
        static readonly string password = "1";
        static byte[] symbolTable;
        static int symbolCount;

        static int Main(string[] args)
        {
            string symbolFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "symbols.txt");
            if (args.Length == 2 && args[0] == "--symbols")
                symbolFile = args[1];
            else if (args.Length != 0)
            {
                Console.Error.WriteLine("usage: AdsDevice [--symbols file]");
                return 2;
            }
            BuildSymbolTable(symbolFile);

            UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Any, 48899));
            TcpListener tcp = new TcpListener(IPAddress.Any, 48898);
            tcp.Start();
            new Thread(() => { while (true) { TcpClient client = tcp.AcceptTcpClient(); new Thread(() => ServeAms(client)) { IsBackground = true }.Start(); } }) { IsBackground = true }.Start();
            Console.WriteLine("ADS device stand-in {0} ({1}), {2} symbols, listening on UDP 48899 and TCP 48898", hostName, string.Join(".", netId), symbolCount);

            while (true)
            {
                IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                byte[] request = udp.Receive(ref sender);
                if (request.Length < 12 || BitConverter.ToUInt32(request, 0) != 0x71146603)
                    continue;
                byte[] answer = null;
                switch (BitConverter.ToUInt32(request, 8))
                {
                    case 1: answer = SearchAnswer(sender); break;
                    case 6: answer = AddRouteAnswer(request, sender); break;
                }
                if (answer != null)
                    udp.Send(answer, answer.Length, sender);
            }
        }

        /// <summary>
        /// One symbol table entry per line of the file: index group;index offset;size;name;type;comment.
        /// </summary>
        static void BuildSymbolTable(string fileName)
        {
            MemoryStream table = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(table);
            foreach (string line in File.ReadAllLines(fileName))
            {
                if (line.Trim().Length == 0 || line.StartsWith("#"))
                    continue;
                string[] field = line.Split(new[] { ';' }, 6);
                byte[] name = Encoding.ASCII.GetBytes(field[3]), type = Encoding.ASCII.GetBytes(field[4]), comment = Encoding.ASCII.GetBytes(field[5]);
                writer.Write((uint)(30 + name.Length + type.Length + comment.Length + 3));
                writer.Write(Convert.ToUInt32(field[0], field[0].StartsWith("0x") ? 16 : 10));
                writer.Write(Convert.ToUInt32(field[1], field[1].StartsWith("0x") ? 16 : 10));
                writer.Write(uint.Parse(field[2]));
                writer.Write(DataTypeId(field[4]));
                writer.Write((uint)0);
                writer.Write((ushort)name.Length);
                writer.Write((ushort)type.Length);
                writer.Write((ushort)comment.Length);
                foreach (byte[] text in new[] { name, type, comment })
                {
                    writer.Write(text);
                    writer.Write((byte)0);
                }
                symbolCount++;
            }
            symbolTable = table.ToArray();
        }

        static uint DataTypeId(string type)
        {
            switch (type.Split('(')[0])
            {
                case "INT": return 2;
                case "DINT": return 3;
                case "REAL": return 4;
                case "LREAL": return 5;
                case "SINT": return 16;
                case "BYTE": case "USINT": return 17;
                case "WORD": case "UINT": return 18;
                case "DWORD": case "UDINT": return 19;
                case "STRING": return 30;
                case "BOOL": return 33;
                default: return 65;
            }
        }

        static BinaryWriter UdpHeader(MemoryStream packet, uint command)
        {
            BinaryWriter writer = new BinaryWriter(packet);
            writer.Write(0x71146603u);
            writer.Write(0u);
            writer.Write(command);
            writer.Write(netId);
            writer.Write((ushort)10000);
            return writer;
        }

        /// <summary>
        /// NetId at 12, then tags: host name (5) at 24 so its text starts at 28, an OS version block
        /// (4), and the version (3) last.
        /// </summary>
        static byte[] SearchAnswer(IPEndPoint sender)
        {
            MemoryStream packet = new MemoryStream();
            BinaryWriter writer = UdpHeader(packet, 0x80000001);
            writer.Write(3u);
            byte[] name = new byte[50];
            Encoding.ASCII.GetBytes(hostName, 0, Math.Min(hostName.Length, 49), name, 0);
            WriteTag(writer, 5, name);
            WriteTag(writer, 4, new byte[20]);
            WriteTag(writer, 3, version);
            Console.WriteLine("search from {0}: answered {1}", sender.Address, hostName);
            return packet.ToArray();
        }

        static void WriteTag(BinaryWriter writer, ushort tag, byte[] data)
        {
            writer.Write(tag);
            writer.Write((ushort)data.Length);
            writer.Write(data);
        }

        /// <summary>
        /// Route flags at 20 (5 static, 6 temporary), tags from 24. The answer's result is 0 when the
        /// user name and password match, else 0x0704.
        /// </summary>
        static byte[] AddRouteAnswer(byte[] request, IPEndPoint sender)
        {
            Dictionary<ushort, byte[]> tags = new Dictionary<ushort, byte[]>();
            for (int offset = 24; offset + 4 <= request.Length;)
            {
                ushort tag = BitConverter.ToUInt16(request, offset), length = BitConverter.ToUInt16(request, offset + 2);
                tags[tag] = request.Skip(offset + 4).Take(length).ToArray();
                offset += 4 + length;
            }
            Func<ushort, string> text = tag => tags.ContainsKey(tag) ? Encoding.ASCII.GetString(tags[tag]).TrimEnd('\0') : "";
            bool accepted = text(0x0D) == userName && text(0x02) == password;
            // An accepted route is only printed and never stored in this stub, unlike a real
            // router, which keeps it in its route table.
            if (accepted)
                Console.WriteLine("route added: name '{0}', NetId {1}, host '{2}', {3}", text(0x0C),
                    tags.ContainsKey(0x07) ? string.Join(".", tags[0x07]) : "", text(0x05), request[20] == 6 ? "temporary" : "static");
            else
                Console.WriteLine("route refused from {0}: wrong user name or password", sender.Address);

            MemoryStream packet = new MemoryStream();
            BinaryWriter writer = UdpHeader(packet, 0x80000006);
            writer.Write(1u);
            WriteTag(writer, 1, BitConverter.GetBytes(accepted ? 0u : 0x0704u));
            return packet.ToArray();
        }

        static void ServeAms(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                try
                {
                    while (true)
                    {
                        byte[] tcpHeader = ReadExactly(stream, 6);
                        if (tcpHeader == null)
                            return;
                        byte[] request = ReadExactly(stream, (int)BitConverter.ToUInt32(tcpHeader, 2));
                        if (request == null || request.Length < 32)
                            return;
                        byte[] answer = AmsAnswer(request, client.Client.RemoteEndPoint);
                        stream.Write(answer, 0, answer.Length);
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            for (int done = 0; done < count;)
            {
                int read = stream.Read(buffer, done, count - done);
                if (read <= 0)
                    return null;
                done += read;
            }
            return buffer;
        }

        /// <summary>
        /// The answer's AMS header swaps target and source, keeps command and invoke id, and sets
        /// state flags 5. A port other than the PLC port gets AMS error 6 and no data.
        /// </summary>
        static byte[] AmsAnswer(byte[] request, EndPoint sender)
        {
            ushort targetPort = BitConverter.ToUInt16(request, 6), command = BitConverter.ToUInt16(request, 16);
            uint error = 0;
            MemoryStream data = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(data);
            string said;

            if (targetPort != plcPort)
            {
                error = 6;
                said = "AMS port " + targetPort + " not found";
            }
            else if (command == 1)
            {
                writer.Write(0u);
                writer.Write(version);
                byte[] name = new byte[16];
                Encoding.ASCII.GetBytes(hostName, 0, Math.Min(hostName.Length, 15), name, 0);
                writer.Write(name);
                said = "read device info";
            }
            else if (command == 4)
            {
                writer.Write(0u);
                writer.Write(adsState);
                writer.Write((ushort)0);
                said = "read state";
            }
            else if (command == 2 && request.Length >= 44)
            {
                uint group = BitConverter.ToUInt32(request, 32), length = BitConverter.ToUInt32(request, 40);
                byte[] bytes;
                switch (group)
                {
                    case 0xF008: bytes = new byte[] { 1 }; break;
                    // Upload info reports zero data types and zero data type bytes, and 0xF00E
                    // answers no bytes, in this stub; a real controller reports and sends its data
                    // type table.
                    case 0xF00F: bytes = new[] { (uint)symbolCount, (uint)symbolTable.Length, 0u, 0u, 0u, 0u }.SelectMany(BitConverter.GetBytes).ToArray(); break;
                    case 0xF00B: bytes = symbolTable; break;
                    case 0xF00E: bytes = new byte[0]; break;
                    default: bytes = null; break;
                }
                if (bytes == null)
                {
                    writer.Write(0x0702u);
                    writer.Write(0u);
                }
                else
                {
                    bytes = bytes.Take((int)Math.Min(length, (uint)bytes.Length)).ToArray();
                    writer.Write(0u);
                    writer.Write((uint)bytes.Length);
                    writer.Write(bytes);
                }
                said = string.Format("read group 0x{0:X4}: {1}", group, bytes == null ? "unknown (0x0702)" : bytes.Length + " bytes");
            }
            else
            {
                // Writes, read-writes, notifications and every other command get 0x0701 in this
                // stub; a real controller serves them.
                writer.Write(0x0701u);
                said = "command " + command + " not supported";
            }
            Console.WriteLine("AMS from {0}: {1}", sender, said);

            byte[] payload = data.ToArray();
            MemoryStream answer = new MemoryStream();
            BinaryWriter header = new BinaryWriter(answer);
            header.Write((ushort)0);
            header.Write((uint)(32 + payload.Length));
            header.Write(request, 8, 8);
            header.Write(request, 0, 8);
            header.Write(command);
            header.Write((ushort)5);
            header.Write((uint)payload.Length);
            header.Write(error);
            header.Write(request, 28, 4);
            header.Write(payload);
            return answer.ToArray();
        }
    }
}
