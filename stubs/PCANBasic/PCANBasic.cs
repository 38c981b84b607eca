// Stand-in for PEAK's PCAN-Basic .NET API (served by no registry here; the adapter is a device).
// Only the members CANport and PortEngine call. A channel is present when the environment
// variable PCANBASIC_<handle in hex> names a serial line for it (e.g. PCANBASIC_51=trakercan0 for
// USB channel 1); Initialize opens that line, Write sends a frame's LEN bytes, and a reader thread
// queues what arrives as frames of at most 8 bytes and signals the receive event.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace Peak.Can.Basic
{
    [Flags]
    public enum TPCANStatus : uint
    {
        PCAN_ERROR_OK = 0x00000,
        PCAN_ERROR_QRCVEMPTY = 0x00020,
        PCAN_ERROR_ILLHW = 0x01400,
    }

    public enum TPCANParameter : byte
    {
        PCAN_RECEIVE_EVENT = 0x03,
        PCAN_CHANNEL_CONDITION = 0x0D,
    }

    public enum TPCANMessageType : byte
    {
        PCAN_MESSAGE_STANDARD = 0x00,
    }

    public enum TPCANDevice : byte
    {
        PCAN_NONEBUS = 0,
        PCAN_ISA = 2,
        PCAN_DNG = 3,
        PCAN_PCI = 4,
        PCAN_USB = 5,
        PCAN_PCC = 6,
    }

    public enum TPCANBaudrate : ushort
    {
        PCAN_BAUD_500K = 0x001C,
    }

    public struct TPCANMsg
    {
        public uint ID;
        public TPCANMessageType MSGTYPE;
        public byte LEN;
        public byte[] DATA;
    }

    public static class PCANBasic
    {
        public const byte PCAN_ISABUS1 = 0x21, PCAN_ISABUS2 = 0x22, PCAN_ISABUS3 = 0x23, PCAN_ISABUS4 = 0x24;
        public const byte PCAN_ISABUS5 = 0x25, PCAN_ISABUS6 = 0x26, PCAN_ISABUS7 = 0x27, PCAN_ISABUS8 = 0x28;
        public const byte PCAN_DNGBUS1 = 0x31;
        public const byte PCAN_PCIBUS1 = 0x41, PCAN_PCIBUS2 = 0x42, PCAN_PCIBUS3 = 0x43, PCAN_PCIBUS4 = 0x44;
        public const byte PCAN_PCIBUS5 = 0x45, PCAN_PCIBUS6 = 0x46, PCAN_PCIBUS7 = 0x47, PCAN_PCIBUS8 = 0x48;
        public const byte PCAN_USBBUS1 = 0x51, PCAN_USBBUS2 = 0x52, PCAN_USBBUS3 = 0x53, PCAN_USBBUS4 = 0x54;
        public const byte PCAN_USBBUS5 = 0x55, PCAN_USBBUS6 = 0x56, PCAN_USBBUS7 = 0x57, PCAN_USBBUS8 = 0x58;
        public const byte PCAN_PCCBUS1 = 0x61, PCAN_PCCBUS2 = 0x62;
        public const uint PCAN_CHANNEL_UNAVAILABLE = 0, PCAN_CHANNEL_AVAILABLE = 1, PCAN_CHANNEL_OCCUPIED = 2;

        class Channel
        {
            public FileStream Input, Output;
            public ConcurrentQueue<byte[]> Frames = new ConcurrentQueue<byte[]>();
            public EventWaitHandle ReceiveEvent;
        }

        static readonly Dictionary<byte, Channel> channels = new Dictionary<byte, Channel>();

        static string LineOf(byte channel)
        {
            return Environment.GetEnvironmentVariable("PCANBASIC_" + channel.ToString("X2"));
        }

        public static TPCANStatus GetValue(byte channel, TPCANParameter parameter, out uint buffer, uint bufferLength)
        {
            buffer = PCAN_CHANNEL_UNAVAILABLE;
            if (parameter == TPCANParameter.PCAN_CHANNEL_CONDITION && LineOf(channel) != null)
                buffer = channels.ContainsKey(channel) ? PCAN_CHANNEL_OCCUPIED : PCAN_CHANNEL_AVAILABLE;
            return TPCANStatus.PCAN_ERROR_OK;
        }

        public static TPCANStatus SetValue(byte channel, TPCANParameter parameter, ref uint buffer, uint bufferLength)
        {
            Channel open;
            if (parameter != TPCANParameter.PCAN_RECEIVE_EVENT || !channels.TryGetValue(channel, out open))
                return TPCANStatus.PCAN_ERROR_ILLHW;
            open.ReceiveEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
            open.ReceiveEvent.SafeWaitHandle = new SafeWaitHandle(new IntPtr(buffer), false);
            return TPCANStatus.PCAN_ERROR_OK;
        }

        /// <summary>
        /// The baudrate is ignored in this stub, whereas PCAN-Basic sets the bus bit rate from it.
        /// </summary>
        public static TPCANStatus Initialize(byte channel, TPCANBaudrate baudrate)
        {
            string line = LineOf(channel);
            if (line == null || channels.ContainsKey(channel))
                return TPCANStatus.PCAN_ERROR_ILLHW;
            var open = new Channel();
            open.Input = new FileStream(line, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
            open.Output = new FileStream(line, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
            channels[channel] = open;
            var reader = new Thread(() => ReadLine(open));
            reader.IsBackground = true;
            reader.Start();
            return TPCANStatus.PCAN_ERROR_OK;
        }

        static void ReadLine(Channel open)
        {
            byte[] chunk = new byte[8];
            try
            {
                int count;
                while ((count = open.Input.Read(chunk, 0, chunk.Length)) > 0)
                {
                    byte[] frame = new byte[count];
                    Array.Copy(chunk, frame, count);
                    open.Frames.Enqueue(frame);
                    if (open.ReceiveEvent != null)
                        open.ReceiveEvent.Set();
                }
            }
            catch (Exception)
            {
                // the line was closed by Uninitialize
            }
        }

        public static TPCANStatus Uninitialize(byte channel)
        {
            Channel open;
            if (!channels.TryGetValue(channel, out open))
                return TPCANStatus.PCAN_ERROR_ILLHW;
            channels.Remove(channel);
            open.Output.Dispose();
            open.Input.Dispose();
            return TPCANStatus.PCAN_ERROR_OK;
        }

        public static TPCANStatus Read(byte channel, out TPCANMsg message)
        {
            // ID is never set in this stub and stays 0, whereas PCAN-Basic reports the received
            // frame's CAN identifier.
            message = new TPCANMsg { MSGTYPE = TPCANMessageType.PCAN_MESSAGE_STANDARD, DATA = new byte[0] };
            Channel open;
            if (!channels.TryGetValue(channel, out open))
                return TPCANStatus.PCAN_ERROR_ILLHW;
            byte[] frame;
            if (!open.Frames.TryDequeue(out frame))
                return TPCANStatus.PCAN_ERROR_QRCVEMPTY;
            message.LEN = (byte)frame.Length;
            message.DATA = frame;
            return TPCANStatus.PCAN_ERROR_OK;
        }

        public static TPCANStatus Write(byte channel, ref TPCANMsg message)
        {
            Channel open;
            if (!channels.TryGetValue(channel, out open))
                return TPCANStatus.PCAN_ERROR_ILLHW;
            // Only the data bytes go out here and ID and MSGTYPE are ignored, whereas PCAN-Basic
            // sends them as the CAN frame's identifier and type.
            open.Output.Write(message.DATA, 0, message.LEN);
            open.Output.Flush();
            return TPCANStatus.PCAN_ERROR_OK;
        }
    }
}
