/*
 * COM-visible dual interface with one call that takes a URL and a file name and returns success.
 */
using System.Runtime.InteropServices;

namespace AtsWebService
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("9C3E5B71-4D2A-4F8E-B6A1-3E7D2C58F014")]
    public interface ICallWebService
    {
        bool CallWebService(string url, string filename);
    }
}
