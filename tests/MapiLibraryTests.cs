/*
 * Tests send and receive mail through MapiLibrary. Its mail backend keeps mail as folders under
 * the directory named by MAPI32_MAILDIR, read from the process environment. Each message is a
 * folder holding from, subject and body files, an optional unread marker and a files folder of
 * attachments; outgoing mail lands in numbered outbox folders. Receive builds inbox messages in
 * that layout, and the constructor points the variable at a fresh temporary folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

public class MapiLibraryTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own mail folder.
    /// </summary>
    readonly string mailFolder = Directory.CreateTempSubdirectory("mail").FullName;

    // The stand-in reads the process environment, which Environment.SetEnvironmentVariable leaves alone.
    [DllImport("libc")]
    static extern int setenv(string name, string value, int overwrite);

    [DllImport("libc")]
    static extern int unsetenv(string name);

    public MapiLibraryTests()
    {
        setenv("MAPI32_MAILDIR", mailFolder, 1);
    }

    /// <summary>
    /// Writes one inbox message. The id becomes the folder name, and the unread marker is an empty
    /// file whose presence alone counts.
    /// </summary>
    string Receive(string id, string body, bool unread, params string[] attachments)
    {
        string message = Path.Combine(mailFolder, "inbox", id);
        Directory.CreateDirectory(Path.Combine(message, "files"));
        File.WriteAllText(Path.Combine(message, "from"), "station@sea");
        File.WriteAllText(Path.Combine(message, "subject"), "mail " + id);
        File.WriteAllText(Path.Combine(message, "body"), body);
        if (unread) File.WriteAllText(Path.Combine(message, "unread"), "");
        foreach (string name in attachments)
            File.WriteAllText(Path.Combine(message, "files", name), "content of " + name);
        return message;
    }

    [Fact]
    public void SendMailWithAttachmentToTwoAddresses()
    {
        string file = Path.Combine(mailFolder, "trip.xml");
        File.WriteAllText(file, "<trip />");
        var mapi = new MapiLibrary.MapiLibrary();
        Assert.True(mapi.AddAttachment(file));
        // Recipients are split on ';' and trimmed, giving one TO line each.
        Assert.True(mapi.SendMail("a@sea; b@shore", "Logbook", "See attachment"));

        string sent = Assert.Single(Directory.GetDirectories(Path.Combine(mailFolder, "outbox")));
        Assert.Equal("TO: a@sea\nTO: b@shore\n", File.ReadAllText(Path.Combine(sent, "to")));
        Assert.Equal("Logbook", File.ReadAllText(Path.Combine(sent, "subject")));
        Assert.Equal("See attachment", File.ReadAllText(Path.Combine(sent, "body")));
        Assert.Equal("<trip />", File.ReadAllText(Path.Combine(sent, "files", "trip.xml")));

        // The attachment went with that mail only.
        Assert.True(mapi.SendMail("a@sea", "Again", "No attachment"));
        Assert.Equal(2, Directory.GetDirectories(Path.Combine(mailFolder, "outbox")).Length);
        // The second mail is numbered 0002 and its files folder is empty, so a successful send
        // clears the attachment list.
        Assert.Empty(Directory.GetFiles(Path.Combine(mailFolder, "outbox", "0002", "files")));
    }

    [Fact]
    public void SendMailFailures()
    {
        var mapi = new MapiLibrary.MapiLibrary();
        Assert.False(mapi.AddAttachment(Path.Combine(mailFolder, "missing.pdf")));
        // A trailing ';' leaves an empty recipient, which makes the whole send fail.
        Assert.False(mapi.SendMail("a@sea;", "Trailing", "empty recipient"));

        // Later tests are unaffected, because each constructor sets the variable again.
        unsetenv("MAPI32_MAILDIR");
        Assert.False(mapi.SendMail("a@sea", "No folder", "no mail folder set"));
    }

    [Fact]
    public void NewMailAndNextMailGiveEveryBody()
    {
        Receive("0001", "first body", true);
        Receive("0002", "second body", false, "note.txt");
        Receive("0003", "third body", true);
        var mapi = new MapiLibrary.MapiLibrary();

        // NewMail counts read and unread messages alike, and NextMail walks them from the highest
        // id down.
        Assert.Equal(3, mapi.NewMail());
        Assert.Equal("third body", mapi.NextMail());
        Assert.Equal("second body", mapi.NextMail());
        Assert.True(mapi.HasNextMail());
        Assert.Equal("first body", mapi.NextMail());
        Assert.False(mapi.HasNextMail());
        // Reading the inbox leaves the mails unread.
        Assert.True(File.Exists(Path.Combine(mailFolder, "inbox", "0001", "unread")));
    }

    [Fact]
    public void RevieveFilesSavesMatchingAttachmentsOfUnreadMails()
    {
        Receive("0001", "two reports", true, "catch.pdf", "haul.PDF", "photo.jpg");
        string withoutPdf = Receive("0002", "no report", true, "photo.jpg");
        string read = Receive("0003", "already read", false, "old.pdf");
        Receive("0004", "one report", true, "trip.pdf");
        // The two trailing spaces stay in the target path; the expected names are built from it
        // unchanged.
        string target = Path.Combine(mailFolder, "saved") + "  ";
        var mapi = new MapiLibrary.MapiLibrary();

        string result = mapi.RevieveFiles(target, "pdf");

        string folder = target + Path.DirectorySeparatorChar;
        // The extension matches regardless of case, only unread mails are searched, and the saved
        // paths are joined by ';' in mail order.
        Assert.Equal(folder + "catch.pdf;" + folder + "haul.PDF;" + folder + "trip.pdf", result);
        Assert.Equal("content of haul.PDF", File.ReadAllText(folder + "haul.PDF"));
        Assert.Equal("content of trip.pdf", File.ReadAllText(folder + "trip.pdf"));
        Assert.False(File.Exists(folder + "photo.jpg"));
        // Mails whose attachments were saved are removed from the inbox, while the mail with no
        // match and the read mail stay.
        Assert.Equal(new[] { withoutPdf, read }, Directory.GetDirectories(Path.Combine(mailFolder, "inbox")).OrderBy(d => d));
        // A second run finds nothing left to save and returns the empty string.
        Assert.Equal("", mapi.RevieveFiles(folder, ".pdf"));
    }

    [Fact]
    public void XmlToStringDropsBlankLinesAndTrims()
    {
        string file = Path.Combine(mailFolder, "trip.xml");
        File.WriteAllText(file, "<trip>\n\n    <haul>1</haul>  \n   \n</trip>\n");
        var mapi = new MapiLibrary.MapiLibrary();
        string nl = Environment.NewLine;
        // Blank and whitespace-only lines are dropped, the other lines are trimmed, and each kept
        // line ends with Environment.NewLine.
        Assert.Equal("<trip>" + nl + "<haul>1</haul>" + nl + "</trip>" + nl, mapi.XmlToString(file));
        Assert.Equal("Path " + file + ".gone not found", Assert.Throws<Exception>(() => mapi.XmlToString(file + ".gone")).Message);
    }
}
