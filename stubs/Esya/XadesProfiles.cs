// Stand-in for the e-signature API's XML signature part: the XAdES profiles, that is the signature
// policy and the T, C, X1, XL and A upgrades. It has no time-stamp authority: it stamps the time
// itself, with the digest of what each stamp covers, so its stamps show only that nothing they cover
// has changed since. It has no revocation source either: revocation references and values stay empty.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace tr.gov.tubitak.uekae.esya.api.xmlsignature
{
    public partial class XMLSignature
    {
        private const string UNSIGNED_SIGNATURE_PROPERTIES = "ds:Object/xades:QualifyingProperties/xades:UnsignedProperties/xades:UnsignedSignatureProperties";

        private XmlElement policy;

        /// <summary>Signs the policy's identifier, the digest of the policy document that a resolver of the
        /// context returns for url, and url.</summary>
        public void setPolicyIdentifier(int[] oid, string description, string url)
        {
            byte[] document = context.resolve(url);
            if (document == null) throw new XMLSignatureException("İmza politikası çözülemedi: " + url);
            policy = Element.OwnerDocument.CreateElement("xades", "SignaturePolicyIdentifier", XADES);
            XmlElement policyId = add(policy, XADES, "SignaturePolicyId");
            XmlElement id = add(policyId, XADES, "SigPolicyId");
            add(id, XADES, "Identifier").InnerText = "urn:oid:" + string.Join(".", oid);
            add(id, XADES, "Description").InnerText = description;
            addDigest(add(policyId, XADES, "SigPolicyHash"), document);
            add(add(add(policyId, XADES, "SigPolicyQualifiers"), XADES, "SigPolicyQualifier"), XADES, "SPURI").InnerText = url;
        }

        /// <summary>T: a signature time-stamp over the SignatureValue.</summary>
        public void upgradeToXAdES_T()
        {
            stamp(addUnsigned(null, "SignatureTimeStamp"));
        }

        /// <summary>C: references to the certificates of the signer's path (the card's certificate is
        /// self-signed, so itself) and to revocation data (none).</summary>
        public void upgradeToXAdES_C()
        {
            XmlElement refs = addUnsigned("SignatureTimeStamp", "CompleteCertificateRefs");
            addCertificate(add(refs, XADES, "CertRefs"), keyInfoCertificate());
            add(refs.ParentNode, XADES, "CompleteRevocationRefs");
        }

        /// <summary>X1: a time-stamp over the SignatureValue, the T stamp and the C references.</summary>
        public void upgradeToXAdES_X1()
        {
            stamp(addUnsigned("CompleteCertificateRefs", "SigAndRefsTimeStamp"));
        }

        /// <summary>XL: the certificate values and the revocation values (none).</summary>
        public void upgradeToXAdES_XL()
        {
            XmlElement values = addUnsigned("SigAndRefsTimeStamp", "CertificateValues");
            add(values, XADES, "EncapsulatedX509Certificate").InnerText = Convert.ToBase64String(keyInfoCertificate().RawData);
            add(values.ParentNode, XADES, "RevocationValues");
        }

        /// <summary>A: an archive time-stamp over all of the signature.</summary>
        public void upgradeToXAdES_A()
        {
            stamp(addUnsigned("CertificateValues", "ArchiveTimeStamp"));
        }

        /// <summary>One more archive time-stamp, over all of the signature and the stamps before it.</summary>
        public void addArchiveTimeStamp()
        {
            stamp(addUnsigned("ArchiveTimeStamp", "ArchiveTimeStamp"));
        }

        /// <summary>Checks the policy digest against the document that a resolver of the context returns
        /// (none: INCOMPLETE) and each stamp's digest against what it covers.</summary>
        private void verifyProfile(ValidationResult result)
        {
            XmlElement policyId = one(Element, SIGNED_SIGNATURE_PROPERTIES + "xades:SignaturePolicyIdentifier/xades:SignaturePolicyId");
            if (policyId != null)
            {
                result.add("SignaturePolicy", () =>
                {
                    byte[] document = context.resolve(one(policyId, "xades:SigPolicyQualifiers/xades:SigPolicyQualifier/xades:SPURI").InnerText);
                    return document == null ? (bool?)null : digest(document) == one(policyId, "xades:SigPolicyHash/ds:DigestValue").InnerText;
                });
            }
            foreach (XmlElement stamp in select(Element, UNSIGNED_SIGNATURE_PROPERTIES + "/*[xades:XMLTimeStamp]"))
                result.add(stamp.LocalName, () => digest(stampedData(stamp)) == one(stamp, "xades:XMLTimeStamp/ds:DigestValue").InnerText);
        }

        /// <summary>Adds an unsigned signature property to a signed signature that has the one it needs.</summary>
        private XmlElement addUnsigned(string needed, string name)
        {
            if (one(Element, "ds:SignatureValue").InnerText == "") throw new XMLSignatureException(name + " için önce imzalanmalı");
            if (needed != null && one(Element, UNSIGNED_SIGNATURE_PROPERTIES + "/xades:" + needed) == null)
                throw new XMLSignatureException(name + " için önce " + needed + " gerekli");
            XmlElement properties = one(Element, UNSIGNED_SIGNATURE_PROPERTIES)
                ?? add(add(one(Element, "ds:Object/xades:QualifyingProperties"), XADES, "UnsignedProperties"), XADES, "UnsignedSignatureProperties");
            return add(properties, XADES, name);
        }

        /// <summary>Stamps the current time with the digest of what the stamp covers.</summary>
        private void stamp(XmlElement stamp)
        {
            add(stamp, DS, "CanonicalizationMethod").SetAttribute("Algorithm", C14N);
            XmlElement timeStamp = add(stamp, XADES, "XMLTimeStamp");
            timeStamp.SetAttribute("Time", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.Local));
            addDigest(timeStamp, stampedData(stamp));
        }

        /// <summary>What a stamp covers: the SignatureValue; for SigAndRefsTimeStamp also the signature
        /// time-stamps and references before it; for ArchiveTimeStamp also every referenced content,
        /// SignedInfo, KeyInfo and all the unsigned signature properties before it.</summary>
        private byte[] stampedData(XmlElement stamp)
        {
            bool archive = stamp.LocalName == "ArchiveTimeStamp";
            List<byte[]> parts = new List<byte[]>();
            if (archive) parts.AddRange(select(Element, "ds:SignedInfo/ds:Reference").Select(referenceData));
            parts.AddRange(select(Element, archive ? "ds:SignedInfo | ds:SignatureValue | ds:KeyInfo" : "ds:SignatureValue").Select(canonical));
            string[] refs = { "SignatureTimeStamp", "CompleteCertificateRefs", "CompleteRevocationRefs" };
            for (XmlNode before = stamp.ParentNode.FirstChild; before != stamp; before = before.NextSibling)
            {
                if (before is XmlElement && (archive || stamp.LocalName == "SigAndRefsTimeStamp" && refs.Contains(before.LocalName)))
                    parts.Add(canonical(before));
            }
            return parts.SelectMany(part => part).ToArray();
        }

        private X509Certificate2 keyInfoCertificate()
        {
            return new X509Certificate2(Convert.FromBase64String(one(Element, "ds:KeyInfo/ds:X509Data/ds:X509Certificate").InnerText));
        }
    }
}
