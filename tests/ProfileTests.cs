using System.IO;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using ma3api_xmlsignature_test.docs.samples.src.xmlsig.samples;
using tr.gov.tubitak.uekae.esya.api.xmlsignature;
using tr.gov.tubitak.uekae.esya.api.xmlsignature.config;
using tr.gov.tubitak.uekae.esya.api.xmlsignature.document;
using xmlsig.samples;

namespace Tests
{
    /// <summary>Runs TestProfiles' methods behind the licence check.</summary>
    [TestClass]
    public class ProfileTests
    {
        private readonly TestProfiles profiles = new TestProfiles();

        [TestMethod]
        public void P1IsValid() { profiles.createP1(); profiles.verifySignatureP1(); }

        [TestMethod]
        public void P2IsValid() { profiles.createP2(); profiles.verifySignatureP2(); }

        [TestMethod]
        public void P3IsValid() { profiles.createP3(); profiles.verifySignatureP3(); }

        [TestMethod]
        public void P4IsValid() { profiles.createP4(); profiles.verifySignatureP4(); }

        [TestMethod]
        public void AIsValid() { profiles.createA(); profiles.verifySignatureA(); }

        [TestMethod]
        public void AWithASecondArchiveStampIsValid() { profiles.createAAddA(); profiles.verifySignatureAA(); }

        [TestMethod]
        public void PolicyWithoutResolverIsNotValid()
        {
            string config = XmlApiTestConstants.TEST_PROJECT_FOLDER + "/docs/config/";
            Context noResolver = new Context(config) { Config = new Config(config + "xmlsignature-config.xml") };
            Assert.ThrowsException<XMLSignatureException>(() => new XMLSignature(noResolver).setPolicyIdentifier(TestProfiles.OID_POLICY_P2, "P2",
                "http://www.eimza.gov.tr/EimzaPolitikalari/XML_216792121157511.xml"));

            profiles.createP2();
            FileDocument p2 = new FileDocument(new FileInfo(XmlSignatureTests.Output(XmlApiTestConstants.SIGNATURE_FILENAME_P2)));
            Assert.AreEqual(ValidationResultType.INCOMPLETE, XMLSignature.parse(p2, noResolver).verify().getType());
        }

        [TestMethod]
        public void UpgradesOutOfOrderFail()
        {
            XMLSignature signature = new XMLSignature(profiles.createContext());
            signature.addDocument(XmlApiTestConstants.TEST_PROJECT_FOLDER + "/docs/samples/signatures/sample.txt", "text/plain", false);
            signature.addKeyInfo(KeyOrSmartCardSignManager.Instance.getSigningCertificate());
            Assert.ThrowsException<XMLSignatureException>(() => signature.upgradeToXAdES_T());
            TestHelper.baseSignWithCardOrKey(signature);
            Assert.ThrowsException<XMLSignatureException>(() => signature.upgradeToXAdES_C());
            signature.upgradeToXAdES_T();
            Assert.ThrowsException<XMLSignatureException>(() => signature.upgradeToXAdES_X1());
            Assert.ThrowsException<XMLSignatureException>(() => signature.upgradeToXAdES_A());
            Assert.ThrowsException<XMLSignatureException>(() => signature.addArchiveTimeStamp());
        }

        [TestMethod]
        public void UnsignedPropertiesChangedAfterTheArchiveStampAreNotValid()
        {
            profiles.createA();
            XmlSignatureTests.Change(XmlApiTestConstants.SIGNATURE_FILENAME_A, "//xades:EncapsulatedX509Certificate", "MAA=");
            Assert.ThrowsException<AssertFailedException>(() => profiles.verifySignatureA());

            profiles.createP2();
            XmlSignatureTests.Change(XmlApiTestConstants.SIGNATURE_FILENAME_P2, "//xades:SignatureTimeStamp//ds:DigestValue", "AAAA");
            Assert.ThrowsException<AssertFailedException>(() => profiles.verifySignatureP2());
        }
    }
}
