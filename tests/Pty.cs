using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

/// <summary>
/// A stand-in device program behind a pty made by socat; Dispose ends socat and the program by
/// their process id.
/// </summary>
public sealed class Pty : IDisposable
{
    public readonly string Folder = Directory.CreateTempSubdirectory("pty").FullName;
    public readonly string Port;
    readonly Process socat;

    /// <summary>A stand-in built beside the tests: its dll name and arguments.</summary>
    public static Pty Stub(string program)
    {
        return new Pty("dotnet " + Path.Combine(AppContext.BaseDirectory, program));
    }

    public Pty(string command)
    {
        Port = Path.Combine(Folder, "tty0");
        socat = Process.Start("socat", "pty,raw,echo=0,link=" + Port + " \"EXEC:" + command + "\"");
        for (int i = 0; i < 100 && !File.Exists(Port); i++) Thread.Sleep(50);
    }

    public void Dispose()
    {
        socat.Kill(true);
        socat.WaitForExit();
    }
}
