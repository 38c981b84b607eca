/*
 * Wraps a MapiApi object behind a COM-visible class so that mail can be sent, the inbox read into
 * a stack, and attachments of a chosen extension saved to a folder. Each mailbox operation logs on
 * first and logs off in a finally block, so the session ends even when a call throws. NewMail
 * fills the shared stack that HasNextMail and NextMail then drain, so NewMail must run before
 * either of them. AddAttachment hands files to the same MapiApi instance that SendMail uses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using MapiLibrary.Api;

namespace MapiLibrary
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("487689F2-E37B-4530-A150-AD11C70FAF9B")]
    public class MapiLibrary : IMapiLibrary
    {
        readonly MapiApi _mapiApi;
        /// <summary>
        /// Shared between NewMail, which replaces it, and NextMail and HasNextMail, which drain it;
        /// messages come out in the reverse of the order Next returned them.
        /// </summary>
        Stack<string> _emailList = new Stack<string>();

        public MapiLibrary()
        {
            _mapiApi = new MapiApi();
        }

        public bool SendMail(string adress, string subject, string body)
        {
            _mapiApi.Logon(IntPtr.Zero);

            foreach (string rec in adress.Split(';'))
            {
                _mapiApi.AddRecip(rec.Trim(), null, false);
            }

            try
            {
                // Any exception from Send is reported as false, and the finally block still logs
                // off.
                return _mapiApi.Send(subject, body);
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                _mapiApi.Logoff();
            }
        }

        /// <summary>
        /// Reads any text file line by line and keeps only non-blank lines, trimmed and each
        /// followed by Environment.NewLine, so "  &lt;a&gt;", "", " &lt;/a&gt;" becomes "&lt;a&gt;"
        /// and "&lt;/a&gt;" on two lines; no XML parsing takes place.
        /// </summary>
        public string XmlToString(string path)
        {
            string mailBody = "";

            if (File.Exists(path))
            {
                using (var sr = new StreamReader(path))
                {
                    while (!sr.EndOfStream)
                    {
                        var line = sr.ReadLine();
                        if (line != null && line.Trim().Length > 0)
                            mailBody += line.Trim() + Environment.NewLine;
                    }
                }
            }
            else
            {
                // A missing file throws instead of returning an empty body.
                throw new Exception("Path " + path + " not found");
            }

            return mailBody;
        }

        public int NewMail()
        {
            _emailList = new Stack<string>();
            bool next;
            MailEnvelop e;
            MailAttach[] atts = null;

            try
            {
                _mapiApi.Logon(IntPtr.Zero);
                // Reset runs before the Next loop so that the enumeration starts again from the
                // first message.
                _mapiApi.Reset();

                do
                {
                    e = new MailEnvelop();
                    // Next fills the envelope and returns false once there are no more messages,
                    // which ends the loop.
                    next = _mapiApi.Next(ref e);

                    if (next)
                    {
                        // Read returns the message text that is stacked; the attachment array it
                        // fills is not used here.
                        _emailList.Push(_mapiApi.Read(e.id, ref atts));
                    }
                } while (next);

            }
            finally
            {
                _mapiApi.Logoff();
            }

            // This is the number of messages read in this pass, because the stack was replaced at
            // the start.
            return _emailList.Count;
        }

        public string NextMail()
        {
            // This throws if the stack is empty, as it is before NewMail, so callers check
            // HasNextMail first.
            return _emailList.Pop();
        }

        public bool HasNextMail()
        {
            return _emailList.Count > 0;
        }

        /// <summary>
        /// Returns the saved file paths joined by ';', or an empty string when nothing qualified.
        /// </summary>
        public string RevieveFiles(string path, string extension)
        {
            var result = new List<string>();
            // A path that already ends in a separator is left alone, so IsInsideFolder always sees
            // a folder with a trailing separator.
            if (!path.Trim()[path.Trim().Length - 1].Equals(Path.DirectorySeparatorChar))
                path += Path.DirectorySeparatorChar;

            if (!extension.Trim()[0].Equals('.'))
                extension = "." + extension;

            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            MailAttach[] atts = null;
            bool next;
            MailEnvelop e;

            {
                try
                {
                    _mapiApi.Logon(IntPtr.Zero);
                    _mapiApi.Reset();

                    do
                    {
                        e = new MailEnvelop();
                        next = _mapiApi.Next(ref e);
                        
                        // Only unread messages that report at least one attachment are opened.
                        if (next && e.unread && e.atts != 0)
                        {
                            _mapiApi.Read(e.id, ref atts);
                            var saved = new List<string>();
                            bool allSaved = true;

                            foreach (var att in atts)
                            {
                                // The extension match ignores case, so "Report.PDF" matches
                                // ".pdf".
                                if (att.name != null && Path.GetExtension(att.name).Equals(extension,StringComparison.InvariantCultureIgnoreCase))
                                {
                                    var filePath = path + att.name;
                                    try
                                    {
                                        // A name that escapes the folder is counted as a failure,
                                        // so that message is kept.
                                        if (IsInsideFolder(path, filePath) && _mapiApi.SaveAttachm(e.id, att.name, filePath))
                                            saved.Add(filePath);
                                        else
                                            allSaved = false;
                                    }
                                    catch (Exception)
                                    {
                                        // A failed save also keeps the message from being deleted.
                                        allSaved = false;
                                    }
                                }
                            }

                            // The mail is deleted once all its matching attachments are saved;
                            // their paths count only when the delete succeeds.
                            if (saved.Count > 0 && allSaved && _mapiApi.Delete(e.id))
                                result.AddRange(saved);
                        }
                    } while (next);
                }
                finally
                {
                    _mapiApi.Logoff();
                }

                return string.Join(";", result.ToArray());
            }
        }

        public bool AddAttachment(string path)
        {
            // Attach is called only for an existing file, and a missing file returns false.
            if (File.Exists(path))
            {
                _mapiApi.Attach(path);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Guards against attachment names that escape the target folder, for example "..\x.exe" or
        /// a rooted name. The length check rejects a path equal to the folder itself. Because
        /// folder always ends in a separator here, a sibling folder such as "C:\out2" cannot match
        /// the root "C:\out\".
        /// </summary>
        private static bool IsInsideFolder(string folder, string filePath)
        {
            var root = Path.GetFullPath(folder);
            var full = Path.GetFullPath(filePath);
            return full.Length > root.Length && full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// A dual interface allows COM clients to use both early binding and late binding through
    /// IDispatch.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("6FB18E40-C361-4852-99A5-DEFC1523C9DB")]
    public interface IMapiLibrary
    {
        bool SendMail(string adress, string subject, string body);
        string XmlToString(string path);
        int NewMail();
        string NextMail();
        bool HasNextMail();
        string RevieveFiles(string path, string extension);
        bool AddAttachment(string path);
    }

}
