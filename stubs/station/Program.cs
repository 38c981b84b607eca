// Stand-in for the station that AtsWebServiceClass posts to (the real one can't be had here).
// Listens on http://127.0.0.1:PORT/ (PORT from the first argument). A POSTed well-formed XML body
// gets 200 with an acknowledgement computed from it: the root element's name and the byte count.
// A body that is not well-formed XML gets 400.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

class Station
{
    static void Main(string[] args)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
        listener.Start();
        Console.WriteLine("station listening on 127.0.0.1:" + args[0]);
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            byte[] body;
            using (var ms = new MemoryStream())
            {
                context.Request.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }
            string answer;
            try
            {
                var doc = new XmlDocument();
                doc.Load(new MemoryStream(body));
                answer = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<ack root=\"" + doc.DocumentElement.Name + "\" bytes=\"" + body.Length + "\" />";
                context.Response.StatusCode = 200;
            }
            catch (XmlException e)
            {
                answer = "<error>" + System.Security.SecurityElement.Escape(e.Message) + "</error>";
                context.Response.StatusCode = 400;
            }
            byte[] output = Encoding.UTF8.GetBytes(answer);
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = output.Length;
            context.Response.OutputStream.Write(output, 0, output.Length);
            context.Response.Close();
        }
    }
}
