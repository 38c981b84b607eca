/*
 * Tests drive the serial GPS code against a receiver program that socat runs behind a
 * pseudo-terminal; the assertions read the program's four arguments back as latitude, longitude,
 * fix quality and satellite count. GPSModule is checked through its whole life: start, polling for
 * a position, a second start, stop, and calls after stop, each with its error text. The
 * event-raising GPS class is checked separately, as is the NMEA parser that hands back unfinished
 * text between calls. The ICES lookups are checked from the built-in rectangle table, from a
 * shapefile and from Area objects.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using DRATAZA;
using ECATCHGPSModule;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Esri;
using PrisaZa.GPS;
using Xunit;

public class GPSTests
{
    /// <summary>
    /// Polls until the receiver's first sentence has been parsed. Attempts 0 to 49 swallow the
    /// exception and sleep 200 ms, so about ten seconds pass before attempt 50 lets the exception
    /// through and fail the test.
    /// </summary>
    static string WaitForPosition(GPSModule gps)
    {
        for (int i = 0; ; i++)
        {
            try { return gps.getPosition(); }
            catch (Exception) when (i < 50) { Thread.Sleep(200); }
        }
    }

    [Fact]
    public void PositionFromTheReceiverUntilStopped()
    {
        using var receiver = Pty.Stub("GpsReceiver.dll -33.5 -18.25 1 8");
        var gps = new GPSModule();
        gps.startGPS(receiver.Port, 4800, "None", 8, "One");
        // The position comes back as text, latitude first and longitude second, separated by '|'.
        string[] position = WaitForPosition(gps).Split('|');
        Assert.Equal(-33.5, double.Parse(position[0]), 6);
        Assert.Equal(-18.25, double.Parse(position[1]), 6);

        // While started, a second start on the same module is refused instead of reopening the
        // port.
        Assert.Equal("ERROR: GPS Port is already open.", Assert.Throws<Exception>(() => gps.startGPS(receiver.Port, 4800, "None", 8, "One")).Message);
        gps.stopGPS();
        Assert.Equal("The GPS Port is closed. Please start GPS.", Assert.Throws<Exception>(() => gps.getPosition()).Message);
        // Stopping a module that is already stopped throws too, with the generic message.
        Assert.Equal("Unknown error.", Assert.Throws<Exception>(() => gps.stopGPS()).Message);
    }

    [Fact]
    public void PositionErrors()
    {
        using (var noFix = Pty.Stub("GpsReceiver.dll 52.1 4.3 0 3"))
        {
            var gps = new GPSModule();
            gps.startGPS(noFix.Port, 4800, "None", 8, "One");
            string message = "";
            // Early polls may throw a different message before the first no-fix sentence arrives,
            // so the loop keeps polling for up to about ten seconds; every attempt must still
            // throw.
            for (int i = 0; i < 50 && message != "The GPS does not have a fix."; i++, Thread.Sleep(200))
                message = Assert.Throws<Exception>(() => gps.getPosition()).Message;
            Assert.Equal("The GPS does not have a fix.", message);
            gps.stopGPS();
        }
        // sleep writes nothing to the pty, so the module has the port open but has never parsed a
        // position.
        using (var silent = new Pty("sleep 60"))
        {
            var gps = new GPSModule();
            gps.startGPS(silent.Port, 4800, "Even", 8, "Two");
            Assert.Equal("No valid positions received. Please wait.", Assert.Throws<Exception>(() => gps.getPosition()).Message);
            gps.stopGPS();

            // Parity and stop-bit names are matched exactly, so lowercase "none" and the digit "1"
            // are rejected; a path with no device behind it gives the module's own message prefix.
            Assert.StartsWith("Invalid value for GPSParity.", Assert.Throws<Exception>(() => gps.startGPS(silent.Port, 4800, "none", 8, "One")).Message);
            Assert.StartsWith("Invalid value for GPSStopBit.", Assert.Throws<Exception>(() => gps.startGPS(silent.Port, 4800, "None", 8, "1")).Message);
            Assert.StartsWith("Er is een fout ontstaan", Assert.Throws<Exception>(() => gps.startGPS(silent.Folder + "/nothing", 4800, "None", 8, "One")).Message);
        }
    }

    [Fact]
    public void PrisaZaGpsRaisesItsEvents()
    {
        using var receiver = Pty.Stub("GpsReceiver.dll 54.25 2.5 2 11");
        var gps = new GPS();
        // Handlers may run on the reading thread, so values cross over through a blocking
        // collection and a reset event, each waited on for at most ten seconds.
        var changed = new BlockingCollection<GGA>();
        var received = new ManualResetEventSlim();
        int closed = 0;
        gps.GGAChanged += (sender, e) => changed.Add(e.GGA);
        gps.GGAMessageReceived += (sender, e) => received.Set();
        gps.CommunicationChanged += (sender, e) => closed++;
        Assert.False(gps.IsFixed);
        gps.Open(receiver.Port, 4800, System.IO.Ports.Parity.None, 8, System.IO.Ports.StopBits.One);

        Assert.True(changed.TryTake(out GGA gga, 10000));
        Assert.Equal(54.25, gga.Latitude, 6);
        Assert.Equal(2.5, gga.Logitude, 6);
        // Fix quality 2 from the receiver maps to the differential member, and the satellite count
        // comes back as the raw text field.
        Assert.Equal(GGA_Fix.Differantial_SPSMode, gga.Fix);
        Assert.True(gps.IsFixed);
        Assert.Equal("11", gps.getNumberOfSatelites());
        Assert.True(received.Wait(10000));
        gps.Close();
        // Closing twice raises CommunicationChanged once, so the second Close has no observable
        // effect.
        gps.Close();
        Assert.Equal(1, closed);
    }

    [Fact]
    public void ParserReadsGgaSentences()
    {
        var parser = new GPSParser();
        // The complete RMC sentence is skipped and the unfinished GGA comes back as the rest,
        // which must be put in front of the next chunk; until then no GGA is current.
        string rest = parser.Parse("$GPRMC,123519,A*6A\r\n$GPGGA,123519.50,4807.038,N,01131.");
        Assert.Null(parser.CurrentGGA);
        rest = parser.Parse(rest + "000,W,1,08,0.9,545.4,M,46.9,M,,*47\r\n");
        Assert.Equal("", rest);
        // Worked values: 4807.038,N is 48 + 7.038/60 = 48.1173; 01131.000,W is -(11 + 31/60) =
        // -11.5166667; time 123519.50 becomes 12:35:19.500.
        Assert.Equal(48.1173, parser.CurrentGGA.Latitude, 4);
        Assert.Equal(-11.5166667, parser.CurrentGGA.Logitude, 6);
        Assert.Equal(new TimeSpan(0, 12, 35, 19, 500), parser.CurrentGGA.Time);
        Assert.Equal(GGA_Fix.SPSMode, parser.CurrentGGA.Fix);

        // When one chunk holds two complete GGA sentences, the later one becomes current, and the
        // trailing GSA fragment with no line end is returned untouched.
        rest = parser.Parse("$GPGGA,101010,5000.000,S,00100.000,E,1,05,,,,,,,*00\r\n$GPGGA,101011.5,5130.000,N,00330.000,E,9,05,,,,,,,*00\r\n$GPGSA,A,3");
        Assert.Equal("$GPGSA,A,3", rest);
        Assert.Equal(51.5, parser.CurrentGGA.Latitude, 6);
        Assert.Equal(3.5, parser.CurrentGGA.Logitude, 6);
        Assert.Equal(new TimeSpan(0, 10, 10, 11, 500), parser.CurrentGGA.Time);
        // Fix value 9 comes out as None; 5130.000,N is 51 + 30/60 = 51.5.
        Assert.Equal(GGA_Fix.None, parser.CurrentGGA.Fix);
    }

    [Fact]
    public void IcesRectangleFromTheDatabase()
    {
        var gps = new GPSModule();
        Assert.Equal("37F2", gps.getCurrentICESArea(54.2, 2.5));
        Assert.Equal("31E9", gps.getCurrentICESArea(51.3, -0.5));
        Assert.Equal("01A0", new AreaList().getArea(36.1, -43.9));
        // A latitude outside the table's rows surfaces as an index error, not as an empty result.
        Assert.Throws<IndexOutOfRangeException>(() => gps.getCurrentICESArea(20.0, 2.5));
    }

    [Fact]
    public void IcesAreaFromTheShapefile()
    {
        string shapefile = Path.Combine(Directory.CreateTempSubdirectory("ices").FullName, "areas.shp");
        var factory = new GeometryFactory();
        Shapefile.WriteAllFeatures(new[]
        {
            new Feature(factory.ToGeometry(new Envelope(-4, 8, 53.5, 57.5)), new AttributesTable { { "ICES_area", "IVb" } }),
            new Feature(factory.ToGeometry(new Envelope(0, 4, 51, 53.5)), new AttributesTable { { "ICES_area", "IVc" } }),
        }, shapefile);

        var gps = new GPSModule();
        gps.setShapeFile(shapefile);
        Assert.Equal("IVb", gps.getCurrentICESCode(54.2, 2.5));
        Assert.Equal("IVc", gps.getCurrentICESCode(52.1, 3.3));
        // A point outside every polygon gives the empty string.
        Assert.Equal("", gps.getCurrentICESCode(45.0, -10.0));
    }

    [Fact]
    public void AreasContainAndSortByLatitude()
    {
        var area = new Area("37F2", 54.5, 54.0, 3.0, 2.0);
        Assert.True(area.Contains(new PrisaZa.GPS.WGS84Coordinate { Latitude = 54.2, Longitude = 2.5 }));
        // The corner at the north and west limits counts as inside, so those bounds are inclusive.
        Assert.True(area.Contains(new PrisaZa.GPS.WGS84Coordinate { Latitude = 54.5, Longitude = 2.0 }));
        Assert.False(area.Contains(new PrisaZa.GPS.WGS84Coordinate { Latitude = 54.6, Longitude = 2.5 }));
        Assert.False(area.Contains(new PrisaZa.GPS.WGS84Coordinate { Latitude = 54.2, Longitude = 3.1 }));

        var areas = new[]
        {
            new LatitudeArea(new Area("31F1", 51.5, 51.0, 2.0, 1.0)),
            new LatitudeArea(area),
            new LatitudeArea(new Area("33F4", 52.5, 52.0, 5.0, 4.0)),
        };
        Array.Sort(areas);
        // Sorting puts the highest latitude first, whatever the longitude.
        Assert.Equal(new[] { "37F2", "33F4", "31F1" }, Array.ConvertAll(areas, a => a.area.Name));
        // Two areas with the same latitudes and different longitudes compare as equal.
        Assert.Equal(0, areas[0].CompareTo(new LatitudeArea(new Area("37F3", 54.5, 54.0, 4.0, 3.0))));
    }
}
