/*
 * Builds ready-to-send command frames. Each method fixes a class and message ID, encodes any
 * arguments big-endian into a body, and hands both to PayloadBuilder.getPayload. Most settings
 * also have an overload without arguments that sends the same IDs with an empty body. Nested
 * assembles its class 0x08 frame itself. Methods that take a mode or value return null for input
 * they do not recognise.
 */
using System;
using System.Linq;
using System.Text;

namespace Sydalix.Util.TrakerLibrary.TLink
{
    public class TLinkBuilder
    {
        /// <summary>
        /// Produces the six-byte frame 06 01 00 00 07 1B.
        /// </summary>
        public static byte[] Poll()
        {
            byte classID = 0x06;
            byte msgID = 0x01;
            return PayloadBuilder.getPayload(classID, msgID);
        }
        public static byte[] SamplingInterval(UInt16 intervaInSec)
        {
            // GetBytes followed by Reverse gives big-endian order on a little-endian host: 60
            // becomes 3C 00, then 00 3C.
            byte[] message = BitConverter.GetBytes(intervaInSec);
            Array.Reverse(message);
            byte classID = 0x01;
            byte msgID = 0x10;
            return PayloadBuilder.getPayload(classID, msgID, message);
        }

        /// <summary>
        /// Same IDs as the overload above, but with a zero-length body.
        /// </summary>
        public static byte[] SamplingInterval()
        {
            byte classID = 0x01;
            byte msgID = 0x10;
            return PayloadBuilder.getPayload(classID, msgID);
        }

        public static byte[] ReportingIntervalGSM(UInt16 intervaInSec)
        {
            byte[] message = BitConverter.GetBytes(intervaInSec);
            Array.Reverse(message);
            byte classID = 0x01;
            byte msgID = 0x0F;
            return PayloadBuilder.getPayload(classID, msgID, message);
        }

        public static byte[] ReportingIntervalGSM()
        {
            byte classID = 0x01;
            byte msgID = 0x0F;
            return PayloadBuilder.getPayload(classID, msgID);
        }
        /// <summary>
        /// Same encoding as SamplingInterval, under message ID 0x27.
        /// </summary>
        public static byte[] ReportingIntervalSAT(UInt16 intervaInSec)
        {
            byte[] message = BitConverter.GetBytes(intervaInSec);
            Array.Reverse(message);
            byte classID = 0x01;
            byte msgID = 0x27;
            return PayloadBuilder.getPayload(classID, msgID, message);
        }

        public static byte[] ReportingIntervalSAT()
        {
            byte classID = 0x01;
            byte msgID = 0x27;
            return PayloadBuilder.getPayload(classID, msgID);
        }
        /// <summary>
        /// Matching is exact and case-sensitive: "ENTER" sends body AA, "EXIT" sends A9, and
        /// anything else, including null, returns null.
        /// </summary>
        public static byte[] StandBy(string mode)
        {
            switch (mode)
            {
                case "ENTER":
                    byte classID = 0x07;
                    byte msgID = 0x05;
                    byte[] message = { 0xAA };
                    return PayloadBuilder.getPayload(classID, msgID, message);
                case "EXIT":
                    // classID and msgID declared under ENTER are in scope for the whole switch
                    // block, so this case assigns them instead of declaring them again.
                    classID = 0x07;
                    msgID = 0x05;
                    byte[] message2 = { 0xA9 };
                    return PayloadBuilder.getPayload(classID, msgID, message2);
                default :
                    return null;
            }
        }
        public static byte[] StandBy()
        {
            byte classID = 0x07;
            byte msgID = 0x05;
            return PayloadBuilder.getPayload(classID, msgID);
        }
        /// <summary>
        /// The body is six bytes: distance, then interval1, then interval2, each big-endian at
        /// offsets 0, 2 and 4.
        /// </summary>
        public static byte[] StandBySetup(UInt16 distance, UInt16 interval1, UInt16 interval2)
        {
            byte[] dist = BitConverter.GetBytes(distance);
            Array.Reverse(dist);
            byte[] int1 = BitConverter.GetBytes(interval1);
            Array.Reverse(int1);
            byte[] int2 = BitConverter.GetBytes(interval2);
            Array.Reverse(int2);
            byte[] msg = new byte[6];
            Array.Copy(dist, 0, msg, 0, 2);
            Array.Copy(int1, 0, msg, 2, 2);
            Array.Copy(int2, 0, msg, 4, 2);
            byte classID = 0x01;
            byte msgID = 0x36;
            return PayloadBuilder.getPayload(classID, msgID, msg);
        }

