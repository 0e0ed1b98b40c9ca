// Stand-in for the Dispatcher web service, a server that can't be had here: a SOAP 1.1 (document/literal)
// endpoint on 127.0.0.1 that answers GetStudyUrl(studyId) from its own data file (dispatcher.txt), read
// again on each request. Other operations of the real service are not served.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace Dispatcher
{
    public static class Program
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Tempuri = "http://tempuri.org/";

        /// <summary>Usage: Dispatcher.exe [url [data file]]; defaults http://127.0.0.1:18771/Dispatcher.asmx and dispatcher.txt beside the exe.</summary>
        public static void Main(string[] args)
        {
            Uri url = new Uri(args.Length > 0 ? args[0] : "http://127.0.0.1:18771/Dispatcher.asmx");
            string dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dispatcher.txt");
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(url.GetLeftPart(UriPartial.Authority) + "/");
            listener.Start();
            Console.WriteLine("Dispatcher stand-in listening on {0}, data file {1}", url, dataFile);
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                try
                {
                    Answer(ctx, dataFile);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Request failed: " + ex.Message);
                    Reply(ctx, 500, new XElement(Soap + "Fault", new XElement("faultcode", "soap:Server"), new XElement("faultstring", ex.Message)));
                }
            }
        }

        static void Answer(HttpListenerContext ctx, string dataFile)
        {
            XElement request = XDocument.Load(ctx.Request.InputStream).Root.Element(Soap + "Body").Elements().First();
            if (request.Name != Tempuri + "GetStudyUrl")
                throw new NotSupportedException("Operation not served: " + request.Name.LocalName);
            string studyId = (string)request.Element(Tempuri + "studyId");
            string result = FindStudyUrl(dataFile, studyId);
            Console.WriteLine("GetStudyUrl {0} -> {1}", studyId, result.Length == 0 ? "unknown" : "found");
            Reply(ctx, 200, new XElement(Tempuri + "GetStudyUrlResponse", new XElement(Tempuri + "GetStudyUrlResult", result)));
        }

        /// <summary>"host;user;password;folder/scanner" of the storage server holding the study, or "" for an unknown study.</summary>
        static string FindStudyUrl(string dataFile, string studyId)
        {
            string[][] lines = File.ReadAllLines(dataFile)
                .Select(l => l.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                .Where(f => f.Length > 0 && !f[0].StartsWith("#")).ToArray();
            Guid id;
            if (!Guid.TryParse(studyId, out id))
                return string.Empty;
            string[] study = lines.FirstOrDefault(f => f[0] == "study" && f.Length == 4 && Guid.Parse(f[1]) == id);
            if (study == null)
                return string.Empty;
            string[] storage = lines.First(f => f[0] == "storage" && f.Length == 6 && f[1] == study[2]);
            return string.Join(";", storage[2], storage[3], storage[4], storage[5].TrimEnd('/') + "/" + study[3]);
        }

        static void Reply(HttpListenerContext ctx, int status, XElement body)
        {
            XElement envelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", body));
            byte[] bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + envelope.ToString(SaveOptions.DisableFormatting));
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "text/xml; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.OutputStream.Close();
        }
    }
}
