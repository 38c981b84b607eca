// Stand-in for the tracker unit (a device that can't be had here): the far end of the serial line
// or CAN bus. Reads request frames from stdin and writes replies to stdout, framing by the header's
// length; put it behind a pty with socat. Its state comes from its arguments and from what it is
// sent: inbox files from --inbox DIR, outbox files from uploads, memory against --total BYTES,
// position --lat/--lon, power bit --power, serial number --serial, send rate --rate (bytes/s).
// A request it has no answer for gets none.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Sydalix.Util.TrakerLibrary.TLink;

class TrakerUnit
{
    class StoredFile
    {
        public ulong Key;
        public byte Directory;
        public string Name;
        public int Size;
        public List<byte> Data = new List<byte>();
        public DateTime Date;
        public DateTime? SendStart;
    }

    const byte Inbox = 1, Outbox = 2;
    const int PacketSize = 120;
    static readonly DateTime GpsEpoch = new DateTime(1980, 1, 6);
    static readonly Stream output = Console.OpenStandardOutput();
    static readonly List<StoredFile> files = new List<StoredFile>();
    static readonly Dictionary<byte, byte[]> settings = new Dictionary<byte, byte[]>();
    static readonly Dictionary<string, string> options = new Dictionary<string, string>
    {
        { "--total", "65536" }, { "--lat", "0" }, { "--lon", "0" }, { "--power", "1" }, { "--serial", "1" }, { "--rate", "1000" }
    };
    static ulong nextKey = 0x0A0B0C0D00000001UL;

    static void Main(string[] args)
    {
        for (int i = 0; i + 1 < args.Length; i += 2)
            options[args[i]] = args[i + 1];
        settings[0x01] = BitConverter.GetBytes(ulong.Parse(options["--serial"])).Reverse().ToArray();
        if (options.ContainsKey("--inbox"))
            foreach (string path in Directory.GetFiles(options["--inbox"]).OrderBy(p => p, StringComparer.Ordinal))
            {
                var file = new StoredFile { Key = nextKey++, Directory = Inbox, Name = Path.GetFileName(path), Date = File.GetLastWriteTime(path) };
                file.Data.AddRange(File.ReadAllBytes(path));
                file.Size = file.Data.Count;
                files.Add(file);
            }

        Stream input = Console.OpenStandardInput();
        byte[] header = new byte[4];
        while (ReadAll(input, header, 4))
        {
            byte[] frame = new byte[4 + (header[2] << 8 | header[3]) + 2];
            Array.Copy(header, frame, 4);
            if (!ReadAll(input, frame, frame.Length - 4, 4))
                break;
            if (TLinkMessage.verifyPayload(frame))
                Answer(frame[0], frame[1], TLinkMessage.parsePayload(frame, frame.Length));
        }
    }

    static bool ReadAll(Stream input, byte[] buffer, int count, int offset = 0)
    {
        while (count > 0)
        {
            int read = input.Read(buffer, offset, count);
            if (read <= 0) return false;
            offset += read;
            count -= read;
        }
        return true;
    }

    static void Write(byte[] frame)
    {
        output.Write(frame, 0, frame.Length);
        output.Flush();
    }

    static void Reply(string name, params object[] fields)
    {
        TLinkMessage message = TLinkMessage.generateTLinkMessage(name);
        message.setMessage(fields);
        Write(message.generatePayload());
    }

    static void Acknowledge(byte classId, byte msgId, bool ok)
    {
        Write(PayloadBuilder.getPayload(0x05, ok ? (byte)0x01 : (byte)0x02, new byte[] { classId, msgId }));
    }

    static StoredFile Find(ulong key)
    {
        return files.FirstOrDefault(f => f.Key == key);
    }

    static ulong KeyOf(TLinkMessage request)
    {
        object[] fields = request.getDataFromMessage(new[] { "U8" });
        return fields == null ? 0 : (ulong)fields[0];
    }

    static int Count(byte directory)
    {
        return files.Count(f => f.Directory == directory);
    }

    static uint Free()
    {
        return (uint)Math.Max(0, int.Parse(options["--total"]) - files.Sum(f => f.Size));
    }

    static object[] Position()
    {
        return new object[]
        {
            (int)Math.Round(double.Parse(options["--lon"], CultureInfo.InvariantCulture) * 1e7),
            (int)Math.Round(double.Parse(options["--lat"], CultureInfo.InvariantCulture) * 1e7),
            (uint)(DateTime.UtcNow - GpsEpoch).TotalSeconds
        };
    }

