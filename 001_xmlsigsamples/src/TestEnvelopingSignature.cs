/*
 * Builds an enveloping XML signature over a text file and saves it as a test. The license is
 * loaded once before the tests run. The test then sets up a Context from the project's config
 * folder and adds the file as signed content. It attaches the signing certificate as key info,
 * signs with a signer from the same manager, and writes the signature to disk. Any exception turns
 * into a test failure carrying its stack trace.
 */
using System;
using System.IO;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using tr.gov.tubitak.uekae.esya.api.asn.x509;
using tr.gov.tubitak.uekae.esya.api.common.crypto;
using tr.gov.tubitak.uekae.esya.api.xmlsignature;
using tr.gov.tubitak.uekae.esya.api.xmlsignature.config;
using ma3api_xmlsignature_test.docs.samples.src.xmlsig.samples;

namespace xmlsig.samples
{
    [TestClass]
    public class TestEnvelopingSignature
    {
        [ClassInitialize]
        public static void TestEnvelopingSignatureInitialize(TestContext testContext)
        {
            TestHelper.loadLicense(); //to set license first		
        }

        [TestMethod]
        public virtual void createEnvelopingBes()
        {
            try
            {
                string TEST_PROJECT_FOLDER = XmlApiTestConstants.TEST_PROJECT_FOLDER;
                string configPath = TEST_PROJECT_FOLDER + "/docs/config/";
                Context context = new Context(configPath);
                context.Config = new Config(configPath + "xmlsignature-config.xml");	//to set base-path for schemas

                // Unlike the enveloped tests, no Document is set on the context here; the
                // signature is later written out on its own rather than saved inside a host
                // document.
                XMLSignature signature = new XMLSignature(context);

                signature.SigningTime = DateTime.Now;
                string enveloping = TEST_PROJECT_FOLDER + "/docs/samples/signatures/sample.txt";
                signature.addDocument(enveloping, null, true);

                //load signing certificate, if only one, just loads it (by smart card)
                KeyOrSmartCardSignManager signManager = KeyOrSmartCardSignManager.Instance;
                // The same certificate object goes to both addKeyInfo and getSigner below.
                ECertificate cert = signManager.getSigningCertificate();

                //add to signature, order is important
                signature.addKeyInfo(cert);

                //create signer from current cert
                BaseSigner signer = signManager.getSigner(cert);

                //do the signing
                signature.sign(signer);

                //write xml to file
                string outputFolder = TEST_PROJECT_FOLDER + "/docs/samples/signatures/output/";
                Directory.CreateDirectory(outputFolder);
                string fileEnveloping = outputFolder + "sig_bes_enveloping.xsig";
                // FileMode.Create replaces any earlier output file, and the using block closes the
                // stream even if write throws.
                using (FileStream fos = new FileStream(fileEnveloping, FileMode.Create))
                {
                    signature.write(fos);
                }
            }
            catch (XMLSignatureException ex)
            {
                // The narrower XMLSignatureException handler must come before the general
                // Exception one, as C# requires; both handlers fail the test the same way.
                Assert.Fail("Error while signing" + ex.StackTrace);
            }
            catch (Exception ex)
            {
                Assert.Fail("Error while signing" + ex.StackTrace);
            }
        }
    }
}
