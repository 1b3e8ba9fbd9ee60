/*
 * A WSE 3 message signature that signs the SOAP body and timestamp, using SHA-256 digests and a
 * signature value produced by ImzalamaIslemleri.Imzala. The constructor wraps the token's key in
 * Sha256SymmetricKeyAlgorithm and writes that wrapper into a private base-class field by
 * reflection. When WSE asks the wrapper for a SignatureFormatter, it first sets every signed
 * reference's digest method to SHA-256. It then returns a SmartCardSignatureFormatter whose Sign
 * calls Imzala and logs the card out. Verification stays with the token key's own formatter, and
 * GetIdElement widens id lookup to wsu:Id attributes.
 */
using Microsoft.Web.Services3.Messaging;
using Microsoft.Web.Services3.Security;
using Microsoft.Web.Services3.Security.Tokens;
using System;
using System.Reflection;
using System.Xml;
using tr.gov.tubitak.uekae.esya.api.cmssignature.example.util;
using TelroNex;
using TelroNex.Properties;

namespace ZenlaNia
{
    /// <summary>
    /// Message signature that signs the SOAP body and timestamp with RSA/SHA-256
    /// using the smart card.
    /// </summary>
    internal class CustomSoapMessageSignature : MessageSignature
    {
        /// <summary>
        /// Both URIs are bound to the prefixes s and wsu in GetIdElement; only wsu appears in its
        /// XPath.
        /// </summary>
        public const string NAMESPACE_ENVELOPE = "http://www.w3.org/2003/05/soap-envelope";
        public const string NAMESPACE_SECURITY_UTILITY = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";

        /// <summary>
        /// SigningKey is read only after base(token) has run, so the wrapper receives the key that
        /// the base class derived from the token.
        /// </summary>
        public CustomSoapMessageSignature(SecurityToken token)
            : base(token)
        {
            var customKey = new Sha256SymmetricKeyAlgorithm(SigningKey, this);

            // Set the signing key without requiring it to pass base class rules.
            var field = typeof(MessageSignature)
                .GetField("_signingKey", BindingFlags.NonPublic | BindingFlags.Instance);

            // The field is found by its private name on MessageSignature; if that lookup fails,
            // construction throws instead of silently keeping the default key.
            if (field == null)
            {
                throw new Exception("Could not find _signingKey field info");
            }
            field.SetValue(this, customKey);

            // The Sha256SymmetricKeyAlgorithm signature formatter takes care of making sure that SHA-256
            // is used as the XML data reference algorithm.
            this.SignatureOptions = SignatureOptions.IncludeSoapBody |
                                        SignatureOptions.IncludeTimestamp;
        }

        /// <summary>
        /// Tries the base lookup first. Only if it returns null does this search every element for
        /// a wsu:Id equal to idValue, returning the first match in document order, or null.
        /// </summary>
        public override System.Xml.XmlElement GetIdElement(System.Xml.XmlDocument document, string idValue)
        {
            System.Xml.XmlElement ret = base.GetIdElement(document, idValue);

            if (ret != null)
            {
                return ret;
            }

            System.Xml.XmlNamespaceManager xmlNamespaceMgr = new System.Xml.XmlNamespaceManager(document.NameTable);

            xmlNamespaceMgr.AddNamespace("s", NAMESPACE_ENVELOPE);

            xmlNamespaceMgr.AddNamespace("wsu", NAMESPACE_SECURITY_UTILITY);

            return document.SelectSingleNode("//*[@wsu:Id=\"" + idValue + "\"]", xmlNamespaceMgr) as
                System.Xml.XmlElement;
        }
        #region Helper Classes

        /// <summary>
        /// Stands in as the signing key: KeyBytes, KeySize and Key report null or 0 and ignore
        /// writes, and GenerateKey does nothing. Encryption and key exchange pass through to the
        /// wrapped key.
        /// </summary>
        class Sha256SymmetricKeyAlgorithm : Microsoft.Web.Services3.Security.Cryptography.SymmetricKeyAlgorithm
        {
            private readonly Microsoft.Web.Services3.Security.Cryptography.KeyAlgorithm _SymmetricKey;
            private readonly CustomSoapMessageSignature _MessageSignature;

