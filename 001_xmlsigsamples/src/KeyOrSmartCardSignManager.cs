using tr.gov.tubitak.uekae.esya.api.asn.x509;
using tr.gov.tubitak.uekae.esya.api.cmssignature.example.util;
using tr.gov.tubitak.uekae.esya.api.common.crypto;

namespace ma3api_xmlsignature_test.docs.samples.src.xmlsig.samples
{
    /// <summary>Signs with the card in the reader: the certificate and the signer come from
    /// SmartCardManager, which logs in with the card's PIN.</summary>
    public class KeyOrSmartCardSignManager
    {
        private const string PIN = "123456";

        public static KeyOrSmartCardSignManager Instance { get; } = new KeyOrSmartCardSignManager();

        public ECertificate getSigningCertificate()
        {
            return SmartCardManager.getInstance().getSignatureCertificate(false, false);
        }

        public BaseSigner getSigner(ECertificate cert)
        {
            return SmartCardManager.getInstance().getSigner(PIN, cert);
        }
    }
}
