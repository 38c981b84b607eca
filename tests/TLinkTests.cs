/*
 * Tests round-trip TLink frames. Each message type builds a payload with generatePayload, Decode
 * checks it with verifyPayload and parses it back with parsePayload, and the type's constructor
 * that takes the parsed message reads its fields. Frames from TLinkBuilder must verify as built
 * and fail once a bit is changed. Acknowledgement frames are built by hand from a header and
 * PayloadBuilder's checksum, and generateTLinkMessage is checked on short, unknown and signed
 * data.
 */
using System;
using System.Net;
using Sydalix.Util.TrakerLibrary.TLink;
using Xunit;

public class TLinkTests
{
    /// <summary>
    /// Passes the whole array length, so a frame that fails its checksum stops the test before
    /// parsing.
    /// </summary>
    static TLinkMessage Decode(byte[] frame)
    {
        Assert.True(TLinkMessage.verifyPayload(frame));
        return TLinkMessage.parsePayload(frame, frame.Length);
    }

    [Fact]
    public void CfgMessagesBuildAndDecodeBack()
    {
        var sampling = new CFGSamplingPeriod { SamplingPeriod = 300 };
        var decodedSampling = Decode(sampling.generatePayload());
        Assert.Equal("CFG_SAMPLING_PERIOD", decodedSampling.Name);
        Assert.Equal(300, new CFGSamplingPeriod(decodedSampling).SamplingPeriod);

        // Each line builds a typed message, decodes its frame and reads the value back through the
        // typed constructor; a value that survives shows its encoding is wide enough, as with the
        // full 64-bit serial key.
        Assert.Equal(1200, new CFGReportPeriod(Decode(new CFGReportPeriod { ReportPeriod = 1200 }.generatePayload())).ReportPeriod);
        Assert.Equal(7200, new CFGGsmStopReportPeriod(Decode(new CFGGsmStopReportPeriod { ReportPeriodStop = 7200 }.generatePayload())).ReportPeriodStop);
        Assert.Equal(0x0102030405060708UL, new CFGSerialNumber(Decode(new CFGSerialNumber { SerialKey = 0x0102030405060708UL }.generatePayload())).SerialKey);
        Assert.Equal(42u, new CFGModel(Decode(new CFGModel { Model = 42 }.generatePayload())).Model);
        Assert.Equal(8080, new CFGOpenPort1(Decode(new CFGOpenPort1 { Port = 8080 }.generatePayload())).Port);
        Assert.Equal("internet.sea", new CFGGprsApn1(Decode(new CFGGprsApn1 { Apn = "internet.sea" }.generatePayload())).Apn);
        Assert.Equal("skipper", new CFGGprsUsr1(Decode(new CFGGprsUsr1 { Username = "skipper" }.generatePayload())).Username);
        Assert.Equal("s3cret", new CFGGprsPass1(Decode(new CFGGprsPass1 { Password = "s3cret" }.generatePayload())).Password);
        Assert.Equal(IPAddress.Parse("10.1.2.3"), new CFGPrimaryIP(Decode(new CFGPrimaryIP { IPAddress = IPAddress.Parse("10.1.2.3") }.generatePayload())).IPAddress);
        // CFGActivate carries a fixed payload byte and has no settable value.
        Assert.Equal(new byte[] { 0xAA }, Decode(new CFGActivate().generatePayload()).Message);

        // Without a value the IP message is a query: ids only, no payload.
        Assert.Equal(6, new CFGPrimaryIP().generatePayload().Length);
    }

    [Fact]
    public void StatusAndVersionRepliesDecode()
    {
        var nav = new NavGPS();
        // setMessage takes the fields as boxed values of exact types. The two ints are coordinates
        // scaled by ten million, so 43000000 reads back as 4.3 and 521000000 as 52.1.
        nav.setMessage(new object[] { 43000000, 521000000, 1000000000u, (ushort)250, (ushort)90, (byte)9, (byte)3 });
        var gps = new NavGPS(Decode(nav.generatePayload()));
        Assert.Equal(4.3, gps.Longitude, 6);
        Assert.Equal(52.1, gps.Latitude, 6);
        Assert.Equal(new DateTime(2011, 9, 14, 1, 46, 40), gps.Time);
        Assert.Equal(250, gps.Speed);
        Assert.Equal(9, gps.Sat);
        Assert.Equal(NavGPS.GpsFix.GPSfix3D, gps.GPSFix);

        // InfStatus2 shares these first eleven fields; the extended array below copies them and
        // appends two strings and a serial number.
        object[] status = { (byte)0x93, 43000000, 521000000, 1000000000u, (byte)5, (byte)1, (byte)1, (byte)2, (byte)0, (byte)0, (byte)0 };
        var status1 = new InfStatus1();
        status1.setMessage(status);
        var decoded1 = Decode(status1.generatePayload());
        Assert.Equal("INF_STATUS1", decoded1.Name);
        var inf1 = new InfStatus1(decoded1);
        Assert.True(inf1.BatChrg);
        Assert.True(inf1.Pwr);
        Assert.Equal(InfStatus1.GPSStatus.Location3D, inf1.GPS);
        Assert.Equal(InfStatus1.GSMNetworkStatus.GSMNetworkRoaming, inf1.GSMNet);
        Assert.Equal(52.1, inf1.Latitude, 6);

        var status2 = new InfStatus2();
        var extended = new object[14];
        Array.Copy(status, extended, 11);
        extended[11] = "356938035643809";
        extended[12] = "300234010753370";
        extended[13] = 77u;
        status2.setMessage(extended);
        var decoded2 = Decode(status2.generatePayload());
        Assert.Equal("INF_STATUS2", decoded2.Name);
        var inf2 = new InfStatus2(decoded2);
        Assert.Equal("356938035643809", inf2.ImeiGsm);
        Assert.Equal("300234010753370", inf2.ImeiIridium);
        Assert.Equal(77u, inf2.BlueTrakerSerial);
        Assert.True(inf2.Pwr);

        var frw = new FrwVersion();
        // The raw message is set directly; the expected build 258 is the two bytes 0x01, 0x02 read
        // with the high byte first.
        frw.Message = new byte[] { 2, 5, 0x01, 0x02, 0x4E, 0x6F, 0x85, 0x00, 1, 0, 0x00, 0x07, 0x4D, 0x3C, 0x2B, 0x1A };
        var version = new FrwVersion(Decode(frw.generatePayload()));
        Assert.Equal(2, version.RunningMajor);
        Assert.Equal(5, version.RunningMinor);
        Assert.Equal(258, version.RunningBuild);
        Assert.Equal(1, version.FactoryMajor);
        Assert.Equal(7, version.FactoryBuild);
        Assert.Equal(new DateTime(1970, 1, 1).AddSeconds(0x4E6F8500), version.RunningTime);

        var tlinkVersion = new InfTLinkVersion();
        tlinkVersion.Message = new byte[] { 3, 1 };
        var decodedVersion = new InfTLinkVersion(Decode(tlinkVersion.generatePayload()));
        Assert.Equal(3, decodedVersion.Major);
        Assert.Equal(1, decodedVersion.Minor);
    }

