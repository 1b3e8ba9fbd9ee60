using System;
using System.IO;
using tr.gov.tubitak.uekae.esya.api.asn.x509;
using tr.gov.tubitak.uekae.esya.api.common;
using tr.gov.tubitak.uekae.esya.api.common.crypto;
using tr.gov.tubitak.uekae.esya.api.xmlsignature;
using tr.gov.tubitak.uekae.esya.api.xmlsignature.config;

using ma3api_xmlsignature_test.docs.samples.src.xmlsig.samples;

using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace xmlsig.samples
{
    /*
     * This sample show how can be created a detached signature with with valid 
     * root certificate and signature signing certificate.
     * 
     * If you change/create your own root certificates, CRL urls, TSASs or Validation Policies,
     * do not forget to change paths defined in config/xmlsignature-config.xml. 
     */

    [TestClass]
    public class TestDetachedSignature
    {

        [ClassInitialize()]
        public static void TestDetachedSignatureInitialize(TestContext testContext)
        {
            TestHelper.loadLicense();
        }

        /// <summary>
        /// Builds a minimal detached signature by hand, with no policy resolver and no upgrade, and
        /// saves it for TestValidation.testDetached to check later.
        /// </summary>
        [TestMethod]
        public void createDetachedBes()
        {

            try
            {
                //get test folder path
                String projectFolder = XmlApiTestConstants.TEST_PROJECT_FOLDER;

                String configFolder = projectFolder + "/docs/config/";

                //create Context
                Context ctx = new Context(configFolder);

                //create config
                Config config = new Config(configFolder + "xmlsignature-config.xml");

                //set the config to the context
                ctx.Config = config;

                //create signature
                XMLSignature signature = new XMLSignature(ctx);

                //set signature signing time to current time.
                signature.SigningTime = DateTime.Now;

                //Create a document and add it to the signature. If document is XML and containing an ID, addDocument method can be used to create
                //Enveloped/Enveloping signature. Third parameter is default mimetype and the last one is dederminator.
                String fileLocation = projectFolder + "/docs/samples/signatures/sample.txt";
                // The sample text is referenced rather than embedded, which makes the signature
                // detached; the document must stay at this path for verification to succeed.
                signature.addDocument(fileLocation, "text/plain", false);

                KeyOrSmartCardSignManager manager = KeyOrSmartCardSignManager.Instance;

                ECertificate signingCert = manager.getSigningCertificate();

                signature.addKeyInfo(signingCert);

                // The signer has to match the certificate put into KeyInfo, or the resulting
                // signature will not verify against it.
                BaseSigner signer = manager.getSigner(signingCert);

                //sign
                signature.sign(signer);

                String outputFolder = projectFolder + "/docs/samples/signatures/output/";
                // The output folder may not exist on a fresh checkout; CreateDirectory does
                // nothing if it already exists.
                Directory.CreateDirectory(outputFolder);

                String outputLocation = outputFolder + XmlApiTestConstants.DETACHED_SIGNATURE_FILENAME;
                // FileMode.Create overwrites any earlier output, so each run replaces the file
                // that validation reads.
                using (System.IO.FileStream output = new System.IO.FileStream(outputLocation, System.IO.FileMode.Create))
                {
                    //write output
                    signature.write(output);
                }
            }
            catch (XMLSignatureException exc)
            {
                // The stack trace is added to the failure message so the test report shows where
                // signing failed.
                Assert.Fail("Error while signing" + exc.StackTrace);
            }
            catch (Exception exc)
            {
                Assert.Fail("Error while signing" + exc.StackTrace);
            }

        }

    }
}