        public static byte[] StandBySetup()
        {
            byte classID = 0x01;
            byte msgID = 0x36;
            return PayloadBuilder.getPayload(classID, msgID);
        }
        /// <summary>
        /// The body is eight bytes: from at offsets 0–3 and to at offsets 4–7, each big-endian.
        /// </summary>
        public static byte[] HRDR(UInt32 from,UInt32 to)
        {
            byte[] GPSweeksMSFrom = BitConverter.GetBytes(from);
            Array.Reverse(GPSweeksMSFrom);
            byte[] GPSweeksMSTo = BitConverter.GetBytes(to);
            Array.Reverse(GPSweeksMSTo);
            byte classID = 0x06;
            byte msgID = 0x03;
            byte[] message = new byte[8];
            Array.Copy(GPSweeksMSFrom, 0, message, 0, 4);
            Array.Copy(GPSweeksMSTo, 0, message, 4, 4);
            return PayloadBuilder.getPayload(classID, msgID, message);
        }

        public static byte[] HRDR()
        {
            byte classID = 0x06;
            byte msgID = 0x03;
            return PayloadBuilder.getPayload(classID, msgID);
        }

        /// <summary>
        /// io_value 1 becomes AA and 0 becomes A9; any other value returns null before a frame is
        /// built.
        /// </summary>
        public static byte[] Output(byte io_id,byte io_value)
        {
            byte value;
            switch (io_value)
            {
                case 0x01:
                    value = 0xAA;
                    break;
                case 0x00:
                    value = 0xA9;
                    break;
                default:
                    return null;
            }
            byte classID = 0x07;
            byte msgID = 0x03;
            // In the three-byte body, byte 0 is left as zero, followed by io_id and then the
            // encoded value.
            byte[] message = new byte[3];
            message[1] = io_id;
            message[2] = value;
            return PayloadBuilder.getPayload(classID, msgID, message);
        }

        public static byte[] Output()
        {
            byte classID = 0x07;
            byte msgID = 0x03;
            return PayloadBuilder.getPayload(classID, msgID);
        }

        public static byte[] getNavigationParameters() 
        {
            byte classID = 0x02;
            byte msgID = 0x01;
            return PayloadBuilder.getPayload(classID, msgID);
        }
        public static byte []getBlueTrakerStatus()
        {
            byte classID = 0x03;
            byte msgID = 0x02;
            return PayloadBuilder.getPayload(classID, msgID);
        }

        /// <summary>
        /// Wraps nestedBA in a class 0x08, message 0x01 frame whose body is the byte 0x08, then the
        /// eight-byte commandID big-endian, then nestedBA. Example: a 6-byte nestedBA gives
        /// messageLength 1 + 8 + 6 = 15 and a 21-byte frame.
        /// </summary>
        public static byte[] Nested(ulong commandID, byte[] nestedBA)
        {
            byte[] classMessage = { 0x08, 0x01 };
            /*commandID*/
            byte classCommandID = 0x08;
            byte[] commandIDBA = BitConverter.GetBytes(commandID);
            Array.Reverse(commandIDBA);
            /*total message length*/
            UInt16 messageLength = (UInt16)(1 + commandIDBA.Length + nestedBA.Length);
            byte[] messageLengthBA = BitConverter.GetBytes(messageLength);
            Array.Reverse(messageLengthBA);

            // The buffer size is two ID bytes, two length bytes and the body; runningSum tracks
            // the write offset through each copy.
            byte[] nestedMessage = new byte[classMessage.Length +
                messageLengthBA.Length +
                messageLength];
            Array.Copy(classMessage, nestedMessage, classMessage.Length);
            int runningSum = classMessage.Length;
            Array.Copy(messageLengthBA, 0, nestedMessage, runningSum, messageLengthBA.Length);
            runningSum += messageLengthBA.Length;
            nestedMessage[runningSum] = classCommandID;
            runningSum++;
            Array.Copy(commandIDBA, 0, nestedMessage, runningSum, commandIDBA.Length);
            runningSum += commandIDBA.Length;
            Array.Copy(nestedBA, 0, nestedMessage, runningSum, nestedBA.Length);
            // The checksum covers the IDs, length and body, as in PayloadBuilder, and is appended
            // last.
            byte[] messageChecksum = PayloadBuilder.GetChecksum(nestedMessage);
            byte[] payload = new byte[nestedMessage.Length + messageChecksum.Length];
            Array.Copy(nestedMessage, payload, nestedMessage.Length);
            Array.Copy(messageChecksum, 0, payload, nestedMessage.Length, messageChecksum.Length);
            return payload;
        }
    }
}
