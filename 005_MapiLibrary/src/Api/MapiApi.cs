/*
 * Wraps Simple MAPI from MAPI32 through P/Invoke. Logon opens a session, and its handle goes to
 * every later MAPI call together with the window handle; Logoff ends it. AddRecip and Attach queue
 * descriptors, and Send copies them into unmanaged arrays for MAPISendMail, then frees and clears
 * them whether or not the send worked. Reset, Next, Read, SaveAttachm and Delete work on the inbox
 * by message id, and Next keeps the last id it found as the seed for the following search. Each
 * message MAPI returns is copied out of a MAPI buffer into managed fields before the buffer is
 * handed back with MAPIFreeBuffer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace MapiLibrary.Api
{
    /// <summary>
    /// Sends and reads mail through Simple MAPI (MAPI32). Recipients and attachments gathered
    /// since the last Send go with the next one.
    /// </summary>
    public class MapiApi
    {
        #region Simple MAPI
        /// <summary>
        /// The flags are bits that are combined with |, e.g. MAPI_PEEK | MAPI_ENVELOPE_ONLY gives
        /// 0x80 | 0x40 = 0xC0.
        /// </summary>
        const int SUCCESS_SUCCESS = 0;
        const int MAPI_UNREAD = 0x00000001;
        const int MAPI_ENVELOPE_ONLY = 0x00000040;
        const int MAPI_PEEK = 0x00000080;
        const int MAPI_SUPPRESS_ATTACH = 0x00000800;
        const int MAPI_LONG_MSGID = 0x00004000;
        /// <summary>
        /// Recipient class values, not bits; AddRecip picks one of the two for each recipient.
        /// </summary>
        const int MAPI_TO = 1;
        const int MAPI_CC = 2;

        /// <summary>
        /// Sequential layout with ANSI strings lets the marshaller copy these field by field to and
        /// from the native structures, so the field order must stay as declared; being classes, a
        /// MapiMessage passed to MAPISendMail goes as a pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        class MapiMessage
        {
            public int ulReserved;
            public string lpszSubject;
            public string lpszNoteText;
            public string lpszMessageType;
            public string lpszDateReceived;
            public string lpszConversationID;
            public int flFlags;
            public IntPtr lpOriginator;
            public int nRecipCount;
            public IntPtr lpRecips;
            public int nFileCount;
            public IntPtr lpFiles;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        class MapiRecipDesc
        {
            public int ulReserved;
            public int ulRecipClass;
            public string lpszName;
            public string lpszAddress;
            public int ulEIDSize;
            public IntPtr lpEntryID;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        class MapiFileDesc
        {
            public int ulReserved;
            public int flFlags;
            /// <summary>
            /// -1 asks MAPI not to place the attachment at a character position in the note text.
            /// </summary>
            public int nPosition = -1;
            public string lpszPathName;
            public string lpszFileName;
            public IntPtr lpFileType;
        }

        [DllImport("MAPI32", CharSet = CharSet.Ansi)]
        static extern int MAPILogon(IntPtr ulUIParam, string lpszProfileName, string lpszPassword, int flFlags, int ulReserved, out IntPtr lplhSession);

        [DllImport("MAPI32")]
        static extern int MAPILogoff(IntPtr lhSession, IntPtr ulUIParam, int flFlags, int ulReserved);

        [DllImport("MAPI32")]
        static extern int MAPISendMail(IntPtr lhSession, IntPtr ulUIParam, MapiMessage lpMessage, int flFlags, int ulReserved);

        [DllImport("MAPI32", CharSet = CharSet.Ansi)]
        static extern int MAPIFindNext(IntPtr lhSession, IntPtr ulUIParam, string lpszMessageType, string lpszSeedMessageID, int flFlags, int ulReserved, StringBuilder lpszMessageID);

        [DllImport("MAPI32", CharSet = CharSet.Ansi)]
        static extern int MAPIReadMail(IntPtr lhSession, IntPtr ulUIParam, string lpszMessageID, int flFlags, int ulReserved, out IntPtr lppMessage);

        [DllImport("MAPI32", CharSet = CharSet.Ansi)]
        static extern int MAPIDeleteMail(IntPtr lhSession, IntPtr ulUIParam, string lpszMessageID, int flFlags, int ulReserved);

        [DllImport("MAPI32")]
        static extern int MAPIFreeBuffer(IntPtr pv);
        #endregion

        /// <summary>
        /// session is zero until Logon succeeds and again after Logoff; window is the parent handle
        /// given to every MAPI call.
        /// </summary>
        IntPtr session = IntPtr.Zero;
        IntPtr window = IntPtr.Zero;
        /// <summary>
        /// Id of the message Next last found; null makes MAPIFindNext start from the first message.
        /// </summary>
        string findSeed;
        /// <summary>
        /// Pending descriptors for the next Send, which empties both lists.
        /// </summary>
        readonly List<MapiRecipDesc> recipients = new List<MapiRecipDesc>();
        readonly List<MapiFileDesc> attachments = new List<MapiFileDesc>();

        /// <summary>
        /// Logs on with the default profile (null name and password, no flags); the window handle
        /// is kept even when logon fails.
        /// </summary>
        public bool Logon(IntPtr hwnd)
        {
            window = hwnd;
            return MAPILogon(hwnd, null, null, 0, 0, out session) == SUCCESS_SUCCESS;
        }

        public void Logoff()
        {
            // A second Logoff finds session zero and makes no MAPI call.
            if (session != IntPtr.Zero)
                MAPILogoff(session, window, 0, 0);
            session = IntPtr.Zero;
        }

        public void AddRecip(string name, string address, bool cc)
        {
            // cc false gives MAPI_TO (1), true gives MAPI_CC (2).
            recipients.Add(new MapiRecipDesc { ulRecipClass = cc ? MAPI_CC : MAPI_TO, lpszName = name, lpszAddress = address });
        }

        public void Attach(string path)
        {
            // The display name is the file part of the path, e.g. C:\out\a.xml gives a.xml.
            attachments.Add(new MapiFileDesc { lpszPathName = path, lpszFileName = Path.GetFileName(path) });
        }

        public bool Send(string subject, string body)
        {
            var message = new MapiMessage { lpszSubject = subject, lpszNoteText = body };
            // Counts and arrays come from the same pending lists; an empty list gives a zero
            // pointer with a count of 0.
            message.nRecipCount = recipients.Count;
            message.lpRecips = ToUnmanaged(recipients);
            message.nFileCount = attachments.Count;
            message.lpFiles = ToUnmanaged(attachments);
            try
            {
                return MAPISendMail(session, window, message, 0, 0) == SUCCESS_SUCCESS;
            }
            finally
            {
                // Frees with the counts used to build the arrays, so the lists may only be cleared
                // after this.
                FreeUnmanaged<MapiRecipDesc>(message.lpRecips, recipients.Count);
                FreeUnmanaged<MapiFileDesc>(message.lpFiles, attachments.Count);
                recipients.Clear();
                attachments.Clear();
            }
        }

        /// <summary>
        /// Starts the walk through the inbox over.
        /// </summary>
        public void Reset()
        {
            findSeed = null;
        }

        /// <summary>
        /// Gives the next message of the inbox, without marking it read; false after the last.
        /// </summary>
        public bool Next(ref MailEnvelop envelop)
        {
            // Receives the found id; MAPI_LONG_MSGID asks for ids up to this 512-character length.
            var id = new StringBuilder(512);
            if (MAPIFindNext(session, window, null, findSeed, MAPI_LONG_MSGID, 0, id) != SUCCESS_SUCCESS)
                return false;
            // The seed advances before the read, so the next call goes on past this message even
            // if reading it fails below.
            findSeed = id.ToString();
            MapiMessage message = ReadMail(findSeed, MAPI_PEEK | MAPI_ENVELOPE_ONLY, out IntPtr buffer);
            if (message == null)
                return false;
            envelop.id = findSeed;
            // MAPI_UNREAD is bit 0x1 of the message flags, e.g. flFlags 0x3 gives unread true.
            envelop.unread = (message.flFlags & MAPI_UNREAD) != 0;
            envelop.atts = message.nFileCount;
            // Freed only after the fields have been copied out of it.
            MAPIFreeBuffer(buffer);
            return true;
        }

        /// <summary>
        /// The body of a message, and the names of its attachments; the message stays unread.
        /// </summary>
        public string Read(string id, ref MailAttach[] atts)
        {
            MapiMessage message = ReadMail(id, MAPI_PEEK | MAPI_SUPPRESS_ATTACH, out IntPtr buffer);
            // Set before the result is checked, so a failed read leaves an empty array instead of
            // the caller's old one.
            atts = new MailAttach[0];
            if (message == null)
                return null;
            List<MapiFileDesc> files = Files(message);
            atts = files.ConvertAll(f => new MailAttach { name = f.lpszFileName }).ToArray();
            MAPIFreeBuffer(buffer);
            // PtrToStructure copied the note text into a managed string, so it stays valid after
            // the buffer is freed.
            return message.lpszNoteText;
        }

        /// <summary>
        /// Saves the named attachment of a message to path; the message is then read.
        /// </summary>
        public bool SaveAttachm(string id, string name, string path)
        {
            // Without MAPI_PEEK this read marks the message read; lpszPathName of each attachment
            // gives the file that File.Copy takes below.
            MapiMessage message = ReadMail(id, 0, out IntPtr buffer);
            if (message == null)
                return false;
            try
            {
                // Takes the first attachment whose name matches exactly and that has a path; if
                // none matches, the result is false.
                MapiFileDesc file = Files(message).Find(f => f.lpszFileName == name && f.lpszPathName != null);
                if (file == null)
                    return false;
                // An existing file at path is overwritten.
                File.Copy(file.lpszPathName, path, true);
                return true;
            }
            finally
            {
                // Runs on every path after a successful read, including when the copy throws.
                MAPIFreeBuffer(buffer);
            }
        }

        public bool Delete(string id)
        {
            return MAPIDeleteMail(session, window, id, 0, 0) == SUCCESS_SUCCESS;
        }

        /// <summary>
        /// On success the caller owns buffer and frees it after taking what it needs; on failure
        /// null comes back, and each caller then returns without freeing.
        /// </summary>
        MapiMessage ReadMail(string id, int flags, out IntPtr buffer)
        {
            if (MAPIReadMail(session, window, id, flags, 0, out buffer) != SUCCESS_SUCCESS)
                return null;
            return Marshal.PtrToStructure<MapiMessage>(buffer);
        }

        /// <summary>
        /// Steps through the native descriptor array by the marshalled size; with a size of 40
        /// bytes, the third descriptor would start at lpFiles + 80.
        /// </summary>
        static List<MapiFileDesc> Files(MapiMessage message)
        {
            var files = new List<MapiFileDesc>();
            int size = Marshal.SizeOf<MapiFileDesc>();
            for (int i = 0; i < message.nFileCount; i++)
                files.Add(Marshal.PtrToStructure<MapiFileDesc>(message.lpFiles + i * size));
            return files;
        }

        /// <summary>
        /// Allocates one block for all items and marshals each into its slot, with fDeleteOld false
        /// because the block is fresh; an empty list gives a zero pointer, which FreeUnmanaged
        /// skips.
        /// </summary>
        static IntPtr ToUnmanaged<T>(List<T> items)
        {
            if (items.Count == 0)
                return IntPtr.Zero;
            int size = Marshal.SizeOf<T>();
            IntPtr array = Marshal.AllocHGlobal(size * items.Count);
            for (int i = 0; i < items.Count; i++)
                Marshal.StructureToPtr(items[i], array + i * size, false);
            return array;
        }

        /// <summary>
        /// DestroyStructure frees the strings the marshaller allocated for each element before the
        /// block itself is freed; count must match the one used in ToUnmanaged.
        /// </summary>
        static void FreeUnmanaged<T>(IntPtr array, int count)
        {
            if (array == IntPtr.Zero)
                return;
            int size = Marshal.SizeOf<T>();
            for (int i = 0; i < count; i++)
                Marshal.DestroyStructure<T>(array + i * size);
            Marshal.FreeHGlobal(array);
        }
    }
}
