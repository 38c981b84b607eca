// One short example per library: it does the host's part only (creates the class as a COM client
// would, calls the job with the command-line arguments and prints the result).
using System;
using System.IO;
using System.Linq;

class Example
{
    /// <summary>
    /// Dispatches on the first argument; a missing or unknown one falls through to the usage text
    /// and exit code 1. Each case reads args by index, so too few arguments throw
    /// IndexOutOfRangeException.
    /// </summary>
    static int Main(string[] args)
    {
        switch (args.Length > 0 ? args[0] : "")
        {
            case "ats":
                {
                    // The file is printed whatever CallWebService returned, so when no file was
                    // written ReadAllText throws.
                    bool ok = new AtsWebService.AtsWebServiceClass().CallWebService(args[1], args[2]);
                    Console.WriteLine(ok);
                    Console.WriteLine(File.ReadAllText(args[2]));
                    return 0;
                }
            case "xsd":
                {
                    var validator = new eXmlXsdLibrary.eXmlXsdLibraryClass();
                    Console.WriteLine(validator.ValidateXmlXsd(args[1], args[2]));
                    // Read from the same instance after ValidateXmlXsd, and printed whether
                    // validation passed or not.
                    Console.WriteLine(validator.GetLastErrorMessage());
                    return 0;
                }
            case "tlink":
                {
                    // Spaces are removed first, e.g. "0A 1B" becomes "0A1B" and then bytes 0x0A,
                    // 0x1B; FromHexString throws on an odd length or a non-hex character.
                    byte[] frame = Convert.FromHexString(args[1].Replace(" ", ""));
                    var message = Sydalix.Util.TrakerLibrary.TLink.TLinkMessage.parsePayload(frame, frame.Length);
                    Console.WriteLine("Name: " + message.Name);
                    Console.WriteLine("Ack: " + message.Ack + ", NAck: " + message.NAck);
                    object[] fields = message.getDataFromMessage();
                    // getDataFromMessage may give null, and then no field line is printed.
                    if (fields != null)
                        Console.WriteLine("Fields: " + string.Join(", ", fields.Select(f => f.ToString())));
                    return 0;
                }
            case "traker":
                {
                    var traker = new Sydalix.Util.TrakerLibrary.BTLibrary.TrakerCOM(args[1], 115200);
                    var done = new System.Threading.AutoResetEvent(false);
                    // Each reply prints its command and status, plus whichever of vessel or traker
                    // status it carries, then signals done so that the next request may go.
                    traker.addOnBTCommandReceiveEvent(reply =>
                    {
                        Console.WriteLine(reply.btCommand + ": " + reply.commandStatus);
                        if (reply.vesselStatus != null)
                            Console.WriteLine("  lat " + reply.vesselStatus.latitude + " lon " + reply.vesselStatus.longitude + " time " + reply.vesselStatus.time + " power " + reply.vesselStatus.power);
                        if (reply.trakerStatus != null)
                            Console.WriteLine("  id " + reply.trakerStatus.trakerID + " firmware " + reply.trakerStatus.runningVersion.ToString("X8") + " memory " + reply.trakerStatus.totalMemory + " free " + reply.trakerStatus.freeOutbox);
                        done.Set();
                    });
                    Console.WriteLine("getVesselStatus: " + traker.getVesselStatus() + " " + traker.getLastError());
                    // Returns after a reply or after 10000 ms without one; the result is ignored,
                    // so a missing reply only delays the next request.
                    done.WaitOne(10000);
                    Console.WriteLine("getTrakerStatus: " + traker.getTrakerStatus() + " " + traker.getLastError());
                    done.WaitOne(10000);
                    traker.close();
                    return 0;
                }
            case "gps":
                {
                    var gps = new ECATCHGPSModule.GPSModule();
                    // 4800 baud, no parity, 8 data bits and one stop bit, with parity and stop
                    // bits given by name.
                    gps.startGPS(args[1], 4800, "None", 8, "One");
                    string position = null;
                    // Polls up to 50 times until getPosition returns a value, sleeping 200 ms
                    // after each exception; only the last attempt's exception message is printed.
                    for (int i = 0; i < 50 && position == null; i++)
                    {
                        try { position = gps.getPosition(); }
                        catch (Exception e) { if (i == 49) Console.WriteLine(e.Message); System.Threading.Thread.Sleep(200); }
                    }
                    if (position != null)
                    {
                        // The position is split at '|' into latitude then longitude, e.g.
                        // "52.1|4.3" gives 52.1 and 4.3; double.Parse follows the current culture.
                        double latitude = double.Parse(position.Split('|')[0]);
                        double longitude = double.Parse(position.Split('|')[1]);
                        gps.setShapeFile(args[2]);
                        Console.WriteLine("position: " + position);
                        Console.WriteLine("ICES rectangle: " + gps.getCurrentICESArea(latitude, longitude));
                        Console.WriteLine("ICES area: " + gps.getCurrentICESCode(latitude, longitude));
                    }
                    // Runs whether or not a position was found.
                    gps.stopGPS();
                    return 0;
                }
            case "mapi":
                {
                    var mapi = new MapiLibrary.MapiLibrary();
                    // An unknown subcommand prints nothing and still exits with 0.
                    switch (args[1])
                    {
                        case "send":
                            // An attachment is added only when a sixth argument is given, before
                            // SendMail is called.
                            if (args.Length > 5) Console.WriteLine("AddAttachment: " + mapi.AddAttachment(args[5]));
                            Console.WriteLine("SendMail: " + mapi.SendMail(args[2], args[3], args[4]));
                            break;
                        case "receive":
                            Console.WriteLine(mapi.RevieveFiles(args[2], args[3]));
                            break;
                        case "read":
                            Console.WriteLine(mapi.NewMail() + " mail(s)");
                            while (mapi.HasNextMail())
                                Console.WriteLine("---\n" + mapi.NextMail());
                            break;
                    }
                    return 0;
                }
        }
        Console.WriteLine("usage: example ats URL FILE | xsd XMLFILE XSDFILE | tlink HEX | traker PORT | gps PORT SHAPEFILE");
        Console.WriteLine("       example mapi send ADDRESSES SUBJECT BODY [FILE] | mapi receive FOLDER EXTENSION | mapi read");
        return 1;
    }
}
