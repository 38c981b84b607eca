/*
 * Posts a local file's contents as an XML body over HTTPS with a client certificate attached and,
 * on an OK reply, overwrites that same file with the response body. A COM-visible class exposes
 * this through one method that returns true on OK or Accepted and false otherwise. The certificate
 * callback and protocol are set process-wide on every call.
 */
using System;
using System.Text;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Runtime.InteropServices;



namespace AtsWebService
{
    /// <summary>
    /// With ClassInterfaceType.None, COM clients reach this class only through ICallWebService.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [Guid("2A2FDD00-E751-4AC8-A4F4-5B33D5CF0D93")]
    public class AtsWebServiceClass : ICallWebService
    {
        public AtsWebServiceClass()
        {
            // NOTE: The constructor needs to be 'public' here to force the 'regasm' tool
            // to register this type in the COM registry, so that it may be instantiated by
            // other processes.
        }

        //first Post to unit carrier station then handle response
        public bool CallWebService(string url, string filename)
        {
            //Accept only a server certificate without errors
            System.Net.ServicePointManager.ServerCertificateValidationCallback =
              delegate(Object c, X509Certificate d, X509Chain e,
              System.Net.Security.SslPolicyErrors f)
              { return f == System.Net.Security.SslPolicyErrors.None; };
            // SecurityProtocolType.Tls limits connections to TLS 1.0.
            System.Net.ServicePointManager.SecurityProtocol
                  = System.Net.SecurityProtocolType.Tls;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            // The relative path resolves against the process's current working directory, so the
            // caller's working directory decides which certificate is loaded.
            X509Certificate2 cer = new X509Certificate2("jalravex.cer");
            request.ClientCertificates.Add(cer);

            request.ContentType = "text/xml;charset=\"utf-8\"";
            request.Accept = "text/xml";
            request.Method = "POST";
            request.ProtocolVersion = HttpVersion.Version10;
            FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
            try
            {
                byte[] buffer = new byte[4096];
                // The file is copied in 4096-byte chunks, with a flush after each write.
                using (Stream stream = request.GetRequestStream())
                {
                    int bytesRead;

                    while ((bytesRead = fs.Read(buffer, 0, buffer.Length)) != 0)
                    {
                        stream.Write(buffer, 0, bytesRead);
                        stream.Flush();
                    }
                }
                fs.Close();
            }
            catch (Exception)
            {
                // Any read or write failure here ends the call with false before any response is
                // requested.
                fs.Close();
                return false;
            }

            bool result = false;
            try
            {
                // For 4xx and 5xx replies GetResponse throws a WebException, so those reach the
                // catch below.
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        StreamReader reader = new StreamReader(stream, System.Text.Encoding.Default);
                        // Passing false truncates the file, so the uploaded request is replaced by
                        // the reply, decoded with Encoding.Default.
                        StreamWriter streamWriter = new StreamWriter(filename, false);
                        streamWriter.Write(reader.ReadToEnd());
                        streamWriter.Close();
                        reader.Close();
                    }
                    result = true;
                }
                else
                    result = response.StatusCode == HttpStatusCode.Accepted;
                response.Close();
            }
            catch (System.Exception)
            {
                result = false;
            }
            return result;
        }
    }
}
