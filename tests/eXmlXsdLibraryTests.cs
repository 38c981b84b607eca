/*
 * Tests eXmlXsdLibraryClass validating an XML file against an XSD, with both written to temporary
 * files. A valid file leaves an empty error message, and a value of the wrong type gives a message
 * naming the element. A missing schema file gives a message beginning with "Error: ".
 */
using System.IO;
using eXmlXsdLibrary;
using Xunit;

public class eXmlXsdLibraryTests
{
    const string Schema = @"<xs:schema xmlns:xs=""http://www.w3.org/2001/XMLSchema"">
  <xs:element name=""haul"">
    <xs:complexType><xs:sequence><xs:element name=""weight"" type=""xs:int"" /></xs:sequence></xs:complexType>
  </xs:element>
</xs:schema>";

    static string Write(string text)
    {
        // Each call makes a new temporary file, so the data and the schema never share a path.
        string file = Path.GetTempFileName();
        File.WriteAllText(file, text);
        return file;
    }

    [Fact]
    public void ValidFileAgainstItsSchema()
    {
        var validator = new eXmlXsdLibraryClass();
        Assert.True(validator.ValidateXmlXsd(Write("<haul><weight>120</weight></haul>"), Write(Schema)));
        Assert.Equal("", validator.GetLastErrorMessage());
    }

    [Fact]
    public void FileThatBreaksTheSchemaIsReported()
    {
        var validator = new eXmlXsdLibraryClass();
        Assert.False(validator.ValidateXmlXsd(Write("<haul><weight>many</weight></haul>"), Write(Schema)));
        Assert.Contains("weight", validator.GetLastErrorMessage());
    }

    [Fact]
    public void MissingSchemaIsReported()
    {
        var validator = new eXmlXsdLibraryClass();
        Assert.False(validator.ValidateXmlXsd(Write("<haul><weight>120</weight></haul>"), "/nonexistent/haul.xsd"));
        Assert.StartsWith("Error: ", validator.GetLastErrorMessage());
    }
}