    static void Answer(byte classId, byte msgId, TLinkMessage request)
    {
        byte[] payload = request.Message ?? new byte[0];
        switch (classId << 8 | msgId)
        {
            case 0x0A01: // FES_FILE: name, size, recipient, subject, protocol
                {
                    object[] fields = request.getDataFromMessage("STRING,U2,STRING,STRING,U4".Split(','));
                    if (fields == null) return;
                    if ((ushort)fields[1] > Free())
                    {
                        Reply("FES_FILE_REPLY", 0UL, -1, (ushort)0);
                        return;
                    }
                    var file = new StoredFile { Key = nextKey++, Directory = Outbox, Name = (string)fields[0], Size = (ushort)fields[1], Date = DateTime.Now };
                    files.Add(file);
                    Reply("FES_FILE_REPLY", file.Key, 0, (ushort)(PacketSize + 8));
                    return;
                }
            case 0x0A02: // FES_DATA from the host: key and the next part of the file
                {
                    StoredFile file = Find(KeyOf(request));
                    if (file != null) file.Data.AddRange(payload.Skip(8));
                    Acknowledge(classId, msgId, file != null);
                    return;
                }
            case 0x0A03: // FES_TX: key, tx
                {
                    StoredFile file = Find(KeyOf(request));
                    if (file != null && file.Directory == Outbox) file.SendStart = DateTime.UtcNow;
                    Acknowledge(classId, msgId, file != null && file.Directory == Outbox);
                    return;
                }
            case 0x0A04: // FES_FINDFILE: directory, 1, index
                {
                    object[] fields = request.getDataFromMessage("U1,U1,S2".Split(','));
                    List<StoredFile> folder = files.Where(f => fields != null && f.Directory == (byte)fields[0]).ToList();
                    short index = fields == null ? (short)-1 : (short)fields[2];
                    if (index < 0 || index >= folder.Count)
                    {
                        Acknowledge(classId, msgId, false);
                        return;
                    }
                    StoredFile file = folder[index];
                    ushort date = (ushort)((file.Date.Year - 1980) << 9 | file.Date.Month << 5 | file.Date.Day);
                    ushort time = (ushort)(file.Date.Hour << 11 | file.Date.Minute << 5 | file.Date.Second / 2);
                    Reply("FES_FINDFILE_RESPONSE", file.Directory, (byte)1, index, file.Key, (ushort)file.Size, (byte)1, (byte)0, date, time, file.Name);
                    return;
                }
            case 0x0A05: // FES_DELETE: key, directory
                {
                    StoredFile file = Find(KeyOf(request));
                    if (file != null) files.Remove(file);
                    Acknowledge(classId, msgId, file != null);
                    return;
                }
            case 0x0A06: // FES_RX: key, directory, packet number, 1
                {
                    object[] fields = request.getDataFromMessage("U8,U1,U2,U1".Split(','));
                    StoredFile file = fields == null ? null : Find((ulong)fields[0]);
                    if (file == null)
                    {
                        Acknowledge(classId, msgId, false);
                        return;
                    }
                    byte[] packet = payload.Take(8).Concat(payload.Skip(9).Take(2))
                        .Concat(file.Data.Skip((ushort)fields[2] * PacketSize).Take(PacketSize)).ToArray();
                    Write(TLinkMessage.generateTLinkMessage("FES_DATA", packet).generatePayload());
                    return;
                }
            case 0x0A07: // FES_STATUS: key, directory
                {
                    StoredFile file = Find(KeyOf(request));
                    int progress = 0;
                    if (file != null && file.SendStart.HasValue)
                        progress = file.Size == 0 ? 100 : (int)Math.Min(100, (DateTime.UtcNow - file.SendStart.Value).TotalSeconds * int.Parse(options["--rate"]) * 100 / file.Size);
                    Reply("FES_STATUS_REPLY", file == null ? (sbyte)-1 : (sbyte)progress, (byte)Count(Inbox), (byte)Count(Outbox), file == null ? (byte)1 : (byte)0);
                    return;
                }
            case 0x0A08: // FES_CLEAR_MEM: directory, 1
                {
                    bool known = payload.Length > 0 && (payload[0] == Inbox || payload[0] == Outbox);
                    if (known) files.RemoveAll(f => f.Directory == payload[0]);
                    Acknowledge(classId, msgId, known);
                    return;
                }
            case 0x0A09: // FES_MEMORY_INFO
                Reply("FES_MEMORY_INFO", uint.Parse(options["--total"]), Free(), Free());
                return;
            case 0x0201: // NAV_GPS: lon, lat, GPS seconds, speed, heading, satellites, fix
                Reply("NAV_GPS", Position().Concat(new object[] { (ushort)0, (ushort)0, (byte)8, (byte)3 }).ToArray());
                return;
            case 0x0302: // INF_STATUS1: flags (power 0x10, request reply 0x20, 3D fix 3), position, network states
                {
                    byte flags = (byte)(0x23 | (options["--power"] == "1" ? 0x10 : 0));
                    Reply("INF_STATUS1", new object[] { flags }.Concat(Position()).Concat(new object[] { (byte)1, (byte)1, (byte)1, (byte)2, (byte)1, (byte)1, (byte)2 }).ToArray());
                    return;
                }
            case 0x0403: // FRW_VERSION
                Write(FirmwareVersion());
                return;
            case 0x0401: // FRW_RESET: acknowledged, then the version announcement after the restart
                Acknowledge(classId, msgId, true);
                Thread.Sleep(500);
                Write(FirmwareVersion());
                return;
        }
        if (classId == 0x01) // CFG_* (by message id): a payload sets the value, none asks for it
        {
            if (payload.Length > 0)
            {
                settings[msgId] = payload;
                Acknowledge(classId, msgId, true);
            }
            else if (settings.ContainsKey(msgId))
                Write(PayloadBuilder.getPayload(classId, msgId, settings[msgId]));
            else
                Acknowledge(classId, msgId, false);
        }
    }

    static byte[] FirmwareVersion()
    {
        TLinkMessage message = TLinkMessage.generateTLinkMessage("FRW_VERSION");
        message.setMessage(new object[] { (byte)2, (byte)5, (ushort)258, 1700000000u, (byte)1, (byte)0, (ushort)7, 1600000000u });
        return message.generatePayload();
    }
}
