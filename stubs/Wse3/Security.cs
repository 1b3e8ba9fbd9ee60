// Stand-in for WSE 3.0's security model: the request's context, its tokens and message signatures.
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Web.Services.Protocols;
using System.Xml;
using Microsoft.Web.Services3.Messaging;
using Microsoft.Web.Services3.Security;
using Microsoft.Web.Services3.Security.Cryptography;
using Microsoft.Web.Services3.Security.Tokens;

namespace Microsoft.Web.Services3
{
    public class WebServicesClientProtocol : SoapHttpClientProtocol
    {
        public SoapContext RequestSoapContext { get; } = new SoapContext();

        /// <summary>Kept as a setting only: requests and replies are plain SOAP.</summary>
        public bool RequireMtom { get; set; }

        /// <summary>The request goes out with the wsse:Security header of RequestSoapContext.</summary>
        protected override XmlWriter GetWriterForMessage(SoapClientMessage message, int bufferSize)
        {
            // The writer ignores bufferSize and adds only the wsse:Security header, unlike WSE
            // 3.0, which also puts WS-Addressing headers into each request.
            return new SecuringWriter(message.Stream, RequestSoapContext.Security);
        }
    }
}

namespace Microsoft.Web.Services3.Messaging
{
    public class SoapContext
    {
        public Security.Security Security { get; } = new Security.Security();
    }
}

namespace Microsoft.Web.Services3.Security.Tokens
{
    public abstract class SecurityToken
    {
        public string Id { get; } = "SecurityToken-" + Guid.NewGuid();
        public abstract KeyAlgorithm Key { get; }
    }

    public class X509SecurityToken : SecurityToken
    {
        public X509SecurityToken(X509Certificate2 certificate)
        {
            Certificate = certificate ?? throw new ArgumentNullException(nameof(certificate));
        }

        public X509Certificate2 Certificate { get; }

        public override KeyAlgorithm Key { get { return new RSAKeyAlgorithm(Certificate); } }
    }
}

namespace Microsoft.Web.Services3.Security
{
    /// <summary>The wsse:Security header of a request: its tokens and the signatures over it.</summary>
    public class Security
    {
        public List<SecurityToken> Tokens { get; } = new List<SecurityToken>();
        public List<MessageSignature> Elements { get; } = new List<MessageSignature>();
    }

    /// <summary>
    /// This enum has only these two flags; WSE 3.0's SignatureOptions also has IncludeAddressing
    /// and others, which sign the WS-Addressing headers.
    /// </summary>
    [Flags]
    public enum SignatureOptions
    {
        IncludeSoapBody = 1,
        IncludeTimestamp = 2
    }

    public class SignatureReference
    {
        public SignatureReference(string uri) { Uri = uri; }

        public string Uri { get; }
        public string DigestMethod { get; set; } = "http://www.w3.org/2000/09/xmldsig#sha1";
    }

    public class SignedInfo
    {
        public List<SignatureReference> References { get; } = new List<SignatureReference>();
    }

    public class MessageSignature
    {
        private KeyAlgorithm _signingKey;

        public MessageSignature(SecurityToken token)
        {
            Token = token;
            _signingKey = token.Key;
        }

        public SecurityToken Token { get; }
        public KeyAlgorithm SigningKey { get { return _signingKey; } }
        public SignatureOptions SignatureOptions { get; set; } = SignatureOptions.IncludeSoapBody;

        /// <summary>Made when the message is signed.</summary>
        public SignedInfo SignedInfo { get; internal set; }

        /// <summary>Finds the element that carries idValue in an unqualified Id attribute.</summary>
        public virtual XmlElement GetIdElement(XmlDocument document, string idValue)
        {
            foreach (XmlElement element in document.GetElementsByTagName("*"))
                if (element.GetAttribute("Id") == idValue) return element;
            return null;
        }
    }
}
