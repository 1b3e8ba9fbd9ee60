/*
 * Runs each create and verify pair of the TestProfiles sample, so that the verify step reads the
 * signature file its matching create step has just written to the samples output folder. Two
 * further tests open those saved files themselves. One reads the XAdES policy Identifier from the
 * P3 and P4 outputs. The other edits unsigned properties through XmlSignatureTests.Change and
 * expects the sample's verify method to fail an assertion.
 */
using System.Xml;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using ma3api_xmlsignature_test.docs.samples.src.xmlsig.samples;
using xmlsig.samples;

namespace Tests
{
    /// <summary>Runs TestProfiles' methods behind the licence check.</summary>
    [TestClass]
    public class ProfileTests
    {
        /// <summary>
        /// MSTest creates a new class instance for each test method, so every test gets its own
        /// TestProfiles.
        /// </summary>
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
        public void TheLongTermProfilesSignTheirOwnPolicyIdentifiers()
        {
            profiles.createP3();
            profiles.createP4();
            // The two long-term profiles must carry different policy identifiers, compared as text
            // including the urn:oid: prefix.
            Assert.AreEqual("urn:oid:2.16.792.1.61.0.1.5070.3.2.1", PolicyIdentifier(XmlApiTestConstants.SIGNATURE_FILENAME_P3));
            Assert.AreEqual("urn:oid:2.16.792.1.61.0.1.5070.3.3.1", PolicyIdentifier(XmlApiTestConstants.SIGNATURE_FILENAME_P4));
        }

        private static string PolicyIdentifier(string name)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(XmlSignatureTests.Output(name));
            // Takes the first Identifier element in the XAdES namespace, in document order.
            return doc.GetElementsByTagName("Identifier", XmlSignatureTests.XADES)[0].InnerText;
        }

        [TestMethod]
        public void AIsValid() { profiles.createA(); profiles.verifySignatureA(); }

        [TestMethod]
        public void AWithASecondArchiveStampIsValid() { profiles.createAAddA(); profiles.verifySignatureAA(); }

        [TestMethod]
        public void UnsignedPropertiesChangedAfterTheArchiveStampAreNotValid()
        {
            profiles.createA();
            // After the archive stamp is made, the first encapsulated certificate's content is
            // replaced, and the sample's verify must then fail its own assertion.
            XmlSignatureTests.Change(XmlApiTestConstants.SIGNATURE_FILENAME_A, "//xades:EncapsulatedX509Certificate", "MAA=");
            Assert.ThrowsException<AssertFailedException>(() => profiles.verifySignatureA());

            profiles.createP2();
            // On P2 the digest inside the signature timestamp is replaced instead, with the same
            // expected failure.
            XmlSignatureTests.Change(XmlApiTestConstants.SIGNATURE_FILENAME_P2, "//xades:SignatureTimeStamp//ds:DigestValue", "AAAA");
            Assert.ThrowsException<AssertFailedException>(() => profiles.verifySignatureP2());
        }
    }
}
