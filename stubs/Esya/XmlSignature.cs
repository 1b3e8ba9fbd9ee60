// Stand-in for the e-signature API's XML signature part: XAdES-BES signatures (ds:Signature with
// xades:QualifyingProperties), detached, enveloped or enveloping, signed RSA-SHA256 by a card's
// BaseSigner, and their verification against the certificate in KeyInfo. The library does far more;
// this holds only what the samples call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using XmlDsigC14NTransform = System.Security.Cryptography.Xml.XmlDsigC14NTransform;
using System.Xml;
using tr.gov.tubitak.uekae.esya.api.asn.x509;
using tr.gov.tubitak.uekae.esya.api.common.crypto;
using tr.gov.tubitak.uekae.esya.api.xmlsignature.document;
using tr.gov.tubitak.uekae.esya.api.xmlsignature.model;
using tr.gov.tubitak.uekae.esya.api.xmlsignature.model.xades;

namespace tr.gov.tubitak.uekae.esya.api.xmlsignature
{
    public partial class XMLSignature
    {
        internal const string DS = "http://www.w3.org/2000/09/xmldsig#";
        internal const string XADES = "http://uri.etsi.org/01903/v1.3.2#";
        private const string C14N = "http://www.w3.org/TR/2001/REC-xml-c14n-20010315";
        private const string RSA_SHA256 = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
        private const string SIGNED_PROPERTIES = "http://uri.etsi.org/01903#SignedProperties";
        private const string SIGNED_SIGNATURE_PROPERTIES = "ds:Object/xades:QualifyingProperties/xades:SignedProperties/xades:SignedSignatureProperties/";

        private readonly Context context;
        private readonly Dictionary<string, string> mimeTypes = new Dictionary<string, string>();
        private ECertificate certificate;

        /// <summary>A signature that is the root element of its own document.</summary>
        public XMLSignature(Context context) : this(context, true) { }

        /// <summary>With asRoot false, the signature element is made in context.Document and the caller
        /// places it there through Element before adding documents and signing.</summary>
        public XMLSignature(Context context, bool asRoot)
        {
            this.context = context;
            XmlDocument doc = asRoot ? new XmlDocument { PreserveWhitespace = true } : context.Document;
            Element = doc.CreateElement("ds", "Signature", DS);
            Element.SetAttribute("xmlns:ds", DS);
            Element.SetAttribute("Id", newId("Signature"));
            XmlElement signedInfo = add(Element, DS, "SignedInfo");
            add(signedInfo, DS, "CanonicalizationMethod").SetAttribute("Algorithm", C14N);
            add(signedInfo, DS, "SignatureMethod").SetAttribute("Algorithm", RSA_SHA256);
            add(Element, DS, "SignatureValue").SetAttribute("Id", newId("SignatureValue"));
            if (asRoot) doc.AppendChild(Element);
        }

        internal XMLSignature(Context context, XmlElement element)
        {
            this.context = context;
            Element = element;
        }

        public XmlElement Element { get; }

        /// <summary>Signed as the XAdES SigningTime property.</summary>
        public DateTime? SigningTime { private get; set; }

        public QualifyingProperties QualifyingProperties
        {
            get { return new QualifyingProperties(one(Element, "ds:Object/xades:QualifyingProperties"), context); }
        }

        /// <summary>The first signature in the file.</summary>
        public static XMLSignature parse(FileDocument document, Context context)
        {
            XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
            doc.Load(document.File.FullName);
            XmlElement element = (XmlElement)doc.GetElementsByTagName("Signature", DS)[0];
            if (element == null) throw new XMLSignatureException("Belgede imza yok: " + document.File.FullName);
            return new XMLSignature(context, element);
        }

        public void addDocument(string uri, string mimeType, bool embed)
        {
            addDocument(uri, mimeType, null, DigestMethod.SHA_256, embed);
        }

        /// <summary>uri is a file (detached, referenced relative to the context's folder), "#id" (an element
        /// of the signature's document) or "" (the whole document). With embed, the file's content goes
        /// base64 into a ds:Object of the signature, which the reference then points at (enveloping).</summary>
        public void addDocument(string uri, string mimeType, Transforms transforms, DigestMethod digestMethod, bool embed)
        {
            if (embed)
            {
                XmlElement content = add(Element, DS, "Object");
                content.SetAttribute("Id", newId("Object"));
                content.SetAttribute("Encoding", DS + "base64");
                content.InnerText = Convert.ToBase64String(File.ReadAllBytes(uri));
                uri = "#" + content.GetAttribute("Id");
            }
            else if (uri != "" && !uri.StartsWith("#"))
            {
                uri = context.BaseUri.MakeRelativeUri(new Uri(Path.GetFullPath(uri))).ToString();
            }
            XmlElement reference = addReference(uri, null, transforms, digestMethod);
            if (mimeType != null) mimeTypes.Add(reference.GetAttribute("Id"), mimeType);
        }