    [Fact]
    public void BuilderFramesVerifyAndAChangedByteFails()
    {
        // Each frame verifies as built, and flipping one bit in its middle byte must then fail the
        // checksum; this includes a frame nested inside another.
        foreach (byte[] frame in new[] { TLinkBuilder.Poll(), TLinkBuilder.SamplingInterval(60), TLinkBuilder.StandBy("ENTER"),
                                         TLinkBuilder.StandBySetup(100, 60, 600), TLinkBuilder.HRDR(1, 2), TLinkBuilder.Output(1, 1),
                                         TLinkBuilder.getNavigationParameters(), TLinkBuilder.Nested(9, TLinkBuilder.Poll()) })
        {
            Assert.True(TLinkMessage.verifyPayload(frame));
            frame[frame.Length / 2] ^= 0x40;
            Assert.False(TLinkMessage.verifyPayload(frame));
        }
        // Six bytes without a matching checksum do not verify.
        Assert.False(TLinkMessage.verifyPayload(new byte[] { 0x01, 0x10, 0x00, 0x05, 0x00, 0x00 }));
        // Builder methods return null for rejected arguments: the StandBy keyword is
        // case-sensitive, and 2 is not an accepted Output state.
        Assert.Null(TLinkBuilder.StandBy("enter"));
        Assert.Null(TLinkBuilder.Output(1, 2));

        byte[] standBySetup = TLinkBuilder.StandBySetup(100, 60, 600);
        // getDataFromMessage gives the three settings back as boxed ushort values, in the order
        // they were passed.
        Assert.Equal(new object[] { (ushort)100, (ushort)60, (ushort)600 }, Decode(standBySetup).getDataFromMessage());
    }

    [Fact]
    public void ParsePayloadPicksTheDefinitionAndReadsAcknowledgements()
    {
        // Same ids, no length entry taken when no length matches.
        var query = TLinkMessage.parsePayload(TLinkBuilder.getBlueTrakerStatus(), 6);
        Assert.Equal("INF_STATUS2", query.Name);

        // The header plus its checksum makes an eight-byte frame, with the checksum filling bytes
        // six and seven.
        byte[] head = { 0x05, 0x01, 0x00, 0x02, 0x0A, 0x02 };
        byte[] ack = new byte[8];
        head.CopyTo(ack, 0);
        PayloadBuilder.GetChecksum(head).CopyTo(ack, 6);
        var acknowledged = Decode(ack);
        Assert.True(acknowledged.Ack);
        Assert.False(acknowledged.NAck);
        Assert.Equal("FES_DATA", acknowledged.Name);

        // Changing the second byte from 0x01 to 0x02 turns the acknowledgement into a refusal;
        // parsePayload is called without verifying, so the stale checksum does not matter here.
        ack[1] = 0x02;
        var refused = TLinkMessage.parsePayload(ack, 8);
        Assert.True(refused.NAck);
        Assert.False(refused.Ack);
    }

    [Fact]
    public void GetDataFromMessageOnShortPayloadGivesNull()
    {
        var message = TLinkMessage.generateTLinkMessage("NAV_GPS", new byte[] { 1, 2, 3, 4, 5 });
        // Five bytes are too few for NAV_GPS, so the message is flagged and yields null data
        // instead of throwing.
        Assert.True(message.IsMessageLenghtWrong);
        Assert.Null(message.getDataFromMessage());
        Assert.Null(TLinkMessage.generateTLinkMessage("NO_SUCH_MESSAGE"));
        // An APN of only two bytes is also too short to give data.
        Assert.Null(TLinkMessage.generateTLinkMessage("CFG_GPRS_APN1", new byte[] { 0x41, 0x42 }).getDataFromMessage());

        var signed = TLinkMessage.generateTLinkMessage("FES_STATUS_REPLY");
        // A negative sbyte keeps its sign through setMessage and getDataFromMessage.
        Assert.True(signed.setMessage(new object[] { (sbyte)-1, (byte)2, (byte)3, (byte)0 }));
        Assert.Equal(new object[] { (sbyte)-1, (byte)2, (byte)3, (byte)0 }, signed.getDataFromMessage());
    }
}
