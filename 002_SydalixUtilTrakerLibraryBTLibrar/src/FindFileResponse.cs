/*
 * Decodes one file-record reply into directory, index, key, size, association, attribute, packed
 * date and file name. Callers such as BTFileTransfer then use the key and size to address the file
 * in later requests. When the reply cannot be parsed, every field stays at its default.
 */
using Sydalix.Util.TrakerLibrary.TLink;
using System;

namespace Sydalix.Util.TrakerLibrary.BTLibrary
{
	public class FindFileResponse
    { 
        public enum Associated
        {
            Unknown = 0,
            OnlyDetails = 1,
            DetailsFile = 2
        };


        /// <summary>
        /// Directory type.
        /// </summary>
		public DirectoryType directoryID;


        /// <summary>
        /// MessageInfo
        /// </summary>
        public short index;

        /// <summary>
        /// MessageInfo
        /// </summary>
        public ulong key;

        /// <summary>
        /// MessageInfo
        /// </summary>
        public ushort fileSize;

        /// <summary>
        /// MessageInfo
        /// </summary>
        public Associated assoc;
   
        /// <summary>
        /// MessageInfo
        /// </summary>
        public byte attrib;

        /// <summary>
        /// MessageInfo
        /// </summary>
		public DateTime date;

        /// <summary>
        /// MessageInfo
        /// </summary>
        public string fileName;

        public FindFileResponse()
        {
            
        }

        /// <summary>
        /// Constructor.
        /// </summary>
		public FindFileResponse(TLinkMessage resp)
        {
            object[] arrayResponseMessage = resp.getDataFromMessage("U1,U1,S2,U8,U2,U1,U1,U2,U2,STRING".Split(','));
            if (arrayResponseMessage != null)
            { 
	            // 1 is the inbox and 2 the outbox, the same bytes TrakerCOM sends for
	            // DirectoryType; any other byte gives Unknown.
	            byte dirIndex = (byte)arrayResponseMessage[0];
            switch (dirIndex)
                {
                    case 1:
                        directoryID = DirectoryType.Inbox;
                        break;
                    case 2:
                        directoryID = DirectoryType.Outbox;
                        break;
                    default:
                        directoryID = DirectoryType.Unknown;
                        break;
                }


            // Each cast unboxes, so it succeeds only if the element is boxed as exactly that type;
            // otherwise it throws InvalidCastException.
            index = (short)arrayResponseMessage[2];
            key = (ulong)arrayResponseMessage[3];
            fileSize = (ushort)arrayResponseMessage[4];
            // Wire value 0 means OnlyDetails and 1 means DetailsFile, one below the enum numbers;
            // other values give Unknown.
            switch ((byte)arrayResponseMessage[5])
            {
                case 0:
                    assoc = Associated.OnlyDetails;
                    break;
                case 1:
                    assoc = Associated.DetailsFile;
                    break;
                default:
                    assoc = Associated.Unknown;
                    break;
            }
            attrib = (byte)arrayResponseMessage[6];

            // Element 7 is a packed date word and element 8 a packed time word. For example, the
            // time word 0x63CF gives hour 0x63CF >> 11 = 12, minute (0x63CF >> 5) & 63 = 30 and
            // second 0x63CF & 31 = 15.
            int year = ((ushort)arrayResponseMessage[7] >> 9) & 127;    // The high 7 bits
            year += 1980;                                                   // year can be 1980 - 2107. 
            int month = ((ushort)arrayResponseMessage[7] >> 5) & 15;     // The next 4 bits
            int day = ((ushort)arrayResponseMessage[7]) & 31;            // The lower 5 bits
            int hour = (((ushort)arrayResponseMessage[8] >> 11) & 31);   // The high 5 bits
            int minute = ((ushort)arrayResponseMessage[8] >> 5) & 63;    // The next 6 bits
            int second = ((ushort)arrayResponseMessage[8]) & 31;         // The lower 5 bits

            // A zero month or day, a month above 12, an hour above 23 or a minute above 59 makes
            // the DateTime constructor throw. The exception is swallowed, so date keeps its
            // default value while the remaining fields are still filled.
            try
            {
                date = new DateTime(year, month, day, hour, minute, second);
            }
            catch (System.ArgumentOutOfRangeException) { }


            fileName = (string)arrayResponseMessage[9];
            } 
        }
    }

 }
