/*
 * COM-visible dual interface to check an XML file against an XSD file and then fetch the last
 * error message.
 */
using System.Runtime.InteropServices;

namespace eXmlXsdLibrary
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("1B7A4E92-58C3-4D6F-A0E2-7F9C3B15D846")]
    public interface IeXmlXsdLibrary
    {
        bool ValidateXmlXsd(string XmlFile, string XsdFile);
        string GetLastErrorMessage();
    }
}
