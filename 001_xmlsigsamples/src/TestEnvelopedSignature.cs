using System;
using System.IO;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using tr.gov.tubitak.uekae.esya.api.asn.x509;
using tr.gov.tubitak.uekae.esya.api.common;
using tr.gov.tubitak.uekae.esya.api.common.crypto;
using tr.gov.tubitak.uekae.esya.api.xmlsignature;
using tr.gov.tubitak.uekae.esya.api.xmlsignature.config;
using tr.gov.tubitak.uekae.esya.api.xmlsignature.model;
using System.Xml;
using ma3api_xmlsignature_test.docs.samples.src.xmlsig.samples;

namespace xmlsig.samples
{
    [TestClass]
    public class TestEnvelopedSignature
    {
        /// <summary>
        /// The id "data1" on the data element is what the "#data1" reference in createEnvelopedBes
        /// points at, so renaming it breaks that test's reference.
        /// </summary>
        private const string ENVELOPE_XML = "<envelope>\n" +
            "  <data id=\"data1\">\n" +
            "    <item>Item 1</item>\n" +
            "    <item>Item 2</item>\n" +
            "    <item>Item 3</item>\n" +
            "  </data>\n" +
            "</envelope>\n";

        /// <summary>
        /// Builds a fresh document on each call, so the two tests never share or re-sign the same
        /// tree.
        /// </summary>
        private XmlDocument newEnvelope()
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // Whitespace is kept so the newlines and indentation in ENVELOPE_XML stay in the
                // signed content, and the saved file matches what was digested.
                doc.PreserveWhitespace = true;
                doc.LoadXml(ENVELOPE_XML);
                return doc;
            }
            catch (Exception ex)
            {
                SupportClass.WriteStackTrace(ex, Console.Error);
            }

            // Reached only when loading failed; the stack trace is printed first, then this
            // exception stops the test instead of returning null.
            throw new ESYAException("Cant construct envelope xml ");
        }

        [ClassInitialize]
        public static void TestEnvelopedSignatureInitialize(TestContext testContext)
        {
            // Runs once before any test in this class; signing calls need the license to be loaded
            // first.
            TestHelper.loadLicense(); //to set license first		
        }

        [TestMethod]
        public virtual void createEnvelopedBes()
        {
            //<envelope>
            //  <data id="data1">
            //<item>Item 1</item>
            //<item>Item 2</item>
            //<item>Item 3</item>
            //  </data>
            //</envelope>
            XmlDocument doc = newEnvelope();
            
            //Imza ekliyoruz
            string TEST_PROJECT_FOLDER = XmlApiTestConstants.TEST_PROJECT_FOLDER;
            string configPath = TEST_PROJECT_FOLDER + "/docs/config/";
            Context context = new Context(configPath);
            context.Config = new Config(configPath + "xmlsignature-config.xml");	//to set base-path for schemas
            context.Document = doc;

            // The signature is bound to doc through context.Document, and its element is appended
            // under the root, which makes it enveloped.
            XMLSignature signature = new XMLSignature(context, false);

            signature.SigningTime = DateTime.Now;
            //to add signature element to doc
            doc.DocumentElement.AppendChild(signature.Element);

            //now we can add referenced document from enveloped doc
            signature.addDocument("#data1", XmlApiTestConstants.CONTENT_TYPE_XML, false);
            
            //load signing certificate, if only one, just loads it (by smart card)
            KeyOrSmartCardSignManager signManager = KeyOrSmartCardSignManager.Instance;
            // Certificate and signer both come from the same manager, so the key that signs
            // matches the certificate put in KeyInfo.
            ECertificate cert = signManager.getSigningCertificate();

            //add to signature, order is important
            signature.addKeyInfo(cert);

            //create signer from current cert
            BaseSigner signer = signManager.getSigner(cert);

            //do the signing
            signature.sign(signer);

            string outputFolder = TEST_PROJECT_FOLDER + "/docs/samples/signatures/output/";
            System.IO.Directory.CreateDirectory(outputFolder);
            // An existing file with this name is overwritten on each run.
            string fileEnveloped = outputFolder + "sig_bes_enveloped.xsig";
            doc.Save(fileEnveloped);
        }

        /// <summary>
        /// Signs the whole document rather than one element, so the signature element itself must
        /// be removed from the digest.
        /// </summary>
        [TestMethod]
        public virtual void createEnvelopedBesTranformed()
        {
            //<envelope>
            //  <data id="data1">
            //<item>Item 1</item>
            //<item>Item 2</item>
            //<item>Item 3</item>
            //  </data>
            //</envelope>
            XmlDocument doc = newEnvelope();
            
            //Imza ekliyoruz
            string TEST_PROJECT_FOLDER = XmlApiTestConstants.TEST_PROJECT_FOLDER;
            string configPath = TEST_PROJECT_FOLDER + "/docs/config/";
            Context context = new Context(configPath);
            context.Config = new Config(configPath + "xmlsignature-config.xml");	//to set base-path for schemas
            context.Document = doc;

            XMLSignature signature = new XMLSignature(context, false);

            // The signing time is set before signing so that it is covered by the signature.
            signature.SigningTime = DateTime.Now;
            //to add signature element to doc
            doc.DocumentElement.AppendChild(signature.Element);

            //first add transforms, which is belongs to document
            Transforms transforms = new Transforms(context);
            //uses enveloped signature transform
            transforms.addTransform(new Transform(context, TransformType.ENVELOPED.Url));

            // The digest algorithm is passed explicitly here, unlike the "#data1" overload in
            // createEnvelopedBes.
            DigestMethod digestMethod = DigestMethod.SHA_256;

            //add this document with empty URI
            signature.addDocument("", XmlApiTestConstants.CONTENT_TYPE_XML, transforms, digestMethod, false);

            //load signing certificate, if only one, just loads it (by smart card)
            KeyOrSmartCardSignManager signManager = KeyOrSmartCardSignManager.Instance;
            ECertificate cert = signManager.getSigningCertificate();

            //add to signature, order is important
            signature.addKeyInfo(cert);

            //create signer from current cert
            BaseSigner signer = signManager.getSigner(cert);

            //do the signing
            signature.sign(signer);

            string outputFolder = TEST_PROJECT_FOLDER + "/docs/samples/signatures/output/";
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(outputFolder);
            string fileEnveloped = outputFolder + "sig_bes_envelopedTransform.xsig";
            doc.Save(fileEnveloped);
        }
    }
}
