namespace MapiLibrary.Api
{
    /// <summary>
    /// One message of the inbox as MapiApi.Next finds it.
    /// </summary>
    public class MailEnvelop
    {
        /// <summary>Simple MAPI message id.</summary>
        public string id;
        public bool unread;
        /// <summary>Number of attachments.</summary>
        public int atts;
    }

    /// <summary>
    /// One attachment of a message as MapiApi.Read lists it.
    /// </summary>
    public class MailAttach
    {
        public string name;
    }
}