        public void addKeyInfo(ECertificate certificate)
        {
            this.certificate = certificate;
            XmlElement keyInfo = Element.OwnerDocument.CreateElement("ds", "KeyInfo", DS);
            Element.InsertAfter(keyInfo, one(Element, "ds:SignatureValue"));
            add(add(keyInfo, DS, "X509Data"), DS, "X509Certificate").InnerText = Convert.ToBase64String(certificate.getEncoded());
        }

        /// <summary>Adds the signed properties and their reference, digests every reference and signs the
        /// canonical SignedInfo.</summary>
        public void sign(BaseSigner signer)
        {
            if (certificate == null) throw new XMLSignatureException("İmzalamadan önce addKeyInfo ile sertifika eklenmeli");
            XmlElement properties = add(add(Element, DS, "Object"), XADES, "QualifyingProperties");
            properties.SetAttribute("xmlns:xades", XADES);
            properties.SetAttribute("Target", "#" + Element.GetAttribute("Id"));
            XmlElement signedProperties = add(properties, XADES, "SignedProperties");
            signedProperties.SetAttribute("Id", newId("SignedProperties"));
            XmlElement ssp = add(signedProperties, XADES, "SignedSignatureProperties");
            if (SigningTime != null) add(ssp, XADES, "SigningTime").InnerText = XmlConvert.ToString(SigningTime.Value, XmlDateTimeSerializationMode.Local);
            addCertificate(add(ssp, XADES, "SigningCertificate"), certificate.asX509Certificate2());
            if (policy != null) ssp.AppendChild(policy);
            if (mimeTypes.Count > 0)
            {
                XmlElement objectProperties = add(signedProperties, XADES, "SignedDataObjectProperties");
                foreach (KeyValuePair<string, string> mimeType in mimeTypes)
                {
                    XmlElement format = add(objectProperties, XADES, "DataObjectFormat");
                    format.SetAttribute("ObjectReference", "#" + mimeType.Key);
                    add(format, XADES, "MimeType").InnerText = mimeType.Value;
                }
            }
            addReference("#" + signedProperties.GetAttribute("Id"), SIGNED_PROPERTIES, null, DigestMethod.SHA_256);

            foreach (XmlElement reference in select(Element, "ds:SignedInfo/ds:Reference"))
                one(reference, "ds:DigestValue").InnerText = digest(referenceData(reference));
            one(Element, "ds:SignatureValue").InnerText = Convert.ToBase64String(signer.sign(canonical(one(Element, "ds:SignedInfo"))));
        }

        public void write(Stream stream)
        {
            Element.OwnerDocument.Save(stream);
        }

