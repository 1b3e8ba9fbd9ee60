// Stand-in for the e-signature API's CMS signature classes. No job of the program makes CMS
// signatures, so these only carry their names; signing and encoding are not supported.
using System;
using tr.gov.tubitak.uekae.esya.api.asn.x509;
using tr.gov.tubitak.uekae.esya.api.common.crypto;

namespace tr.gov.tubitak.uekae.esya.api.cmssignature
{
    public interface ISignable { }

    public class SignableByteArray : ISignable
    {
        public SignableByteArray(byte[] data) { }
    }
}

namespace tr.gov.tubitak.uekae.esya.api.cmssignature.attribute
{
    public static class EParameters
    {
        public const string P_VALIDATE_CERTIFICATE_BEFORE_SIGNING = "P_VALIDATE_CERTIFICATE_BEFORE_SIGNING";
        public const string P_CERT_VALIDATION_POLICY = "P_CERT_VALIDATION_POLICY";
    }
}

namespace tr.gov.tubitak.uekae.esya.api.cmssignature.signature
{
    public enum ESignatureType { TYPE_BES }

    public class BaseSignedData
    {
        public void addContent(cmssignature.ISignable content) { }

        public void addSigner(ESignatureType type, ECertificate cert, BaseSigner signer, object attributes, System.Collections.Generic.Dictionary<string, object> parameters)
        {
            throw new NotSupportedException("CMS imzası bu kütüphane yerine geçen sürümde yok");
        }

        public byte[] getEncoded()
        {
            throw new NotSupportedException("CMS imzası bu kütüphane yerine geçen sürümde yok");
        }
    }
}

namespace tr.gov.tubitak.uekae.esya.api.cmssignature.validation
{
    public class CertStatusInfo
    {
        /// <summary>
        /// Always this fixed text, where the library describes the check that failed.
        /// </summary>
        public string getDetailedMessage() { return "Sertifika doğrulanamadı"; }
    }

    public class CertificateValidationException : Exception
    {
        /// <summary>
        /// A new, empty status each call, unlike the library, which returns the failed validation's
        /// status.
        /// </summary>
        public CertStatusInfo getCertStatusInfo() { return new CertStatusInfo(); }
    }
}

namespace tr.gov.tubitak.uekae.esya.api.cades.example.testconstants
{
    public static class TestConstants
    {
        /// <summary>No certificate validation policy exists in this stand-in.</summary>
        public static object getPolicy() { return null; }
    }
}
