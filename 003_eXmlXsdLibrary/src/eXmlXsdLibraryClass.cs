using System;
using System.Runtime.InteropServices;
using System.Xml;
using System.IO;

namespace eXmlXsdLibrary
{
    /// <summary>
    /// Stellt eine Methode zur Verfügung, um Xml Datein gegen Xsd Datein zu prüfen.
    /// Sie implementiert das Interface IeXmlXsdLibrary.
    /// </summary>
    [ComVisible(true)]
    [Guid("F5D3AC06-FBDB-4173-97CF-E9D95D45EBFE")]
    [ClassInterface(ClassInterfaceType.None)]
    public class eXmlXsdLibraryClass : IeXmlXsdLibrary
    {
        #region Private Property
        string LastError { get; set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// Gibt die letzte Fehlerfehlermeldung an der COM-Client zurück.
        /// </summary>
        /// <returns>Eine Fehlermeldung, vom Typ string.</returns>
        public string GetLastErrorMessage() { return LastError; }
        /// <summary>
        /// Überprüft eine Xml Datei auf das fehlerfreie Funktionieren der Xsd-Date
        /// </summary>
        /// <param name="XmlFile">Der Pfad zur Xml Datei (inkl. Datei)</param>
        /// <param name="XsdFile">Der Pfad zur Xsd Datei (inkl. Datei)</param>
        /// <returns>Gibt TRUE, wenn die Prüfung erfolgreich war, FALSE, wenn ein Fehler auftrat.</returns>
        public bool ValidateXmlXsd(string XmlFile, string XsdFile)
        {
            // LastError is reset on every call, so GetLastErrorMessage reports only the most
            // recent validation.
            bool isValid = false; LastError = string.Empty;
            try
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                // Passing null as namespace takes the target namespace from the XSD itself; a
                // missing or invalid schema file throws here and is reported through LastError.
                settings.Schemas.Add(null, XsdFile);
                settings.ValidationType = System.Xml.ValidationType.Schema;
                XmlDocument XmlData = new XmlDocument(); XmlData.XmlResolver = null; XmlData.Load(XmlFile);
                // The document is re-read from its InnerXml string rather than from the file, so
                // validation runs on the already parsed content; a malformed XML file fails at
                // Load before any schema check.
                XmlReader RdXml = XmlReader.Create(new StringReader(XmlData.InnerXml), settings);
                while (RdXml.Read());
                isValid = true;
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error: {0}", ex.Message);
            }
            return (isValid);
        }
        #endregion
    }
}
