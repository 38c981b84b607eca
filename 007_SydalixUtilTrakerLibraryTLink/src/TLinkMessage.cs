/*
 * Models one TLink frame: class id, message id, a big-endian 16-bit length, the message bytes and
 * a two-byte checksum. Each factory method reloads TLink.xml beside the assembly, which supplies
 * each message's name, ids, expected length, msgStructure type codes and description.
 * generateTLinkMessage builds a message by name or ids, and parsePayload splits a received buffer
 * and picks the matching definition. getDataFromMessage and setMessage convert between message
 * bytes and typed values by the msgStructure codes, and generatePayload passes ids and bytes to
 * PayloadBuilder. Subclasses start from generateTLinkMessage(name) or copy a parsed message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Globalization;
using System.Xml.Linq;
using System.Reflection;

namespace Sydalix.Util.TrakerLibrary.TLink
{
    public class TLinkMessage
    {
        private byte[] message;
        private byte classId;
        private byte msgId;
        /// <summary>
        /// Expected message length, taken from the frame header, from the length attribute in
        /// TLink.xml, or fixed at 2 for acknowledgements. A value of 0 turns the mismatch checks
        /// off.
        /// </summary>
        private ushort lenght;
        /// <summary>
        /// Checksum bytes copied from a received buffer; it stays null for messages built by the
        /// generateTLinkMessage overloads.
        /// </summary>
        private byte[] chk;
        private bool ack;
        private bool nack;
        /// <summary>
        /// Set when the byte count, frame size or declared length disagree; no code here clears it.
        /// </summary>
        private bool isMessageLenghtWrong;
        private string name = "";
        /// <summary>
        /// Comma-separated type codes such as U1, U2 or STRING, which getDataFromMessage walks in
        /// order.
        /// </summary>
        private string msg_structure = "";
        private string description = "";

        #region Various Properties
        public byte[] Message
        {
            get { return message; }
            set
            {
                message = value;

                // The check runs only when both an expected length and bytes exist. It can set the
                // flag but never reset it, so a correctly sized array assigned later leaves an
                // earlier error in place.
                if (message != null && lenght > 0 && lenght != message.Length) isMessageLenghtWrong = true;
            }
        }
        public bool Ack
        {
            get { return ack; }
            set { ack = value; }
        }
        public bool NAck
        {
            get { return nack; }
            set { nack = value; }
        }
        public bool IsMessageLenghtWrong
        {
            get { return isMessageLenghtWrong;}
        }
        public string Name
        {
            get { return name; }
        }
        public string MessageStructure
        {
            get { return msg_structure; }
        }
        public string Description
        {
            get { return description; }
        }
        #endregion

        /// <summary>
        /// Copies every field of an already resolved message so a subclass inherits its ids,
        /// definition and data. The message and checksum arrays are shared by reference, not
        /// duplicated.
        /// </summary>
        internal TLinkMessage(TLinkMessage tLink)
        {
            classId = tLink.classId;
            msgId = tLink.msgId;
            msg_structure = tLink.msg_structure;
            name = tLink.name;
            lenght = tLink.lenght;
            isMessageLenghtWrong = tLink.isMessageLenghtWrong;
            chk = tLink.chk;
            message = tLink.message;
            ack = tLink.ack;
            nack = tLink.nack;
            description = tLink.description;
        }

        /// <summary>
        /// The Message setter runs while lenght is still 0, so no length check happens here.
        /// Callers that set lenght later in an object initializer must check again.
        /// </summary>
        internal TLinkMessage(byte[] message)
        {
            Message = message;
        }

        /// <summary>
        /// msg_lenght is the frame size within buf, including the two checksum bytes at its end. A
        /// null buf leaves every field at its default, which the id-based factory uses to get a
        /// blank instance.
        /// </summary>
        internal TLinkMessage(byte[] buf, int msg_lenght)
        {
            if (buf == null) return;

            // An acknowledgement starts with 0x05 and then 0x01 (ack) or 0x02 (nack). Bytes 4 and
            // 5 hold the ids of the acknowledged message, and they become this message's ids.
            if (buf.Length > 5 && buf[0] == 0x05 && (buf[1] == 0x01 || buf[1] == 0x02))
            {
                if (buf[1] == 0x01) Ack = true;
                if (buf[1] == 0x02) nack = true;

                classId = buf[4];
                msgId = buf[5];
                // Message stays null while lenght is fixed at 2, so the length checks elsewhere
                // never fire for acknowledgements.
                lenght = 2;
                Message = null;
                chk = new byte[2];
                // The checksum is the last two of the first msg_lenght bytes; an out-of-range
                // msg_lenght leaves it as two zero bytes.
                if (msg_lenght >= 2 && msg_lenght <= buf.Length) Array.Copy(buf, msg_lenght - 2, chk, 0, 2);
            }
            else
            {
                chk = new byte[2];
                // Fewer than four bytes cannot hold both ids and the length, so the frame is
                // flagged and nothing more is read.
                if (buf.Length < 4)
                {
                    isMessageLenghtWrong = true;
                    return;
                }
                classId = buf[0];
                msgId = buf[1];
                // The length is stored most significant byte first. Swapping the pair lets
                // BitConverter read it, and swapping back leaves the caller's buffer unchanged.
                Array.Reverse(buf, 2, 2);
                lenght = BitConverter.ToUInt16(buf, 2);
                Array.Reverse(buf, 2, 2);
                // Copies no more than the bytes actually present after the header. For example,
                // buf 06 01 00 03 a b c k1 k2 with msg_lenght 9 gives lenght 3, Message a b c and
                // chk k1 k2. A declared length of 10 with only 5 bytes after the header gives a
                // 5-byte Message, and the setter flags the mismatch.
                int available = Math.Min(lenght, buf.Length - 4);
                Message = new byte[available];
                Array.Copy(buf, 4, Message, 0, available);
                // A msg_lenght outside 2..buf.Length leaves the checksum position unknown, so the
                // frame is flagged.
                if (msg_lenght >= 2 && msg_lenght <= buf.Length) Array.Copy(buf, msg_lenght - 2, chk, 0, 2);
                else isMessageLenghtWrong = true;
            }
        }

        /// <summary>
        /// Returns a message with no bytes, filled from the first TLink.xml entry whose hex classid
        /// and messageid match, or null when none does.
        /// </summary>
        public static TLinkMessage generateTLinkMessage(byte classId, byte msgId)
        {
            // TLink.xml must be in the directory of the assembly that contains TLinkMessage, and
            // it is reloaded on every call.
            String path = Path.GetDirectoryName(System.Reflection.Assembly.GetAssembly(typeof(TLinkMessage)).Location);
            XDocument doc = XDocument.Load(Path.Combine(path, "TLink.xml"));

            IEnumerable<TLinkMessage> queryResult =
                from msg in doc.Descendants("Message")
                where (byte.Parse(msg.Attribute("classid").Value, NumberStyles.HexNumber) == classId && byte.Parse(msg.Attribute("messageid").Value, NumberStyles.HexNumber) == msgId)
                select new TLinkMessage(null, 0) 
                { 
                    // classid, messageid and name are read with no presence check, so enumerating
                    // the query throws on any Message element that lacks them. length,
                    // msgStructure and description are optional.
                    classId = byte.Parse(msg.Attribute("classid").Value, NumberStyles.HexNumber), 
                    msgId = byte.Parse(msg.Attribute("messageid").Value, NumberStyles.HexNumber), 
                    name = msg.Attribute("name").Value,
                    lenght = msg.Attribute("length") != null ?  ushort.Parse(msg.Attribute("length").Value) : (ushort)0,
                    msg_structure = (msg.Attribute("msgStructure") != null) ? msg.Attribute("msgStructure").Value : "",
                    description = (msg.Attribute("description") != null) ? msg.Attribute("description").Value : ""
                };

            // The query is lazy, so parsing and object creation happen here, and only the first
            // match is built.
            foreach (TLinkMessage m in queryResult) return m;

            return null;
        }

        /// <summary>
        /// Splits a received frame with the buffer constructor, then takes the name and
        /// msgStructure from the TLink.xml entry with the same ids that best fits the message
        /// length.
        /// </summary>
        public static TLinkMessage parsePayload(byte[] buf, int msg_lenght)
        {
            TLinkMessage ret = new TLinkMessage(buf, msg_lenght);
            String path = Path.GetDirectoryName(System.Reflection.Assembly.GetAssembly(typeof(TLinkMessage)).Location);
            XDocument doc = XDocument.Load(Path.Combine(path, "TLink.xml"));

            var queryResult =
                from msg in doc.Descendants("Message")
                where (byte.Parse(msg.Attribute("classid").Value, NumberStyles.HexNumber) == ret.classId && byte.Parse(msg.Attribute("messageid").Value, NumberStyles.HexNumber) == ret.msgId)
                select new
                {
                    name = msg.Attribute("name").Value,
                    lenght = msg.Attribute("length") != null ? ushort.Parse(msg.Attribute("length").Value) : 0,
                    msg_structure = (msg.Attribute("msgStructure") != null) ? msg.Attribute("msgStructure").Value : "",
                    description = (msg.Attribute("description") != null) ? msg.Attribute("description").Value : ""
                };

            // Selection order: the first entry whose length equals the message byte count wins at
            // once, otherwise the last entry with length 0, otherwise the first entry. With
            // lengths 4, 0, 8 and 8 message bytes index 2 is picked, and with 6 bytes index 1.
            // Lengths 4, 8 with 6 bytes pick index 0.
            int m1 = -1, n = -1; // m1 is index of the selected row. n is order number of current row in WHERE clause;

            foreach (var msg in queryResult)
            {
                n++;
                if (m1 == -1) m1 = 0;
                if (ret.message != null && ret.message.Length == msg.lenght)// if value in msg length == lenght of message
                {
                    m1 = n;
                    break;
                }
                if (msg.lenght == 0) m1 = n; 
            }

            // m1 stays -1 only when no entry has these ids, leaving name and structure empty, so
            // getDataFromMessage returns null.
            if (m1 > -1)
            {
                // Each ElementAt enumerates the lazy query again over the loaded document. Only
                // name and structure are copied; description stays empty and lenght keeps the
                // header value.
                ret.msg_structure = queryResult.ElementAt(m1).msg_structure;
                ret.name = queryResult.ElementAt(m1).name;
                // Acknowledgements are exempt. Otherwise, a header length that differs from a
                // nonzero length in the chosen entry flags the message.
                if (!ret.Ack && !ret.NAck && ret.message != null && ret.lenght > 0 && queryResult.ElementAt(m1).lenght > 0 && ret.lenght != queryResult.ElementAt(m1).lenght) ret.isMessageLenghtWrong = true;
            }
            
            return ret;
        }

        /// <summary>
        /// Splits on commas only and keeps spaces, so an entry with a leading space matches no type
        /// code.
        /// </summary>
        private string[] parseMsgStructureString(string niz)
        {
            if (niz == null) return null;

            return niz.Split(new Char[] {','});
        }

        #region Get Data From Message
                /// <summary>
        /// This function returns the data of this message calculated according to msgStructure from TLink.xml
        /// </summary>
        /// <returns>Array of Objects corresponding to Message contained data or null if msgStructure is not aviable or no data in Message</returns>
        public Object[] getDataFromMessage()
        {
            return getDataFromMessage(parseMsgStructureString(msg_structure));
        }

        public Object[] getDataFromMessage(String[] types)
        {
            // Nothing is decoded without both a structure and at least one message byte.
            if (types == null || types.Length == 0 || message == null || message.Length == 0) return null;

            // Holds one value per type code, in order. An unknown code, or bytes that run out
            // before a field ends, returns null rather than a partial array; bytes left after the
            // last field are ignored.
            Object[] ret = new Object[types.Length];

            int cur = 0;

            for (int i = 0; i < types.Length; i++)
            {
                // Codes match ignoring case. U1 gives a byte, and S1 gives an sbyte with the same
                // bits.
                if (types[i].Equals("U1", StringComparison.OrdinalIgnoreCase))
                {
                    if (cur + 1 > message.Length) return null;
                    ret[i] = message[cur];
                    cur++;
                }
                else
                    if (types[i].Equals("S1", StringComparison.OrdinalIgnoreCase))
                    {
                        if (cur + 1 > message.Length) return null;
                        ret[i] = (sbyte)message[cur];
                        cur++;
                    }
                    else
                        if (types[i].Equals("U2", StringComparison.OrdinalIgnoreCase))
                        {
                            if (cur + 2 > message.Length) return null;
                            // Multibyte fields are big-endian: each is reversed in place so
                            // BitConverter can read it, then reversed back so message is left
                            // unchanged. For example, bytes 01 2C as U2 give 300.
                            Array.Reverse(message, cur, 2);
                            ret[i] = BitConverter.ToUInt16(message, cur);
                            Array.Reverse(message, cur, 2);
                            cur += 2;
                        }
                        else
                            if (types[i].Equals("S2", StringComparison.OrdinalIgnoreCase))
                            {
                                if (cur + 2 > message.Length) return null;
                                Array.Reverse(message, cur, 2);
                                ret[i] = BitConverter.ToInt16(message, cur);
                                Array.Reverse(message, cur, 2);
                                cur += 2;
                            }
                            else
                                if (types[i].Equals("U4", StringComparison.OrdinalIgnoreCase))
                                {
                                    if (cur + 4 > message.Length) return null;
                                    Array.Reverse(message, cur, 4);
                                    ret[i] = BitConverter.ToUInt32(message, cur);
                                    Array.Reverse(message, cur, 4);
                                    cur += 4;
                                }
                                else
                                    if (types[i].Equals("S4", StringComparison.OrdinalIgnoreCase))
                                    {
                                        if (cur + 4 > message.Length) return null;
                                        Array.Reverse(message, cur, 4);
                                        ret[i] = BitConverter.ToInt32(message, cur);
                                        Array.Reverse(message, cur, 4);
                                        cur += 4;
                                    }
                                    else
                                        if (types[i].Equals("U8", StringComparison.OrdinalIgnoreCase))
                                        {
                                            if (cur + 8 > message.Length) return null;
                                            Array.Reverse(message, cur, 8);
                                            ret[i] = BitConverter.ToUInt64(message, cur);
                                            Array.Reverse(message, cur, 8);
                                            cur += 8;
                                        }
                                        else
                                            if (types[i].Equals("BOOL", StringComparison.OrdinalIgnoreCase))
                                            {
                                                if (cur + 1 > message.Length) return null;
                                                // Only 0xAA decodes as true; every other byte
                                                // decodes as false, including the 0xA9 that
                                                // setMessage writes for false.
                                                if (message[cur] == 0xaa) ret[i] = true; else ret[i] = false;
                                                cur++;
                                            }
                                            else
                                                if (types[i].Equals("STRING", StringComparison.OrdinalIgnoreCase))
                                                {
                                                    // dist first stops on the NUL, then becomes the
                                                    // string length plus one for the terminator. Bytes A
                                                    // B 00 at cur 0 stop at 2, dist becomes 3, the
                                                    // result is AB and cur advances by 3. Without a NUL,
                                                    // A B as the last two bytes give dist 3, more than
                                                    // the bytes left, so null is returned.
                                                    int dist = cur;
                                                    while (dist < message.Length && message[dist] != 0) dist++;
                                                    dist -= (cur - 1);
                                                    if (cur + dist > message.Length) return null;
                                                    ret[i] = Encoding.ASCII.GetString(message, cur, dist - 1);
                                                    cur += dist;
                                                }
                                                else return null;
            }

            return ret;
        }
        #endregion

        /// <summary>
        /// Encodes objects into a new message array in two passes: the first sums the byte size of
        /// each supported value, the second writes them with multibyte values most significant
        /// first. Null entries and unsupported types add no bytes. Returns false, leaving message
        /// untouched, when objects is null or nothing can be encoded.
        /// </summary>
        public bool setMessage(Object[] objects)
        {
            if (objects == null) return false;

            int len = 0;//byte array lenght in objects[]

            for (int i = 0; i < objects.Length; i++)
            {
                if (objects[i] is byte) len++;
                else
                    if (objects[i] is sbyte) len++;
                    else
                        if (objects[i] is ushort) len += 2;
                        else
                            if (objects[i] is short) len += 2;
                            else
                                if (objects[i] is uint) len += 4;
                                else
                                    if (objects[i] is int) len += 4;
                                    else
                                        if (objects[i] is ulong) len += 8;
                                        else
                                            if (objects[i] is bool) len++;
                                            else
                                                if (objects[i] is string)
                                                {
                                                    // Strings get a NUL appended unless they already end
                                                    // in one, and the terminated string replaces the
                                                    // caller's array element. Each char counts as one
                                                    // byte because the ASCII encoding below writes one
                                                    // byte per char.
                                                    if (((string)objects[i]).Length >= 0 && !((string)objects[i]).EndsWith("\0", StringComparison.Ordinal)) objects[i] = ((string)objects[i]) + "\0"; 
                                                    len += ((string)objects[i]).Length;
                                                }
            }

            if (len == 0) return false;

            message = new Byte[len];

            // len is reused as the write position, so both passes must handle the same types in
            // the same order with the same sizes.
            len = 0;

            for (int i = 0; i < objects.Length; i++)
            {
                if (objects[i] is byte)
                {
                    message[len] = (byte)objects[i];
                    len++;
                }
                else
                    if (objects[i] is sbyte)
                    {
                        message[len] = (byte)(sbyte)objects[i];
                        len++;
                    }
                    else
                        if (objects[i] is ushort)
                        {
                            // Reversing the copied bytes matches the reversal getDataFromMessage
                            // applies when reading them back, so 300 is written as 01 2C.
                            Array.Copy(BitConverter.GetBytes((ushort)objects[i]), 0, message, len, 2);
                            Array.Reverse(message, len, 2);
                            len += 2;
                        }
                        else
                            if (objects[i] is short)
                            {
                                Array.Copy(BitConverter.GetBytes((short)objects[i]), 0, message, len, 2);
                                Array.Reverse(message, len, 2);
                                len += 2;
                            }
                            else
                                if (objects[i] is uint)
                                {
                                    Array.Copy(BitConverter.GetBytes((uint)objects[i]), 0, message, len, 4);
                                    Array.Reverse(message, len, 4);
                                    len += 4;
                                }
                                else
                                    if (objects[i] is int)
                                    {
                                        Array.Copy(BitConverter.GetBytes((int)objects[i]), 0, message, len, 4);
                                        Array.Reverse(message, len, 4);
                                        len += 4;
                                    }
                                    else
                                        if (objects[i] is ulong)
                                        {
                                            Array.Copy(BitConverter.GetBytes((ulong)objects[i]), 0, message, len, 8);
                                            Array.Reverse(message, len, 8);
                                            len += 8;
                                        }
                                        else
                                            if (objects[i] is bool)
                                            {
                                                if ((bool)objects[i]) message[len] = 0xAA;
                                                else message[len] = 0xA9;
                                                len++;
                                            }
                                            else
                                                if (objects[i] is string)
                                                {
                                                    // The ASCII encoding writes '?' for non-ASCII chars,
                                                    // so the byte count still equals the char count.
                                                    Array.Copy(Encoding.ASCII.GetBytes((string)objects[i]), 0, message, len, ((string)objects[i]).Length);
                                                    len += ((string)objects[i]).Length;
                                                }
            }

            // The same one-way length check as in the Message setter, needed because message was
            // assigned to the field directly.
            if (message != null && lenght > 0 && lenght != message.Length) isMessageLenghtWrong = true;

            return true;
        }

        /// <summary>
        /// Builds the frame through PayloadBuilder and leaves out the message part when there are
        /// no bytes. Subclasses call setMessage first and then this method.
        /// </summary>
        public virtual byte[] generatePayload()
        {
            if (message == null) return PayloadBuilder.getPayload(classId, msgId);
            else return PayloadBuilder.getPayload(classId, msgId, message);
        }

        public byte[] generatePayloadWithoutMessage()
        {
            return PayloadBuilder.getPayload(classId, msgId);
        }

        /// <summary>
        /// Returns a message for the first TLink.xml entry whose name equals name exactly, with
        /// message as its bytes, or null when nothing matches.
        /// </summary>
        public static TLinkMessage generateTLinkMessage(String name, byte[] message)
        {
            String path = Path.GetDirectoryName(System.Reflection.Assembly.GetAssembly(typeof(TLinkMessage)).Location);
            XDocument doc = XDocument.Load(Path.Combine(path, "TLink.xml"));

            IEnumerable<TLinkMessage> queryResult =
                from msg in doc.Descendants("Message")
                where (msg.Attribute("name").Value == name)
                select new TLinkMessage(message)
                {
                    classId = byte.Parse(msg.Attribute("classid").Value, NumberStyles.HexNumber),
                    msgId = byte.Parse(msg.Attribute("messageid").Value, NumberStyles.HexNumber),
                    name = msg.Attribute("name").Value,
                    lenght = msg.Attribute("length") != null ? ushort.Parse(msg.Attribute("length").Value) : (ushort)0,
                    msg_structure = (msg.Attribute("msgStructure") != null) ? msg.Attribute("msgStructure").Value : "",
                    description = (msg.Attribute("description") != null) ? msg.Attribute("description").Value : ""
                };

            foreach (TLinkMessage m in queryResult)
            {
                // The length is checked again because the constructor ran the Message setter
                // before the initializer set lenght.
                if (m.message != null && m.lenght > 0 && m.lenght != m.message.Length) m.isMessageLenghtWrong = true;
                return m;
            }
            return null;
        }

        public static TLinkMessage generateTLinkMessage(String name)
        {
            return generateTLinkMessage(name, null);
        }

        /// <summary>
        /// Checks a whole frame: both ids, a two-byte big-endian length, that many message bytes
        /// and two checksum bytes. A length of 3 therefore needs exactly 9 bytes.
        /// </summary>
        public static bool verifyPayload(byte[] payload)
        {
            if (payload == null) return false;
            if (payload.Length < 6) return false;//minimal required payload is without chk and with zero lenght and some invalid class and msg id;
            Array.Reverse(payload, 2, 2);
            ushort lenght = BitConverter.ToUInt16(payload, 2);
            Array.Reverse(payload, 2, 2);
            if (payload.Length != lenght + 6) return false;//payload does not have specified lenght
            // The computed pair must equal the frame's last two bytes, first to first and second
            // to second.
            byte[] chk = PayloadBuilder.GetChecksum(payload, payload.Length - 2, 0);
            if (chk[0] != payload[payload.Length - 2] || chk[1] != payload[payload.Length - 1]) return false;//invalid chk

            return true;
        }
    }
}
