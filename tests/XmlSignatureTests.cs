/*
 * Drives the XML signature samples directly and checks their validators. The samples' create
 * methods write .xsig files to the output folder, and the TestValidation methods read those files
 * back. Output builds the file paths, and Change rewrites one node of a saved file so that
 * tampering tests can expect the sample's assertion to fail. WriteParallelWithCounter builds a
 * parallel signature with a counter-signature itself, through Detached, which signs with
 * TestHelper.baseSignWithCardOrKey. One test writes a licence file that cannot be verified and
 * expects loadLicense to throw.
 */
using System;
using System.IO;
using System.Xml;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using ma3api_xmlsignature_test.docs.samples.src.xmlsig.samples;
using tr.gov.tubitak.uekae.esya.api.common;
using tr.gov.tubitak.uekae.esya.api.xmlsignature;
using tr.gov.tubitak.uekae.esya.api.xmlsignature.config;
using xmlsig.samples;

namespace Tests
{
    /// <summary>Runs the samples behind the licence check: their methods are called directly, so no
    /// ClassInitialize runs.</summary>
    [TestClass]
    public class XmlSignatureTests
    {
        /// <summary>
        /// The XML-DSig and XAdES 1.3.2 namespaces, bound to the ds and xades prefixes in Change
        /// and also used by ProfileTests.
        /// </summary>
        internal const string DS = "http://www.w3.org/2000/09/xmldsig#";
        internal const string XADES = "http://uri.etsi.org/01903/v1.3.2#";

        internal static string Output(string name)
        {
            // Plain concatenation with forward slashes, so the name must not start with a
            // separator.
            return XmlApiTestConstants.TEST_PROJECT_FOLDER + "/docs/samples/signatures/output/" + name;
        }

        /// <summary>Loads a saved file, changes it and saves it again.</summary>
        internal static void Change(string name, string xpath, string text)
        {
            // Keeping whitespace means the load and save leave the rest of the text as it was, and
            // the chosen node is the only change.
            XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
            doc.Load(Output(name));
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("ds", DS);
            ns.AddNamespace("xades", XADES);
            // Only the first match is changed, and an XPath that finds nothing yields null here
            // and throws.
            doc.SelectSingleNode(xpath, ns).InnerText = text;
            doc.Save(Output(name));
        }

        [TestMethod]
        public void TheSamplesStopAtTheLicenceCheck()
        {
            string license = XmlApiTestConstants.TEST_PROJECT_FOLDER + "/docs/config/license.xml";
            // This overwrites any license.xml in the config folder, and the finally block deletes
            // the file whether or not the assertion passes.
            File.WriteAllText(license, "<lisans><sahip>Deneme</sahip></lisans>");
            try
            {
                StringAssert.Contains(Assert.ThrowsException<ESYAException>(() => TestHelper.loadLicense()).Message, "Lisans doğrulanamadı");
            }
            finally
            {
                File.Delete(license);
            }
        }

        [TestMethod]
        public void DetachedSignatureIsValid()
        {
            new TestDetachedSignature().createDetachedBes();
            new TestValidation().testDetached();
        }

        [TestMethod]
        public void EnvelopedSignaturesAreValid()
        {
            new TestEnvelopedSignature().createEnvelopedBes();
            new TestEnvelopedSignature().createEnvelopedBesTranformed();
            new TestValidation().testEnveloped();
            new TestValidation().testEnvelopedTransform();
        }

        [TestMethod]
        public void EnvelopingSignatureIsValid()
        {
            new TestEnvelopingSignature().createEnvelopingBes();
            new TestValidation().testEnveloping();
        }

        [TestMethod]
        public void ParallelSignaturesWithACounterSignatureAreValid()
        {
            WriteParallelWithCounter();
            new TestValidation().testMultipleAndCounter();
        }

        [TestMethod]
        public void ChangedSignaturesFailTheirValidation()
        {
            new TestEnvelopedSignature().createEnvelopedBes();
            // Changes the first item element, which is part of the signed content.
            Change("sig_bes_enveloped.xsig", "//item", "Item 9");
            Assert.ThrowsException<AssertFailedException>(() => new TestValidation().testEnveloped());

            new TestEnvelopingSignature().createEnvelopingBes();
            // SigningTime is a signed property, so changing it must break the enveloping
            // signature.
            Change("sig_bes_enveloping.xsig", "//xades:SigningTime", "2030-01-01T00:00:00Z");
            Assert.ThrowsException<AssertFailedException>(() => new TestValidation().testEnveloping());

            WriteParallelWithCounter();
            Change(XmlApiTestConstants.FILENAME_PARALLEL_COUNTER_EXISTING, "//xades:CounterSignature//xades:SigningTime", "2030-01-01T00:00:00Z");
            // The failure message must mention "counter", which ties the failure to the
            // counter-signature.
            StringAssert.Contains(Assert.ThrowsException<AssertFailedException>(() => new TestValidation().testMultipleAndCounter()).Message, "counter");
        }

        /// <summary>Two detached signatures over sample.txt side by side, the first counter-signed.</summary>
        private static void WriteParallelWithCounter()
        {
            string config = XmlApiTestConstants.TEST_PROJECT_FOLDER + "/docs/config/";
            XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
            // The root element holds both parallel signatures as siblings.
            doc.LoadXml("<signatures/>");
            // The context gets the config folder, its xmlsignature-config.xml, and this document,
            // so signatures are built as nodes of doc.
            Context context = new Context(config) { Config = new Config(config + "xmlsignature-config.xml"), Document = doc };
            XmlElement first = null;
            for (int i = 0; i < 2; i++)
            {
                XMLSignature parallel = Detached(context, doc.DocumentElement, XmlApiTestConstants.TEST_PROJECT_FOLDER + "/docs/samples/signatures/sample.txt");
                // Keeps the element from the first pass; the second pass leaves it unchanged.
                first = first ?? parallel.Element;
            }
            // Walks from the first signature to its ds:Object and then its
            // xades:QualifyingProperties, which must already exist.
            XmlNode properties = first["Object", DS]["QualifyingProperties", XADES];
            // Builds the UnsignedProperties, UnsignedSignatureProperties and CounterSignature
            // chain under the first signature and returns the innermost element as the holder.
            XmlNode holder = properties.AppendChild(doc.CreateElement("xades", "UnsignedProperties", XADES))
                .AppendChild(doc.CreateElement("xades", "UnsignedSignatureProperties", XADES))
                .AppendChild(doc.CreateElement("xades", "CounterSignature", XADES));
            // The counter-signature references the first signature's SignatureValue by its Id, as
            // a same-document "#" reference.
            Detached(context, holder, "#" + first["SignatureValue", DS].GetAttribute("Id"));
            doc.Save(Output(XmlApiTestConstants.FILENAME_PARALLEL_COUNTER_EXISTING));
        }

        private static XMLSignature Detached(Context context, XmlNode parent, string uri)
        {
            XMLSignature signature = new XMLSignature(context, false);
            // The element is placed under the given parent before signing, so the
            // counter-signature lands inside CounterSignature and the parallel signatures under
            // the root.
            parent.AppendChild(signature.Element);
            signature.SigningTime = DateTime.Now;
            signature.addDocument(uri, null, false);
            // Key info comes from the same manager's signing certificate that
            // baseSignWithCardOrKey is used with.
            signature.addKeyInfo(KeyOrSmartCardSignManager.Instance.getSigningCertificate());
            TestHelper.baseSignWithCardOrKey(signature);
            return signature;
        }
    }
}
