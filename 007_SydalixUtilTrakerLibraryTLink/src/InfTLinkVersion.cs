/*
 * Exposes a version pair read straight from the first two elements of Message, not from the
 * decoded data objects.
 */
namespace Sydalix.Util.TrakerLibrary.TLink
{
    public class InfTLinkVersion : TLinkMessage
    {
        public int Major
        {
            get 
            {
                return major;
            }
        }

        public int Minor
        {
            get 
            {
                return minor;
            }
        }
        private int major;
        private int minor;

        public InfTLinkVersion():base(generateTLinkMessage("INF_TLINK_VERSION"))
        {
            
        }
        public InfTLinkVersion(TLinkMessage tLink):base(tLink)
        {
            // With fewer than two elements, or a null Message, Major and Minor stay 0.
            if (Message != null && Message.Length > 1)
            {
                major = Message[0];
                minor = Message[1];
            }
        }
    }
}
