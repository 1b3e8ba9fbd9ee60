// Stand-in for the e-signature API's certificate classes, over System's X509Certificate2.
using System.Security.Cryptography.X509Certificates;

namespace tr.gov.tubitak.uekae.esya.api.asn.x509
{
    public class ECertificate
    {
        private const string QC_STATEMENTS_OID = "1.3.6.1.5.5.7.1.3";
        private readonly byte[] encoded;

        /// <summary>
        /// The bytes are only copied, not parsed. A malformed certificate first fails in
        /// asX509Certificate2, not here as in the library.
        /// </summary>
        public ECertificate(byte[] encoded) { this.encoded = (byte[])encoded.Clone(); }

        public byte[] getEncoded() { return (byte[])encoded.Clone(); }

        public X509Certificate2 asX509Certificate2() { return new X509Certificate2(encoded); }

        /// <summary>A qualified certificate carries the QC-statements extension.</summary>
        public bool isQualifiedCertificate()
        {
            return asX509Certificate2().Extensions[QC_STATEMENTS_OID] != null;
        }

        public EName getSubject() { return new EName(asX509Certificate2().SubjectName); }
    }

    public class EName
    {
        private readonly X500DistinguishedName name;

        public EName(X500DistinguishedName name) { this.name = name; }

        public string getCommonNameAttribute()
        {
            foreach (string part in name.Decode(X500DistinguishedNameFlags.UseNewLines).Split('\n'))
                if (part.Trim().StartsWith("CN=")) return part.Trim().Substring(3);
            return null;
        }
    }
}
