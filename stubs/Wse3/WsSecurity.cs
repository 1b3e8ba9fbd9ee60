// Stand-in for WSE 3.0's output filter: the wsse:Security header of a request, with its timestamp,
// X.509 tokens and XML signatures (exclusive C14N). The e-Defter service replacement checks with the same helpers.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Microsoft.Web.Services3.Security.Cryptography;
using Microsoft.Web.Services3.Security.Tokens;

namespace Microsoft.Web.Services3.Security
{
    public static class WsSecurity
    {
        public const string Wsse = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
        public const string Wsu = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
        public const string Ds = SignedXml.XmlDsigNamespaceUrl;
        public const string X509v3 = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3";
        const string Base64Binary = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary";
        const string ExcC14N = SignedXml.XmlDsigExcC14NTransformUrl;

        /// <summary>Exclusive C14N of an element where it stands, with the namespaces it inherits.</summary>
        public static byte[] Canonicalize(XmlElement element)
        {
            var document = new XmlDocument { PreserveWhitespace = true };
            var copy = (XmlElement)document.AppendChild(document.ImportNode(element, true));
            for (XmlNode node = element.ParentNode; node is XmlElement; node = node.ParentNode)
                foreach (XmlAttribute attribute in node.Attributes)
                    if ((attribute.Prefix == "xmlns" || attribute.Name == "xmlns") && !copy.HasAttribute(attribute.Name))
                        copy.Attributes.Append((XmlAttribute)document.ImportNode(attribute, true));
            var transform = new XmlDsigExcC14NTransform();
            transform.LoadInput(document);
            var output = new MemoryStream();
            ((Stream)transform.GetOutput(typeof(Stream))).CopyTo(output);
            return output.ToArray();
        }

        /// <summary>The hash that a digest or RSA signature method names: SHA1 or SHA256.</summary>
        public static string HashName(string algorithmUri)
        {
            string name = algorithmUri.Substring(algorithmUri.LastIndexOfAny(new[] { '#', '-' }) + 1).ToUpperInvariant();
            if (name != "SHA1" && name != "SHA256")
                throw new CryptographicException("Unsupported algorithm " + algorithmUri);
            return name;
        }

        public static byte[] Digest(string digestMethod, XmlElement element)
        {
            return HashAlgorithm.Create(HashName(digestMethod)).ComputeHash(Canonicalize(element));
        }

