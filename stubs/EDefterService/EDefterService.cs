// Replacement of the tax office's e-Defter web service for local runs and tests: an HttpListener on
// 127.0.0.1 serving EDefterWSPort with SOAP 1.2. It checks each request's WS-Security signature and
// keeps the packages it is sent in memory; everything it answers comes from what it was sent.
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Xml;
using Microsoft.Web.Services3.Security;

namespace EDefterService
{
    public class EDefterServer : IDisposable
    {
        public const string ServicePath = "/edefter/services/EDefterWSPort";
        private const string Soap12 = "http://www.w3.org/2003/05/soap-envelope";
        private const string Service = "http://webservice.edefter.gib.gov.tr/";

        private readonly HttpListener listener = new HttpListener();
        private readonly ConcurrentDictionary<string, Tuple<string, byte[]>> packages = new ConcurrentDictionary<string, Tuple<string, byte[]>>();

        public EDefterServer(int port)
        {
            Url = "http://127.0.0.1:" + port + ServicePath;
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Url { get; }

        /// <summary>Usage: EDefterService.exe PORT</summary>
        public static void Main(string[] args)
        {
            Console.WriteLine("e-Defter service replacement at " + new EDefterServer(int.Parse(args[0])).Url);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                string reply;
                try
                {
                    var request = new XmlDocument { PreserveWhitespace = true };
                    request.Load(context.Request.InputStream);
                    Verify(request);
                    reply = Answer((XmlElement)request.DocumentElement["Body", Soap12].SelectSingleNode("*"));
                    context.Response.StatusCode = 200;
                }
                catch (Exception e)
                {
                    reply = "<soap:Fault><soap:Code><soap:Value>soap:Sender</soap:Value></soap:Code><soap:Reason><soap:Text xml:lang=\"tr\">"
                        + SecurityElement.Escape(e.Message) + "</soap:Text></soap:Reason></soap:Fault>";
                    context.Response.StatusCode = 500;
                }
                byte[] bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\"?><soap:Envelope xmlns:soap=\"" + Soap12 + "\"><soap:Body>"
                    + reply + "</soap:Body></soap:Envelope>");
                context.Response.ContentType = "application/soap+xml;charset=UTF-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// Every ds:Signature must verify with the certificate of the BinarySecurityToken its KeyInfo
        /// names, every reference's digest must match, and the Body and Timestamp must both be signed.
        /// </summary>
        private static void Verify(XmlDocument request)
        {
            var ns = new XmlNamespaceManager(request.NameTable);
            ns.AddNamespace("s", Soap12);
            ns.AddNamespace("wsse", WsSecurity.Wsse);
            ns.AddNamespace("wsu", WsSecurity.Wsu);
            ns.AddNamespace("ds", WsSecurity.Ds);
            Func<string, XmlElement> byId = uri => (XmlElement)request.SelectSingleNode("//*[@wsu:Id='" + uri.Substring(1) + "']", ns)
                ?? throw new SecurityException("İmzada bulunamayan başvuru: " + uri);

            XmlNodeList signatures = request.SelectNodes("/s:Envelope/s:Header/wsse:Security/ds:Signature", ns);
            if (signatures.Count == 0)
                throw new SecurityException("İstek imzalı değil");
            bool bodySigned = false, timestampSigned = false;
            foreach (XmlElement signature in signatures)
            {
                XmlElement signedInfo = signature["SignedInfo", WsSecurity.Ds];
                foreach (XmlElement reference in signedInfo.GetElementsByTagName("Reference", WsSecurity.Ds))
                {
                    XmlElement signed = byId(reference.GetAttribute("URI"));
                    byte[] digest = WsSecurity.Digest(reference["DigestMethod", WsSecurity.Ds].GetAttribute("Algorithm"), signed);
                    if (Convert.ToBase64String(digest) != reference["DigestValue", WsSecurity.Ds].InnerText)
                        throw new SecurityException("Özet tutmuyor: " + signed.LocalName);
                    bodySigned |= signed.ParentNode == request.DocumentElement && signed.LocalName == "Body" && signed.NamespaceURI == Soap12;
                    timestampSigned |= signed.LocalName == "Timestamp" && signed.NamespaceURI == WsSecurity.Wsu && signed.ParentNode == signature.ParentNode;
                }

                XmlElement token = byId(signature.SelectSingleNode("ds:KeyInfo/wsse:SecurityTokenReference/wsse:Reference/@URI", ns).Value);
                if (token.LocalName != "BinarySecurityToken" || token.GetAttribute("ValueType") != WsSecurity.X509v3)
                    throw new SecurityException("İmzanın anahtarı bir X.509 belirteci değil");
                RSA key = new X509Certificate2(Convert.FromBase64String(token.InnerText)).GetRSAPublicKey();
                var hash = new HashAlgorithmName(WsSecurity.HashName(signedInfo["SignatureMethod", WsSecurity.Ds].GetAttribute("Algorithm")));
                if (!key.VerifyData(WsSecurity.Canonicalize(signedInfo), Convert.FromBase64String(signature["SignatureValue", WsSecurity.Ds].InnerText),
                    hash, RSASignaturePadding.Pkcs1))
                    throw new SecurityException("İmza değeri belirtecin sertifikasıyla doğrulanamadı");
            }
            if (!bodySigned || !timestampSigned)
                throw new SecurityException("Body ve Timestamp birlikte imzalanmamış");
        }

        private string Answer(XmlElement call)
        {
            string result;
            switch (call.LocalName)
            {
                case "sendDocumentFile":
                    XmlElement attachment = call["Attachment"];
                    string id = Guid.NewGuid().ToString();
                    // Packages are only held in memory under a new GUID and their content is never
                    // checked. The tax office's service validates what it receives, so a package
                    // that this stub accepts may still be refused there.
                    packages[id] = Tuple.Create(attachment["fileName"].InnerText, Convert.FromBase64String(attachment["binaryData"].InnerText));
                    result = id;
                    break;
                case "getBatchStatus":
                    Tuple<string, byte[]> sent = Package(call.InnerText);
                    result = "<durumAciklama>" + SecurityElement.Escape(sent.Item1 + " alındı (" + sent.Item2.Length + " bayt)")
                        + "</durumAciklama><durumKodu>0</durumKodu><paketKimligi>" + call.InnerText + "</paketKimligi>";
                    break;
                case "receiveDocumentFile":
                    Tuple<string, byte[]> package = Package(call.InnerText);
                    result = "<fileName>" + SecurityElement.Escape(package.Item1) + "</fileName><binaryData>" + Convert.ToBase64String(package.Item2) + "</binaryData>";
                    break;
                default:
                    throw new InvalidOperationException("Bilinmeyen işlem: " + call.LocalName);
            }
            return "<e:" + call.LocalName + "Response xmlns:e=\"" + Service + "\"><return>" + result + "</return></e:" + call.LocalName + "Response>";
        }

        private Tuple<string, byte[]> Package(string id)
        {
            return packages.TryGetValue(id, out Tuple<string, byte[]> package) ? package : throw new ArgumentException("Paket bulunamadı: " + id);
        }
    }
}