        /// <summary>Checks each reference's digest, the signature value and the signing certificate against
        /// the KeyInfo certificate, that certificate's validity at the signing time, and the profile
        /// properties (policy and time-stamps).</summary>
        public ValidationResult verify()
        {
            ValidationResult result = new ValidationResult();
            foreach (XmlElement reference in select(Element, "ds:SignedInfo/ds:Reference"))
                result.add("Reference URI='" + reference.GetAttribute("URI") + "'", () => digest(referenceData(reference)) == one(reference, "ds:DigestValue").InnerText);
            X509Certificate2 cert = keyInfoCertificate();
            result.add("SignatureValue", () => cert.GetRSAPublicKey().VerifyData(canonical(one(Element, "ds:SignedInfo")),
                Convert.FromBase64String(one(Element, "ds:SignatureValue").InnerText), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            result.add("SigningCertificate", () => one(Element, SIGNED_SIGNATURE_PROPERTIES + "xades:SigningCertificate/xades:Cert/xades:CertDigest/ds:DigestValue").InnerText == digest(cert.RawData));
            XmlElement signingTime = one(Element, SIGNED_SIGNATURE_PROPERTIES + "xades:SigningTime");
            DateTime time = signingTime == null ? DateTime.UtcNow : XmlConvert.ToDateTime(signingTime.InnerText, XmlDateTimeSerializationMode.Utc);
            // Only the certificate's validity dates are checked, against SigningTime or else the
            // current clock. There is no path building or revocation check, which the library's
            // verification performs under its validation policy.
            result.add("CertificateValidAtSigningTime", () => cert.NotBefore.ToUniversalTime() <= time && time <= cert.NotAfter.ToUniversalTime());
            verifyProfile(result);
            return result;
        }

        private XmlElement addReference(string uri, string type, Transforms transforms, DigestMethod digestMethod)
        {
            XmlElement reference = add(one(Element, "ds:SignedInfo"), DS, "Reference");
            reference.SetAttribute("Id", newId("Reference"));
            if (type != null) reference.SetAttribute("Type", type);
            reference.SetAttribute("URI", uri);
            if (transforms != null)
            {
                XmlElement list = add(reference, DS, "Transforms");
                foreach (Transform transform in transforms.List)
                    add(list, DS, "Transform").SetAttribute("Algorithm", transform.Algorithm);
            }
            add(reference, DS, "DigestMethod").SetAttribute("Algorithm", digestMethod.Url);
            add(reference, DS, "DigestValue");
            return reference;
        }

        /// <summary>The octets a reference digests: a file's bytes, or the canonical form (C14N) of the
        /// element or document, without this signature when the enveloped transform is given.</summary>
        private byte[] referenceData(XmlElement reference)
        {
            string uri = reference.GetAttribute("URI");
            if (uri != "" && !uri.StartsWith("#"))
                return File.ReadAllBytes(new Uri(context.BaseUri, uri).LocalPath);
            XmlDocument copy = (XmlDocument)Element.OwnerDocument.CloneNode(true);
            XmlNode node = uri == "" ? copy : byId(copy, uri.Substring(1));
            foreach (XmlElement transform in select(reference, "ds:Transforms/ds:Transform"))
            {
                if (transform.GetAttribute("Algorithm") != TransformType.ENVELOPED.Url)
                    throw new XMLSignatureException("Desteklenmeyen dönüşüm: " + transform.GetAttribute("Algorithm"));
                XmlElement self = byId(copy, Element.GetAttribute("Id"));
                self.ParentNode.RemoveChild(self);
            }
            return canonical(node);
        }

        private static XmlElement byId(XmlDocument doc, string id)
        {
            XmlElement element = (XmlElement)doc.SelectSingleNode("//*[@Id='" + id + "' or @id='" + id + "' or @ID='" + id + "']");
            if (element == null) throw new XMLSignatureException("Belgede bu kimlikte öğe yok: " + id);
            return element;
        }

        /// <summary>Inclusive C14N without comments; an element keeps the namespaces declared above it.</summary>
        internal static byte[] canonical(XmlNode node)
        {
            XmlDocument doc = node as XmlDocument;
            if (doc == null)
            {
                doc = new XmlDocument { PreserveWhitespace = true };
                XmlElement copy = (XmlElement)doc.AppendChild(doc.ImportNode(node, true));
                for (XmlNode parent = node.ParentNode; parent is XmlElement; parent = parent.ParentNode)
                    foreach (XmlAttribute attribute in parent.Attributes)
                        if ((attribute.Prefix == "xmlns" || attribute.Name == "xmlns") && !copy.HasAttribute(attribute.Name))
                            copy.SetAttribute(attribute.Name, attribute.Value);
            }
            // Always inclusive C14N without comments, whatever CanonicalizationMethod a signature
            // names; the library also handles the other canonicalization methods.
            XmlDsigC14NTransform c14n = new XmlDsigC14NTransform(false);
            c14n.LoadInput(doc);
            MemoryStream output = new MemoryStream();
            ((Stream)c14n.GetOutput(typeof(Stream))).CopyTo(output);
            return output.ToArray();
        }

        internal static string digest(byte[] data)
        {
            using (SHA256 sha256 = SHA256.Create()) return Convert.ToBase64String(sha256.ComputeHash(data));
        }

        /// <summary>A xades:Cert: the certificate's digest and its issuer and serial number.</summary>
        private static void addCertificate(XmlElement parent, X509Certificate2 cert)
        {
            XmlElement entry = add(parent, XADES, "Cert");
            addDigest(add(entry, XADES, "CertDigest"), cert.RawData);
            XmlElement issuerSerial = add(entry, XADES, "IssuerSerial");
            add(issuerSerial, DS, "X509IssuerName").InnerText = cert.Issuer;
            add(issuerSerial, DS, "X509SerialNumber").InnerText = BigInteger.Parse("0" + cert.SerialNumber, NumberStyles.HexNumber).ToString();
        }

        private static void addDigest(XmlElement parent, byte[] data)
        {
            add(parent, DS, "DigestMethod").SetAttribute("Algorithm", DigestMethod.SHA_256.Url);
            add(parent, DS, "DigestValue").InnerText = digest(data);
        }

        private static XmlElement add(XmlNode parent, string ns, string name)
        {
            return (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement(ns == DS ? "ds" : "xades", name, ns));
        }

        private static string newId(string prefix)
        {
            return prefix + "-" + Guid.NewGuid().ToString("N");
        }

        internal static List<XmlElement> select(XmlNode node, string xpath)
        {
            XmlNamespaceManager ns = new XmlNamespaceManager(new NameTable());
            ns.AddNamespace("ds", DS);
            ns.AddNamespace("xades", XADES);
            return node.SelectNodes(xpath, ns).OfType<XmlElement>().ToList();
        }

        internal static XmlElement one(XmlNode node, string xpath)
        {
            return select(node, xpath).FirstOrDefault();
        }
    }
}
