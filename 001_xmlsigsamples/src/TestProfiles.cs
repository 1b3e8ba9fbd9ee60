using System;
using System.IO;

using tr.gov.tubitak.uekae.esya.api.xmlsignature;
using tr.gov.tubitak.uekae.esya.api.common;
using tr.gov.tubitak.uekae.esya.api.common.util;
using tr.gov.tubitak.uekae.esya.api.xmlsignature.config;
using tr.gov.tubitak.uekae.esya.api.xmlsignature.resolver;
using tr.gov.tubitak.uekae.esya.api.asn.x509;
using tr.gov.tubitak.uekae.esya.api.common.crypto;
using tr.gov.tubitak.uekae.esya.api.xmlsignature.document;

using ma3api_xmlsignature_test.docs.samples.src.xmlsig.samples;

using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace xmlsig.samples
{
    /*
     * This file contains various ways of creating an XML signature.
     * Base configuration for this sample is in config/xmlsignature-config.xml.
     * 
     * If you change/create your own root certificates, CRL urls, TSASs or Validation Policies,
     * do not forget to change paths defined in config file.
     * 
     * */

    [TestClass]
    public class TestProfiles
    {

        //Dummy just for friendly appearance of names
        public static readonly int[] OID_POLICY_P2 = new int[] { 2, 16, 792, 1, 61, 0, 1, 5070, 3, 1, 1 }; //"Kısa Dönemli ve SİL Kontrollü Güvenli Elektronik İmza Politikası"
        public static readonly int[] OID_POLICY_P3 = new int[] { 2, 16, 792, 1, 61, 0, 1, 5070, 3, 2, 1 }; //"Uzun Dönemli ve SİL Kontrollü Güvenli Elektronik İmza Politikasıt"
        public static readonly int[] OID_POLICY_P4 = new int[] { 2, 16, 792, 1, 61, 0, 1, 5070, 3, 3, 1 }; //"Uzun Dönemli ve ÇİSDuP Kontrollü Güvenli Elektronik İmza Politikası"


        /// <summary>
        /// Unlike the context in createDetachedBes, this one carries the external policy resolver,
        /// which is needed when a policy must be resolved while signing or verifying.
        /// </summary>
        public virtual Context createContext()
        {
            String projectFolder = XmlApiTestConstants.TEST_PROJECT_FOLDER;
            
            String configFolder = projectFolder + "/docs/config/";

            //create Context
            Context ctx = new Context(configFolder);

            //create config
            Config config = new Config(configFolder + "xmlsignature-config.xml");
           
            //set the config to the context
            ctx.Config = config;

            //here is the point that you are adding your own specific resolver into context. When signature being created, if policy needs to resolved, then the resolver will be called
            ctx.addExternalResolver(TestHelper.getPolicyResolver());

            return ctx;

        }

        [ClassInitialize()]
        public static void TestProfilesInitialize(TestContext testContext)
        {
            TestHelper.loadLicense();

        }

        /// <summary>
        /// Shared start for every profile: one text document, the signing certificate in KeyInfo
        /// and the current signing time, with no policy and not yet signed.
        /// </summary>
        private XMLSignature createSignature()
        {
            String projectFolder = XmlApiTestConstants.TEST_PROJECT_FOLDER;

            //create signature
            XMLSignature signature = new XMLSignature(createContext());


            //Create a document and add it to the signature. If document is XML and containing an ID, addDocument method can be used to create
            //Enveloped/Enveloping signature. First parameter is the document content, second parameter is
            //default mimetype and the last one is dederminator. If content type is set  for the document ( content type is used
            //only for enveloping signaure ), set the third parameter to true.

            String document = projectFolder + "/docs/samples/signatures/sample.txt";
            // The third argument stays false because no content type is set for this plain text
            // document.
            signature.addDocument(document, "text/plain", false);


            //Key management may change over the user's architecture. For this reason returned certificate may belong
            //to a hardcoded key or a key in smartcard. 

            KeyOrSmartCardSignManager manager = KeyOrSmartCardSignManager.Instance;

            // The certificate is read before signing so it can go into KeyInfo, and the same
            // manager supplies the matching signer later.
            ECertificate signingCert = manager.getSigningCertificate();

            signature.addKeyInfo(signingCert);

            //also set signature signing time to current time.
            signature.SigningTime = DateTime.Now;

            return signature;

        }



        // profile-1
        [TestMethod]
        public virtual void createP1()
        {
            XMLSignature signature = createSignature();

            //sign with key
            TestHelper.baseSignWithCardOrKey(signature);

            //set output
            TestHelper.writeSignatureToOutputFile(signature, XmlApiTestConstants.SIGNATURE_FILENAME_P1);


        }




        // profile-2
        [TestMethod]
        public virtual void createP2()
        {
            XMLSignature signature = createSignature();



            //set policy
            signature.setPolicyIdentifier(OID_POLICY_P2, "Kısa Dönemli ve SİL Kontrollü Güvenli Elektronik İmza Politikası", "http://www.eimza.gov.tr/EimzaPolitikalari/XML_216792121157511.xml");

            //sign with key
            TestHelper.baseSignWithCardOrKey(signature);

            // Signing must finish before the upgrade, because the timestamp is taken over the
            // finished signature value.
            signature.upgradeToXAdES_T();


            //set output
            TestHelper.writeSignatureToOutputFile(signature, XmlApiTestConstants.SIGNATURE_FILENAME_P2);

        }

        // profile-3
        [TestMethod]
        public virtual void createP3()
        {
            XMLSignature signature = createSignature();


            //set policy
            signature.setPolicyIdentifier(OID_POLICY_P3, "Uzun Dönemli ve SİL Kontrollü Güvenli Elektronik İmza Politikası", "http://www.eimza.gov.tr/EimzaPolitikalari/XML_216792121157521.xml");

            //sign with key
            TestHelper.baseSignWithCardOrKey(signature);

            // Each upgrade builds on the form produced by the one before it, so this order has to
            // stay T, C, X1, XL.
            signature.upgradeToXAdES_T();
            signature.upgradeToXAdES_C();
            signature.upgradeToXAdES_X1();
            signature.upgradeToXAdES_XL();



            //set output
            TestHelper.writeSignatureToOutputFile(signature, XmlApiTestConstants.SIGNATURE_FILENAME_P3);

        }



        // profile-4
        [TestMethod]
        public virtual void createP4()
        {
            XMLSignature signature = createSignature();

            //set policy
            signature.setPolicyIdentifier(OID_POLICY_P4, "Uzun Dönemli ve ÇİSDuP Kontrollü Güvenli Elektronik İmza Politikası", "http://www.eimza.gov.tr/EimzaPolitikalari/XML_216792121157531.xml");

            //sign with key
            TestHelper.baseSignWithCardOrKey(signature);

            signature.upgradeToXAdES_T();
            signature.upgradeToXAdES_C();
            signature.upgradeToXAdES_X1();
            signature.upgradeToXAdES_XL();


            //set output
            TestHelper.writeSignatureToOutputFile(signature, XmlApiTestConstants.SIGNATURE_FILENAME_P4);

        }



        // LTA - A
        [TestMethod]
        public virtual void createA()
        {

            XMLSignature signature = createSignature();


            //sign with key
            TestHelper.baseSignWithCardOrKey(signature);

            signature.upgradeToXAdES_T();
            signature.upgradeToXAdES_C();
            signature.upgradeToXAdES_X1();
            signature.upgradeToXAdES_XL();
            // The archive upgrade comes last because the archive timestamp covers all the
            // validation data that the earlier upgrades added.
            signature.upgradeToXAdES_A();

            //climbing is completed by adding new archive time stamp element.

            //set output
            TestHelper.writeSignatureToOutputFile(signature, XmlApiTestConstants.SIGNATURE_FILENAME_A);
        }


        /// <summary>
        /// Puts a second archive timestamp on an A-level signature, as is done when an existing
        /// archive stamp needs renewing.
        /// </summary>
        [TestMethod]
        public virtual void createAAddA()
        {

            XMLSignature signature = createSignature();


            //sign with key
            TestHelper.baseSignWithCardOrKey(signature);

            signature.upgradeToXAdES_T();
            signature.upgradeToXAdES_C();
            signature.upgradeToXAdES_X1();
            signature.upgradeToXAdES_XL();
            signature.upgradeToXAdES_A();


            //Add archive timestamp to end of signature
            signature.addArchiveTimeStamp();

            //set output
            TestHelper.writeSignatureToOutputFile(signature, XmlApiTestConstants.SIGNATURE_FILENAME_AA);
        }


        //BEGIN Signature Verifications

        private void verifyFileInOutputFolder(String fileName)
        {
            String projectFolder = XmlApiTestConstants.TEST_PROJECT_FOLDER;
            
            String outputFolder = projectFolder + "/docs/samples/signatures/output/";

            // Verification uses the same context as signing, including the policy resolver, so
            // that the policy-based profiles can resolve their policy.
            XMLSignature signature = XMLSignature.parse(new FileDocument(new System.IO.FileInfo(outputFolder + fileName)), createContext());

            ValidationResult result = signature.verify();

            Console.Out.WriteLine(result.toXml());
            Assert.IsTrue(result.getType() == ValidationResultType.VALID, "Signature must be validated!");

        }


        /// <summary>
        /// These checks read files written by the create tests, so each create test must run first
        /// and reach the same output folder.
        /// </summary>
        [TestMethod]
        public virtual void verifySignatureP1()
        {
            verifyFileInOutputFolder(XmlApiTestConstants.SIGNATURE_FILENAME_P1);

        }

        [TestMethod]
        public virtual void verifySignatureP2()
        {
            verifyFileInOutputFolder(XmlApiTestConstants.SIGNATURE_FILENAME_P2);
        }

        [TestMethod]
        public virtual void verifySignatureP3()
        {
            verifyFileInOutputFolder(XmlApiTestConstants.SIGNATURE_FILENAME_P3);
        }

        [TestMethod]
        public virtual void verifySignatureP4()
        {

            verifyFileInOutputFolder(XmlApiTestConstants.SIGNATURE_FILENAME_P4);
        }

        [TestMethod]
        public virtual void verifySignatureA()
        {
            verifyFileInOutputFolder(XmlApiTestConstants.SIGNATURE_FILENAME_A);
        }

        [TestMethod]
        public virtual void verifySignatureAA()
        {

            verifyFileInOutputFolder(XmlApiTestConstants.SIGNATURE_FILENAME_AA);
        }
    }
}
