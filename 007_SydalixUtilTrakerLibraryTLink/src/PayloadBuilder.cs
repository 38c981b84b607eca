/*
 * Frames TLink messages as classID, msgID, a two-byte length, the body and a two-byte checksum,
 * and computes that checksum as two running byte sums.
 */
using System;
using System.Text;

namespace  Sydalix.Util.TrakerLibrary.TLink
{
    public class PayloadBuilder
    {
        /// <summary>
        /// Builds an empty-body frame with length bytes 0x00 0x00, six bytes in all. Example: for
        /// 0x06, 0x01 the sums give ChkA 0x07 and ChkB 0x1B, so the frame is 06 01 00 00 07 1B.
        /// </summary>
        public static byte[] getPayload(byte classID, byte msgID)
        {
            byte[] header = new byte[] { classID, msgID, 0x00, 0x00 };
            byte[] messageChecksum;
            byte[] payload;
            messageChecksum = GetChecksum(header);
            payload = new byte[header.Length + messageChecksum.Length];
            Array.Copy(header, payload, header.Length);
            Array.Copy(messageChecksum, 0, payload, header.Length, 2);
            return payload;
        }
        public static byte[] getPayload(byte classID, byte msgID, byte[] message)
        {
            // On a little-endian host, taking index 1 and then index 0 writes the high length byte
            // first; a 3-byte body gives 00 03.
            byte[] messageLenght = BitConverter.GetBytes((UInt16)message.Length);
            byte[] header = new byte[] { classID, msgID, messageLenght[1], messageLenght[0]};
            byte[] headerMessage = new byte[header.Length + message.Length];
            Array.Copy(header, headerMessage, header.Length);
            Array.Copy(message, 0, headerMessage, header.Length, message.Length);
            byte[] messageChecksum = GetChecksum(headerMessage);
            byte[] payload = new byte[headerMessage.Length + messageChecksum.Length];
            Array.Copy(headerMessage, payload, headerMessage.Length);
            Array.Copy(messageChecksum, 0, payload, headerMessage.Length, 2);
            return payload;
        }

        // The checksum value is calculated over 
        // the Type+Length+Message.
        public static byte[] GetChecksum(byte[] message)
        {
            // Both sums wrap modulo 256, and ChkB adds each new ChkA, so reordering the bytes
            // changes ChkB even when ChkA stays the same.
            byte ChkA = 0;
            byte ChkB = 0;
            foreach (byte b in message)
            {
                ChkA += b;
                ChkB += ChkA;
            }
            return new byte[] { ChkA, ChkB };
        }
        /// <summary>
        /// Computes the same sums over message[offset] through message[offset + messageLenght - 1],
        /// without copying the range out.
        /// </summary>
        public static byte[] GetChecksum(byte[] message,int messageLenght, int offset)
        {
            byte ChkA = 0;
            byte ChkB = 0;
            for (int i = offset; i < offset + messageLenght; i++)
            {
                ChkA += message[i];
                ChkB += ChkA;
            }
            return new byte[] { ChkA, ChkB };
        }
    }
}