            public override byte[] KeyBytes
            {
                get { return null; }
                set { }
            }

            public override int KeySize
            {
                get { return 0; }
            }

            public override System.Security.Cryptography.SymmetricAlgorithm Key
            {
                get
                {
                    return null;
                }
                set
                {
                }
            }


            public Sha256SymmetricKeyAlgorithm(Microsoft.Web.Services3.Security.Cryptography.KeyAlgorithm symmetricKey,
                CustomSoapMessageSignature signature)
            {
                _SymmetricKey = symmetricKey;
                _MessageSignature = signature;
            }

            public override Microsoft.Web.Services3.Security.Cryptography.EncryptionFormatter EncryptionFormatter
            {
                get
                {
                    return _SymmetricKey.EncryptionFormatter;
                }
            }

            public override Microsoft.Web.Services3.Security.Cryptography.KeyExchangeFormatter KeyExchangeFormatter
            {
                get
                {
                    return _SymmetricKey.KeyExchangeFormatter;
                }
            }


            /// <summary>
            /// This getter has a side effect: each read sets DigestMethod to SHA-256 on every
            /// SignatureReference in SignedInfo. The null checks let it run before SignedInfo or
            /// its references exist, in which case it only builds the formatter.
            /// </summary>
            public override Microsoft.Web.Services3.Security.Cryptography.SignatureFormatter SignatureFormatter
            {
                get
                {
                    if (_MessageSignature != null)
                    {
                        if (_MessageSignature.SignedInfo != null)
                        {
                            if (_MessageSignature.SignedInfo.References != null)
                            {
                                foreach (var reference in _MessageSignature.SignedInfo.References)
                                {
                                    var signRef = reference as Microsoft.Web.Services3.Security.SignatureReference;
                                    if (signRef != null)
                                    {
                                        signRef.DigestMethod = "http://www.w3.org/2001/04/xmlenc#sha256";
                                    }
                                }
                            }
                        }

                    }
                    return new SmartCardSignatureFormatter(_SymmetricKey.SignatureFormatter);
                }
            }

            public override void GenerateKey()
            {
            }
        }

        /// <summary>
        /// Reports RSA-SHA256 as its algorithm and exposes no key bytes, so the signature value
        /// comes only from Sign.
        /// </summary>
        private class SmartCardSignatureFormatter : Microsoft.Web.Services3.Security.Cryptography.KeyedHashSignatureFormatter
        {
            private readonly Microsoft.Web.Services3.Security.Cryptography.SignatureFormatter _Formatter;

            public SmartCardSignatureFormatter(Microsoft.Web.Services3.Security.Cryptography.SignatureFormatter formatter)
            {
                _Formatter = formatter;
            }

            public override string AlgorithmURI
            {
                get { return "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256"; }
            }

            public override byte[] Key
            {
                get
                {
                    return null;
                }
                set
                {
                }
            }

            /// <summary>
            /// Copies the stream into an array of data.Length bytes and signs it through the
            /// byte-array overload.
            /// </summary>
            public override byte[] Sign(System.IO.Stream data)
            {
                byte[] bytes = new byte[data.Length];
                data.Read(bytes, 0, bytes.Length);

                return Sign(bytes);
            }
            /// <summary>
            /// The signature bytes are whatever Imzala returns for the given data; if Imzala
            /// throws, the exception propagates after the logout below.
            /// </summary>
            public override byte[] Sign(byte[] data)
            {
                byte[] signature;
                try
                {
                    signature = ImzalamaIslemleri.Imzala(data);
                }
                finally
                {
                    // The card session is logged out after every signature, even when one message
                    // is signed more than once or Imzala throws.
                    SmartCardManager.getInstance().logout();
                }

                return signature;
            }

            /// <summary>
            /// Both Verify overloads use the wrapped key's formatter, not the smart card.
            /// </summary>
            public override bool Verify(byte[] signature, System.IO.Stream data)
            {
                return _Formatter.Verify(signature, data);
            }

            public override bool Verify(byte[] signature, byte[] data)
            {
                return _Formatter.Verify(signature, data);
            }
        }

        #endregion Helper Classes
    }
}
