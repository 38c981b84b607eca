/*
 * Drives TrakerCOM, BTFileTransfer and CANport against the TrakerUnit stub reached through the Pty
 * helper, and checks the results against the stub's start options (latitude 52.1, longitude 4.3,
 * serial 4242), to which some tests add more. Each test opens its own line and routes the
 * library's two events into blocking collections. It then issues one command at a time and takes
 * the matching event within 15 seconds. Several expected numbers follow from stub rules:
 * consecutive file keys, 120-byte packets, free memory as --total minus the stored sizes, and
 * progress from --rate.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Sydalix.Util.TrakerLibrary.BTLibrary;
using Sydalix.Util.TrakerLibrary.TLink;
using Xunit;

/// <summary>
/// PortEngine keeps its connection type in a static field, so COM and CAN tests run one at a time.
/// </summary>
[Collection("tracker unit")]
public class BTLibraryTests
{
    /// <summary>
    /// Fed by addOnBTCommandReceiveEvent with the outcome of each high-level command (upload, find,
    /// delete, status and the like), so the test thread can wait for it with a time limit.
    /// </summary>
    readonly BlockingCollection<BTCommandArgs> commands = new BlockingCollection<BTCommandArgs>();
    /// <summary>
    /// Fed by addOnReceiveEvent with acknowledgements, replies to raw sends and timeout notices,
    /// which carry the request's name.
    /// </summary>
    readonly BlockingCollection<ResponseArgs> replies = new BlockingCollection<ResponseArgs>();

    /// <summary>
    /// Extra arguments come after the fixed ones, and the stub stores each option pair into a
    /// dictionary, so a repeated option would take the later value.
    /// </summary>
    static Pty Unit(string arguments = "")
    {
        return Pty.Stub("TrakerUnit.dll --lat 52.1 --lon 4.3 --serial 4242 " + arguments);
    }

    /// <summary>
    /// Every Open registers the sinks on the new TrakerCOM instance. A port opened some other way,
    /// as in the end-to-end test, must be hooked up separately.
    /// </summary>
    TrakerCOM Open(Pty line)
    {
        var traker = new TrakerCOM(line.Port, 115200);
        Assert.True(traker.isOpen(), traker.getLastError());
        traker.addOnBTCommandReceiveEvent(commands.Add);
        traker.addOnReceiveEvent(replies.Add);
        return traker;
    }

    /// <summary>
    /// Fails on the first queued event if it belongs to another command, so events must arrive in
    /// the order the test asks for them.
    /// </summary>
    BTCommandArgs Next(BTCommand command)
    {
        Assert.True(commands.TryTake(out BTCommandArgs reply, 15000), "no answer to " + command);
        Assert.Equal(command, reply.btCommand);
        return reply;
    }

    ResponseArgs NextReply()
    {
        Assert.True(replies.TryTake(out ResponseArgs reply, 15000), "no reply");
        return reply;
    }

    [Fact]
    public void PortsBaudRatesAndIds()
    {
        // Only non-null is required: the list may be empty, since the pty need not appear among
        // the system ports.
        Assert.NotNull(PortEngine.getPorts(PortEngine.ConnectionType.COM));
        Assert.Contains(115200, PortEngine.getBaudRates(PortEngine.ConnectionType.COM));
        Assert.Equal(115200, PortEngine.DefaultBaudRate(PortEngine.ConnectionType.COM));
        Assert.Equal(0, PortEngine.DefaultID(PortEngine.ConnectionType.COM));
        Assert.Equal(new[] { 5, 10, 20, 50, 100, 125, 250, 500, 800, 1000 }, PortEngine.getBaudRates(PortEngine.ConnectionType.CAN));
        Assert.Equal(500, PortEngine.DefaultBaudRate(PortEngine.ConnectionType.CAN));
        Assert.Equal(0x18, PortEngine.DefaultID(PortEngine.ConnectionType.CAN));
    }

    [Fact]
    public void OpenCloseAndTimeout()
    {
        using var line = Unit();
        var traker = Open(line);
        traker.Timeout = 5;
        Assert.Equal(5, traker.Timeout);
        traker.close();
        Assert.False(traker.isOpen());
        // A closed TrakerCOM can be reopened on the same line without building a new instance.
        Assert.True(traker.open(line.Port, 115200));

        // The path lies in the line's folder but names nothing there, so opening fails. Only a
        // non-empty error text is required, because its wording is left to the system.
        Assert.False(traker.open(Path.Combine(line.Folder, "nothing"), 115200));
        Assert.NotEqual("", traker.getLastError());
        Assert.False(traker.open(line.Port, 0));
        Assert.Equal("BaudRate must be positive.", traker.getLastError());
    }

    [Fact]
    public void TypedCfgMessageIsSetAndReadBack()
    {
        using var line = Unit();
        var traker = Open(line);

        // The stub stores any class 0x01 message that has a payload under its message id and
        // acknowledges it, so the value 90 is kept for the read that follows.
        Assert.True(traker.send(new CFGSamplingPeriod { SamplingPeriod = 90 }.generatePayload()));
        ResponseArgs ack = NextReply();
        Assert.True(ack.Response.Ack);
        Assert.Equal("CFG_SAMPLING_PERIOD", ack.Response.Name);

        // A CFG message without payload is a read. The stub answers it with the bytes it stored,
        // which CFGSamplingPeriod decodes back to 90.
        Assert.True(traker.send(new CFGSamplingPeriod().generatePayloadWithoutMessage()));
        Assert.Equal(90, new CFGSamplingPeriod(NextReply().Response).SamplingPeriod);

        // No set comes first: the stub seeds setting 0x01 from --serial at start, so this read
        // already yields 4242.
        Assert.True(traker.send(new CFGSerialNumber().generatePayloadWithoutMessage()));
        Assert.Equal(4242UL, new CFGSerialNumber(NextReply().Response).SerialKey);
        traker.close();
    }

    [Fact]
    public void UnansweredRequestTimesOut()
    {
        using var line = Unit();
        var traker = Open(line);
        traker.Timeout = 1;
        // The stub has no answer for POLL_HISTORY, so the only event is the library's timeout
        // notice, which names the unanswered request.
        Assert.True(traker.send(TLinkBuilder.HRDR()));
        ResponseArgs reply = NextReply();
        Assert.True(reply.Timeout);
        Assert.Equal("POLL_HISTORY", reply.Response.Name);
        traker.close();

        // A reply whose checksum is wrong (4F98 is right) is no answer either.
        string unit = Path.Combine(line.Folder, "corrupt.sh");
        // The script discards the 6-byte request (4 header bytes, no payload, 2 checksum bytes).
        // It then writes a frame in the stub's layout: bytes 01 10, length 0002, payload 003C,
        // checksum 4F99, which is one off the 4F98 named above. The sleep keeps the line open, so
        // the timeout, not the end of the stream, ends the wait.
        File.WriteAllText(unit, "head -c 6 >/dev/null\nprintf '\\001\\020\\000\\002\\000\\074\\117\\231'\nsleep 30\n");
        using var corrupt = new Pty("sh " + unit);
        traker = Open(corrupt);
        traker.Timeout = 1;
        Assert.True(traker.send(new CFGSamplingPeriod().generatePayloadWithoutMessage()));
        Assert.True(NextReply().Timeout);
        traker.close();
    }

    [Fact]
    public void UploadFindAllAndDownload()
    {
        using var line = Unit();
        var traker = Open(line);
        // 1000 bytes at the stub's 120-byte packet size make 8 full packets (960 bytes) and a last
        // one of 40. The byte values cycle, so a packet placed at the wrong offset would change
        // the download.
        byte[] content = Enumerable.Range(0, 1000).Select(i => (byte)(i * 7)).ToArray();
        File.WriteAllBytes(Path.Combine(line.Folder, "haul.xml"), content);

        // The Upload event's first list entry describes the stored file, including the key the
        // stub assigned. The later find and download use that key.
        Assert.True(traker.uploadFile("haul.xml", line.Folder, "station@sea", "logbook", 1));
        BTCommandArgs uploaded = Next(BTCommand.Upload);
        Assert.Equal(BTCommandStatus.Successful, uploaded.commandStatus);
        Assert.Equal(1000, uploaded.listFindAll[0].fileSize);

        Assert.True(traker.findAllFiles(DirectoryType.Outbox));
        BTCommandArgs listed = Next(BTCommand.FindAll);
        FindFileResponse entry = Assert.Single(listed.listFindAll);
        Assert.Equal("haul.xml", entry.fileName);
        Assert.Equal(1000, entry.fileSize);
        Assert.Equal(uploaded.listFindAll[0].key, entry.key);
        Assert.Equal(DirectoryType.Outbox, entry.directoryID);
        // The stub stamps uploads with local DateTime.Now and packs the time in 2-second steps, so
        // only the calendar day is compared.
        Assert.Equal(DateTime.Now.Date, entry.date.Date);

        string target = Directory.CreateTempSubdirectory("download").FullName;
        Assert.True(traker.downloadFile(entry.key, "copy.xml", target, DirectoryType.Outbox, entry.fileSize));
        Assert.Equal(BTCommandStatus.Successful, Next(BTCommand.Download).commandStatus);
        Assert.Equal(content, File.ReadAllBytes(Path.Combine(target, "copy.xml")));

        // Stub keys start at 0x0A0B0C0D00000001 and count up, so 12345 matches no file. The stub
        // refuses the packet request, and the library reports Error with this text.
        Assert.True(traker.downloadFile(12345, "none.xml", target, DirectoryType.Outbox, 10));
        Assert.Equal(BTCommandStatus.Error, Next(BTCommand.Download).commandStatus);
        Assert.Equal("File key is wrong.", traker.getLastError());
        // The refusal ends the request: it is not sent again when its packet timeout (4 s) passes.
        Assert.False(replies.TryTake(out _, 5000));
        traker.close();
    }

    [Fact]
    public void FindOneFileOfTheInbox()
    {
        // The stub loads inbox files in ordinal name order, so index 0 is a.txt and index 1 is
        // b.txt.
        using var line = Unit("--inbox " + InboxWith("a.txt", "b.txt"));
        var traker = Open(line);

        Assert.True(traker.findFile(1, DirectoryType.Inbox));
        BTCommandArgs found = Next(BTCommand.Find);
        Assert.Equal(BTCommandStatus.Ack, found.commandStatus);
        Assert.Equal("b.txt", found.listFindAll[0].fileName);
        Assert.Equal(DirectoryType.Inbox, found.listFindAll[0].directoryID);
        Assert.Equal(1, found.listFindAll[0].index);

        // With two inbox files the valid indexes are 0 and 1; the stub refuses index 2, which
        // gives NAck.
        Assert.True(traker.findFile(2, DirectoryType.Inbox));
        Assert.Equal(BTCommandStatus.NAck, Next(BTCommand.Find).commandStatus);
        traker.close();
    }

    [Fact]
    public void DeleteAndClearMemory()
    {
        using var line = Unit("--inbox " + InboxWith("a.txt", "b.txt", "c.txt"));
        var traker = Open(line);
        Assert.True(traker.findAllFiles(DirectoryType.Inbox));
        var inbox = Next(BTCommand.FindAll).listFindAll;
        Assert.Equal(3, inbox.Count);

        Assert.True(traker.deleteFile(inbox[0].key, DirectoryType.Inbox));
        Assert.Equal(BTCommandStatus.Ack, Next(BTCommand.Delete).commandStatus);
        // The first delete removed the file from the stub, so the same key now finds nothing and
        // is refused.
        Assert.True(traker.deleteFile(inbox[0].key, DirectoryType.Inbox));
        Assert.Equal(BTCommandStatus.NAck, Next(BTCommand.Delete).commandStatus);
        Assert.True(traker.findAllFiles(DirectoryType.Inbox));
        Assert.Equal(2, Next(BTCommand.FindAll).listFindAll.Count);

        // Clearing a directory removes all of its files in the stub, so the listing that follows
        // is empty.
        Assert.True(traker.clearMemory(DirectoryType.Inbox));
        Assert.Equal(BTCommandStatus.Ack, Next(BTCommand.ClearMemory).commandStatus);
        Assert.True(traker.findAllFiles(DirectoryType.Inbox));
        Assert.Empty(Next(BTCommand.FindAll).listFindAll);
        traker.close();
    }

    [Fact]
    public void SendFileAndCommunicationStatus()
    {
        // Progress is seconds since send times rate times 100 over size, capped at 100. After the
        // 100 ms sleep below, that is 0.1 × 100000 × 100 / 9 ≈ 111111 for the 9-byte file, so it
        // is capped at 100.
        using var line = Unit("--rate 100000");
        var traker = Open(line);
        File.WriteAllText(Path.Combine(line.Folder, "catch.xml"), "<catch />");
        Assert.True(traker.uploadFile("catch.xml", line.Folder, "station@sea", "logbook", 1));
        ulong key = Next(BTCommand.Upload).listFindAll[0].key;

        Assert.True(traker.getCommunicationStatus(key, DirectoryType.Outbox));
        CommunicationStatus before = Next(BTCommand.GetCommunicationStatus).communicationStatus;
        // No send has started yet, so the stub reports 0 progress. The single upload is the one
        // outbox message.
        Assert.Equal(0, before.sendProgress);
        Assert.Equal(1, before.noOfMsgOutbox);

        Assert.True(traker.sendFile(key, Tx.Send, 9));
        Assert.Equal(BTCommandStatus.Ack, Next(BTCommand.SendFile).commandStatus);
        Thread.Sleep(100);
        Assert.True(traker.getCommunicationStatus(key, DirectoryType.Outbox));
        Assert.Equal(100, Next(BTCommand.GetCommunicationStatus).communicationStatus.sendProgress);

        // Keys are handed out one by one and this is the only file, so key + 1 is unknown. The
        // stub refuses the send, and its status reply carries progress -1 with error byte 1. The
        // library reports these as 0 progress and ErroneousInquiryKey.
        Assert.True(traker.sendFile(key + 1, Tx.Send, 9));
        Assert.Equal(BTCommandStatus.NAck, Next(BTCommand.SendFile).commandStatus);
        Assert.True(traker.getCommunicationStatus(key + 1, DirectoryType.Outbox));
        CommunicationStatus unknown = Next(BTCommand.GetCommunicationStatus).communicationStatus;
        Assert.Equal(0, unknown.sendProgress);
        Assert.Equal(CommunicationStatus.CommunicationError.ErroneousInquiryKey, unknown.sendError);
        traker.close();
    }

    [Fact]
    public void VesselStatus()
    {
        using var line = Unit("--power 1");
        var traker = Open(line);
        Assert.True(traker.getVesselStatus());
        VesselStatus status = Next(BTCommand.GetVesselStatus).vesselStatus;
        // The stub sends coordinates as integers scaled by 1e7, so six decimal places survive the
        // round trip.
        Assert.Equal(52.1, status.latitude, 6);
        Assert.Equal(4.3, status.longitude, 6);
        // --power 1 makes the stub set flag 0x10 in INF_STATUS1, which the library reports as
        // power 1.
        Assert.Equal(1, status.power);
        // The stub gives the time as whole GPS-epoch seconds of its clock, so a window of a minute
        // each way allows for truncation and transfer time.
        Assert.InRange(status.time, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
        traker.close();
    }

    [Fact]
    public void TrakerStatus()
    {
        using var line = Unit("--total 5000 --inbox " + InboxWith("a.txt"));
        var traker = Open(line);
        Assert.True(traker.getTrakerStatus());
        TrakerStatus status = Next(BTCommand.GetTrakerStatus).trakerStatus;
        Assert.Equal(4242UL, status.trakerID);
        // The stub's FRW_VERSION carries 2, 5 and 258 (0x0102), which the assertion expects packed
        // as 0x02, 0x05 and 0x0102 in one word.
        Assert.Equal(0x02050102u, status.runningVersion);
        Assert.Equal(5000u, status.totalMemory);
        // The single inbox file holds the 5 bytes "mail!", and the stub's free memory is total
        // minus stored sizes: 5000 - 5.
        Assert.Equal(5000u - 5, status.freeInbox);
        traker.close();
    }

    [Fact]
    public void RebootNotice()
    {
        using var line = Unit();
        var traker = Open(line);
        var reboot = new BlockingCollection<FrwVersion>();
        traker.addOnReceiveRebootReponse(reboot.Add);
        // The stub acknowledges FRW_RESET and writes FRW_VERSION about 500 ms later. The library
        // passes that second frame to the reboot handler, not to the reply sink.
        Assert.True(traker.send(TLinkMessage.generateTLinkMessage("FRW_RESET").generatePayload()));
        Assert.True(NextReply().Response.Ack);
        Assert.True(reboot.TryTake(out FrwVersion version, 15000));
        Assert.Equal(2, version.RunningMajor);
        Assert.Equal(258, version.RunningBuild);
        traker.close();
    }

    [Fact]
    public void FileCommandErrors()
    {
        // A 100-byte memory is smaller than the 500-byte file below. The stub answers the upload
        // request with key 0 and status -1, which the library turns into Error and the memory
        // message.
        using var line = Unit("--total 100");
        var traker = Open(line);
        Assert.False(traker.uploadFile("missing.xml", line.Folder, "station@sea", "logbook", 1));
        Assert.Equal("File doesn't exists.", traker.getLastError());
        // A 37-character name is refused by uploadFile itself with a false return, before any
        // Upload event is expected.
        Assert.False(traker.uploadFile(new string('n', 37), line.Folder, "station@sea", "logbook", 1));
        Assert.StartsWith("Filename is too long.", traker.getLastError());

        File.WriteAllBytes(Path.Combine(line.Folder, "big.bin"), new byte[500]);
        Assert.True(traker.uploadFile("big.bin", line.Folder, "station@sea", "logbook", 1));
        Assert.Equal(BTCommandStatus.Error, Next(BTCommand.Upload).commandStatus);
        Assert.Equal("Not enough memory space in BlueTraker.", traker.getLastError());

        // While the vessel status request is pending, both a second command and a raw send are
        // refused as busy. Taking the event afterwards shows that the pending request still
        // completes.
        Assert.True(traker.getVesselStatus());
        Assert.False(traker.getTrakerStatus());
        Assert.Equal("BlueTraker is busy.", traker.getLastError());
        Assert.False(traker.send(TLinkBuilder.Poll()));
        Next(BTCommand.GetVesselStatus);
        traker.close();
    }

    [Fact]
    public void UploadAndSendFileEndToEnd()
    {
        using var line = Unit("--rate 100000");
        // 27 bytes at --rate 100000 reach full progress after about 27 µs, so the first status
        // poll in the sequence already reports 100.
        File.WriteAllText(Path.Combine(line.Folder, "trip.xml"), "<trip><haul>1</haul></trip>");
        var transfer = new BTFileTransfer(line.Port, 115200);
        // The transfer's own port is the only one on the line: watch what it is told.
        var traker = (TrakerCOM)typeof(BTFileTransfer).GetField("traker", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(transfer);
        traker.addOnBTCommandReceiveEvent(commands.Add);

        // It waits a minute per step by design.
        Assert.True(System.Threading.Tasks.Task.Run(() => transfer.UploadAndSendFile("trip.xml", line.Folder, "station@sea", "logbook", 1)).Wait(TimeSpan.FromMinutes(5)));

        // The transfer raises its events in a fixed order: upload, send, status, delete. Taking
        // them in that order also checks the sequence it follows.
        Assert.Equal(BTCommandStatus.Successful, Next(BTCommand.Upload).commandStatus);
        Assert.Equal(BTCommandStatus.Ack, Next(BTCommand.SendFile).commandStatus);
        Assert.Equal(100, Next(BTCommand.GetCommunicationStatus).communicationStatus.sendProgress);
        Assert.Equal(BTCommandStatus.Ack, Next(BTCommand.Delete).commandStatus);
        // The delete step removed the sent file, so the stub's outbox is empty.
        Assert.True(traker.findAllFiles(DirectoryType.Outbox));
        Assert.Empty(Next(BTCommand.FindAll).listFindAll);
        traker.close();
    }

    [Fact]
    public void CanBusPortsAndVesselStatus()
    {
        using var line = Unit();
        // The variable is process-wide, which is why the finally block clears it even when an
        // assertion fails.
        Environment.SetEnvironmentVariable("PCANBASIC_51", line.Port);
        try
        {
            string[] adapters = PortEngine.getPorts(PortEngine.ConnectionType.CAN);
            Assert.Equal("PCAN_USB 1 (51h)", adapters[0]);

            // Uses the CAN defaults checked in the first test: rate 500 and ID 0x18.
            var traker = new TrakerCOM(adapters[0], PortEngine.DefaultBaudRate(PortEngine.ConnectionType.CAN), PortEngine.DefaultID(PortEngine.ConnectionType.CAN), PortEngine.ConnectionType.CAN);
            Assert.Equal(PortEngine.ConnectionType.CAN, traker.getCurrentConnection());
            traker.addOnBTCommandReceiveEvent(commands.Add);
            Assert.True(traker.getVesselStatus());
            Assert.Equal(52.1, Next(BTCommand.GetVesselStatus).vesselStatus.latitude, 6);

            // 300 bytes span three 120-byte packets (120, 120, 60), so the upload over CAN needs
            // more than one data frame.
            File.WriteAllText(Path.Combine(line.Folder, "can.xml"), new string('x', 300));
            Assert.True(traker.uploadFile("can.xml", line.Folder, "station@sea", "logbook", 1));
            Assert.Equal(300, Next(BTCommand.Upload).listFindAll[0].fileSize);
            traker.close();
            // PortEngine keeps the connection type in a static field, so reopening as COM and
            // closing restores it for the tests that run later.
            traker.open(line.Port, 115200, 0, PortEngine.ConnectionType.COM);
            traker.close();

            // A read error other than an empty queue, here from the closed channel, ends the read.
            byte[] data = new byte[64];
            int length = 0;
            // The read runs on a task with a 5-second wait, so a read that kept looping fails the
            // test instead of hanging it.
            var read = System.Threading.Tasks.Task.Run(() => Assert.Throws<SystemException>(() => new CANport(adapters[0], 500, 0x18).Read(ref data, ref length)));
            Assert.True(read.Wait(5000));
        }
        finally
        {
            Environment.SetEnvironmentVariable("PCANBASIC_51", null);
        }
    }

    /// <summary>
    /// Each call makes a new temporary folder. Every file in it holds the 5 bytes "mail!", which
    /// the free-memory arithmetic in TrakerStatus relies on.
    /// </summary>
    static string InboxWith(params string[] names)
    {
        string inbox = Directory.CreateTempSubdirectory("inbox").FullName;
        foreach (string name in names)
            File.WriteAllText(Path.Combine(inbox, name), "mail!");
        return inbox;
    }
}
