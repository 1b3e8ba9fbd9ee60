using System;
using System.IO;
using tr.gov.tubitak.uekae.esya.api.common.util;
using tr.gov.tubitak.uekae.esya.api.xmlsignature;
using tr.gov.tubitak.uekae.esya.api.xmlsignature.resolver;

namespace ma3api_xmlsignature_test.docs.samples.src.xmlsig.samples
{
    public static class TestHelper
    {
        /// <summary>Hands the licence file that the user puts at docs/config/license.xml to the licence
        /// check. None is shipped, and the check refuses any licence, so the samples stop here.</summary>
        public static void loadLicense()
        {
            using (FileStream license = new FileStream(XmlApiTestConstants.TEST_PROJECT_FOLDER + "/docs/config/license.xml", FileMode.Open, FileAccess.Read))
            {
                LicenseUtil.setLicenseXml(license);
            }
        }

        /// <summary>Signs with the card's certificate and key.</summary>
        public static void baseSignWithCardOrKey(XMLSignature signature)
        {
            KeyOrSmartCardSignManager manager = KeyOrSmartCardSignManager.Instance;
            signature.sign(manager.getSigner(manager.getSigningCertificate()));
        }

        /// <summary>Writes the signature to docs/samples/signatures/output/, made when missing.</summary>
        public static void writeSignatureToOutputFile(XMLSignature signature, String fileName)
        {
            String outputFolder = XmlApiTestConstants.TEST_PROJECT_FOLDER + "/docs/samples/signatures/output/";
            Directory.CreateDirectory(outputFolder);
            using (FileStream output = new FileStream(outputFolder + fileName, FileMode.Create))
            {
                signature.write(output);
            }
        }

        /// <summary>Resolves the three policy URLs that TestProfiles names to the policy documents in
        /// docs/config/policies/, named as in their URLs.</summary>
        public static IResolver getPolicyResolver()
        {
            UriToFileResolver resolver = new UriToFileResolver();
            foreach (String name in new[] { "XML_216792121157511.xml", "XML_216792121157521.xml", "XML_216792121157531.xml" })
                resolver.register("http://www.eimza.gov.tr/EimzaPolitikalari/" + name, XmlApiTestConstants.TEST_PROJECT_FOLDER + "/docs/config/policies/" + name);
            return resolver;
        }
    }
}
