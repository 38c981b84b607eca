/*
 * Starts the station stub as a child process on a free loopback port for every test, because xUnit
 * builds and disposes the class per test. It then checks CallWebService against that stub:
 * well-formed XML makes it return true with the file rewritten to hold the station's
 * acknowledgement, and malformed XML makes it return false with the file unchanged.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using AtsWebService;
using Xunit;

public class AtsWebServiceTests : IDisposable
{
    readonly Process station;
    readonly string url;

    public AtsWebServiceTests()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        url = "http://127.0.0.1:" + port + "/";
        station = Process.Start(new ProcessStartInfo("dotnet", "Station.dll " + port) { RedirectStandardOutput = true });
        // Blocking on this first line means the listener is running before any test posts to it.
        station.StandardOutput.ReadLine(); // "station listening on ..."
    }

    public void Dispose()
    {
        station.Kill();
        station.WaitForExit();
    }

    [Fact]
    public void PostedFileGetsTheStationsAnswer()
    {
        string file = Path.GetTempFileName();
        File.WriteAllText(file, "<catch><species>COD</species></catch>");

        Assert.True(new AtsWebServiceClass().CallWebService(url, file));
        // 37 is the byte count of the ASCII body written above: 7 + 9 + 3 + 10 + 8.
        Assert.Contains("<ack root=\"catch\" bytes=\"37\"", File.ReadAllText(file));
    }

    [Fact]
    public void RefusedPostGivesFalseAndLeavesTheFile()
    {
        string file = Path.GetTempFileName();
        File.WriteAllText(file, "<catch><species>");

        Assert.False(new AtsWebServiceClass().CallWebService(url, file));
        Assert.Equal("<catch><species>", File.ReadAllText(file));
    }
}