        /// <summary>Adds the wsse:Security header to the envelope and signs it with each of the security's signatures.</summary>
        internal static void Secure(XmlDocument envelope, Security security)
        {
            XmlElement root = envelope.DocumentElement;
            XmlElement header = root["Header", root.NamespaceURI]
                ?? (XmlElement)root.PrependChild(envelope.CreateElement(root.Prefix, "Header", root.NamespaceURI));
            XmlElement body = root["Body", root.NamespaceURI];
            string bodyId = "Id-" + Guid.NewGuid(), timestampId = "Timestamp-" + Guid.NewGuid();
            body.SetAttribute("xmlns:wsu", Wsu);
            body.Attributes.Append(envelope.CreateAttribute("wsu", "Id", Wsu)).Value = bodyId;

            DateTime now = DateTime.UtcNow;
            var xml = new StringBuilder($"<wsse:Security xmlns:wsse=\"{Wsse}\" xmlns:wsu=\"{Wsu}\"><wsu:Timestamp wsu:Id=\"{timestampId}\"><wsu:Created>"
                + XmlConvert.ToString(now, XmlDateTimeSerializationMode.Utc) + "</wsu:Created><wsu:Expires>"
                + XmlConvert.ToString(now.AddMinutes(5), XmlDateTimeSerializationMode.Utc) + "</wsu:Expires></wsu:Timestamp>");
            // Each token is cast to X509SecurityToken, so a token of any other type throws
            // InvalidCastException here, unlike WSE 3.0, which also writes username and other
            // kinds of tokens into the header.
            foreach (X509SecurityToken token in security.Tokens)
                xml.Append($"<wsse:BinarySecurityToken ValueType=\"{X509v3}\" EncodingType=\"{Base64Binary}\" wsu:Id=\"{token.Id}\">"
                    + Convert.ToBase64String(token.Certificate.RawData) + "</wsse:BinarySecurityToken>");
            XmlNode securityHeader = header.AppendChild(Parse(envelope, xml.Append("</wsse:Security>").ToString()));

            foreach (MessageSignature signature in security.Elements)
            {
                var signedInfo = new SignedInfo();
                if (signature.SignatureOptions.HasFlag(SignatureOptions.IncludeSoapBody))
                    signedInfo.References.Add(new SignatureReference("#" + bodyId));
                if (signature.SignatureOptions.HasFlag(SignatureOptions.IncludeTimestamp))
                    signedInfo.References.Add(new SignatureReference("#" + timestampId));
                signature.SignedInfo = signedInfo;
                SignatureFormatter formatter = signature.SigningKey.SignatureFormatter;

                string references = string.Concat(signedInfo.References.Select(reference =>
                    $"<ds:Reference URI=\"{reference.Uri}\"><ds:Transforms><ds:Transform Algorithm=\"{ExcC14N}\"/></ds:Transforms>"
                    + $"<ds:DigestMethod Algorithm=\"{reference.DigestMethod}\"/><ds:DigestValue>"
                    + Convert.ToBase64String(Digest(reference.DigestMethod, signature.GetIdElement(envelope, reference.Uri.Substring(1))))
                    + "</ds:DigestValue></ds:Reference>"));
                XmlElement element = (XmlElement)securityHeader.AppendChild(Parse(envelope,
                    $"<ds:Signature xmlns:ds=\"{Ds}\"><ds:SignedInfo><ds:CanonicalizationMethod Algorithm=\"{ExcC14N}\"/>"
                    + $"<ds:SignatureMethod Algorithm=\"{formatter.AlgorithmURI}\"/>{references}</ds:SignedInfo><ds:SignatureValue/>"
                    + $"<ds:KeyInfo><wsse:SecurityTokenReference xmlns:wsse=\"{Wsse}\"><wsse:Reference URI=\"#{signature.Token.Id}\" ValueType=\"{X509v3}\"/>"
                    + "</wsse:SecurityTokenReference></ds:KeyInfo></ds:Signature>"));
                element["SignatureValue", Ds].InnerText = Convert.ToBase64String(formatter.Sign(Canonicalize(element["SignedInfo", Ds])));
            }
        }

        static XmlNode Parse(XmlDocument envelope, string xml)
        {
            var fragment = new XmlDocument { PreserveWhitespace = true };
            fragment.LoadXml(xml);
            return envelope.ImportNode(fragment.DocumentElement, true);
        }
    }

    /// <summary>
    /// Writes the envelope into a buffer. When its root element closes, the finished envelope is
    /// secured and written to the message's stream; earlier flushes leave that stream alone.
    /// </summary>
    internal class SecuringWriter : XmlTextWriter
    {
        private readonly MemoryStream buffer;
        private readonly Stream target;
        private readonly Security security;
        private int depth;

        public SecuringWriter(Stream target, Security security) : this(new MemoryStream(), target, security) { }

        private SecuringWriter(MemoryStream buffer, Stream target, Security security) : base(buffer, new UTF8Encoding(false))
        {
            this.buffer = buffer;
            this.target = target;
            this.security = security;
        }

        public override void WriteStartElement(string prefix, string localName, string ns)
        {
            depth++;
            base.WriteStartElement(prefix, localName, ns);
        }

        public override void WriteEndElement()
        {
            base.WriteEndElement();
            Ended();
        }

        public override void WriteFullEndElement()
        {
            base.WriteFullEndElement();
            Ended();
        }

        private void Ended()
        {
            if (--depth > 0)
                return;
            Flush();
            var envelope = new XmlDocument { PreserveWhitespace = true };
            envelope.Load(new MemoryStream(buffer.ToArray()));
            WsSecurity.Secure(envelope, security);
            using (XmlWriter writer = XmlWriter.Create(target, new XmlWriterSettings { Encoding = new UTF8Encoding(false), CloseOutput = false }))
                envelope.Save(writer);
        }
    }
}
