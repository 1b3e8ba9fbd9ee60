/*
 * Checks that signature files already written to the output folder verify as valid. Each test
 * passes one file name to a shared helper, which builds a context from the config folder, parses
 * the file, verifies it and prints the result as XML. It then verifies every counter signature
 * listed in the unsigned signature properties. The files must exist before these tests run; a
 * missing file or any result other than VALID fails the test.
 */
using System;
using System.Collections.Generic;

using tr.gov.tubitak.uekae.esya.api.xmlsignature;
using tr.gov.tubitak.uekae.esya.api.xmlsignature.config;
using tr.gov.tubitak.uekae.esya.api.xmlsignature.document;
using tr.gov.tubitak.uekae.esya.api.xmlsignature.model.xades;
using tr.gov.tubitak.uekae.esya.api.xmlsignature.resolver;

using ma3api_xmlsignature_test.docs.samples.src.xmlsig.samples;

using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace xmlsig.samples
{

    [TestClass]
    public class TestValidation
    {

        /// <summary>
        /// Runs once before any test in this class, so the license is loaded before the first
        /// signature is parsed.
        /// </summary>
        [ClassInitialize()]
	    public static void TestValidationInitialize(TestContext testContext)
        {
            TestHelper.loadLicense();

        }

        private void validateFileInOutputFolder(String fileName)
        {
            String projectFolder = XmlApiTestConstants.TEST_PROJECT_FOLDER;

            // Unlike TestProfiles.createContext, no external policy resolver is added to this
            // context.
            String configFolder = projectFolder + "/docs/config/";

            //create Context
            Context ctx = new Context(configFolder);

            //create config
            Config config = new Config(configFolder + "xmlsignature-config.xml");
            
            //set the config to the context
            ctx.Config = config;

            String outputFolder = projectFolder + "/docs/samples/signatures/output/";

            // Parsing takes the context, so verification uses the paths and settings from
            // xmlsignature-config.xml.
            XMLSignature signature = XMLSignature.parse(new FileDocument(new System.IO.FileInfo(outputFolder + fileName)), ctx);

            ValidationResult result = signature.verify();

            // The result is printed before the assert, so a failing run still shows why validation
            // failed.
            Console.Out.WriteLine(result.toXml());
            Assert.IsTrue(result.getType() == ValidationResultType.VALID, "Signature must be validated!");

            //Region Verify CounterSignture
            UnsignedSignatureProperties usp = signature.QualifyingProperties.UnsignedSignatureProperties;
            // With no unsigned properties, the counter-signature check is skipped and only the
            // outer result decides the test.
            if (usp != null)
            {
                IList<XMLSignature> counterSignatures = usp.AllCounterSignatures;

                // An empty list makes this loop a no-op, so files without counter signatures pass
                // on the outer check alone.
                foreach (XMLSignature counter in counterSignatures)
                {
                    ValidationResult result2 = counter.verify();
                    Console.Out.WriteLine(result2.toXml());
                    Assert.IsTrue(result2.getType() == ValidationResultType.VALID, "Cant verify counter signature!");

                }

            }

            //EndRegion
        }

        [TestMethod]
        public virtual void testDetached()
        {
            validateFileInOutputFolder(XmlApiTestConstants.DETACHED_SIGNATURE_FILENAME);
        }

        [TestMethod]
        public virtual void testEnveloping()
        {
            // Literal names here must match the names the files were written under in the output
            // folder.
            validateFileInOutputFolder("sig_bes_enveloping.xsig");
        }

        [TestMethod]
        public virtual void testEnveloped()
        {
            validateFileInOutputFolder("sig_bes_enveloped.xsig");

        }

        [TestMethod]
        public virtual void testEnvelopedTransform()
        {
            validateFileInOutputFolder("sig_bes_envelopedTransform.xsig");

        }

        [TestMethod]
        public virtual void testMultipleDetached()
        {
            validateFileInOutputFolder(XmlApiTestConstants.FILENAME_PARALLEL_DETACHED);

        }

        [TestMethod]
        public virtual void testMultipleEnveloped()
        {
            validateFileInOutputFolder(XmlApiTestConstants.FILENAME_PARALLEL_ENVELOPED);
        }

        [TestMethod]
        public virtual void testCounter()
        {
            validateFileInOutputFolder(XmlApiTestConstants.FILENAME_COUNTER_EXISTING);
        }

        [TestMethod]
        public virtual void testMultipleAndCounter()
        {
            validateFileInOutputFolder(XmlApiTestConstants.FILENAME_PARALLEL_COUNTER_EXISTING);
        }

    }


}
