// Stand-in for the licence web service (CallarexService.svc, contract ICallarexService), which
// cannot be had here. It listens on 127.0.0.1 port 80, reads each IsProductSupported request that
// WebServiceClient sends (SOAP 1.1 over HTTP) and answers in the contract's shape with status
// success, the requested product code and isSupported false. It always refuses: nothing makes it
// accept. Each request is written to the console as its product code and licence.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace CallarexService
{
    public static class Program
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Tempuri = "http://tempuri.org/";

        public static void Main()
        {
            var listener = new TcpListener(IPAddress.Loopback, 80);
            listener.Start();
            Console.WriteLine("Listening on 127.0.0.1:80");
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (NetworkStream stream = client.GetStream())
                {
                    var head = new StringBuilder();
                    int next;
                    while (!head.ToString().EndsWith("\r\n\r\n", StringComparison.Ordinal) && (next = stream.ReadByte()) >= 0)
                    {
                        head.Append((char)next);
                    }
                    var body = new byte[int.Parse(Regex.Match(head.ToString(), @"Content-Length:\s*(\d+)", RegexOptions.IgnoreCase).Groups[1].Value)];
                    stream.ReadExactly(body);

                    XElement request = XDocument.Parse(Encoding.UTF8.GetString(body)).Descendants(Tempuri + "IsProductSupported").Single();
                    string productCode = request.Descendants(Tempuri + "productCode").Single().Value;
                    Console.WriteLine("IsProductSupported " + productCode + " " + request.Descendants(Tempuri + "licence").Single().Value);

                    var response = new XElement(Soap + "Envelope", new XElement(Soap + "Body",
                        new XElement(Tempuri + "IsProductSupportedResponse", new XElement(Tempuri + "IsProductSupportedResult",
                            new XElement(Tempuri + "status", "success"),
                            new XElement(Tempuri + "productCode", productCode),
                            new XElement(Tempuri + "isSupported", false)))));
                    byte[] content = Encoding.UTF8.GetBytes(response.ToString(SaveOptions.DisableFormatting));
                    byte[] header = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/xml; charset=utf-8\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(header);
                    stream.Write(content);
                }
            }
        }
    }
}
