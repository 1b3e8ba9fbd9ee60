/*
 * Smart-card signing helpers whose inputs live in static properties shared by every caller in the
 * process, such as the PIN, the test or live choice and the license file path. SertifikaBul2 loads
 * the license, opens a PKCS#11 session on the configured slot and returns a card certificate as an
 * X509Certificate2 for SOAP security. SmartCardImzaSertifikasi and selectCertificate pick the
 * signing certificate for CMS work. ImzasizVeriImzala builds a BES CMS structure around raw bytes,
 * while Imzala returns a bare signature; both need SmartCardPin set first.
 */
using Microsoft.Web.Services3;
using Microsoft.Web.Services3.Messaging;
using Microsoft.Web.Services3.Security;
using Microsoft.Web.Services3.Security.Tokens;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web.Services;
using System.Web.Services.Protocols;
using tr.gov.tubitak.uekae.esya.api.asn.x509;
using tr.gov.tubitak.uekae.esya.api.cades.example.testconstants;
using tr.gov.tubitak.uekae.esya.api.cmssignature;
using tr.gov.tubitak.uekae.esya.api.cmssignature.attribute;
using tr.gov.tubitak.uekae.esya.api.cmssignature.example.util;
using tr.gov.tubitak.uekae.esya.api.cmssignature.signature;
using tr.gov.tubitak.uekae.esya.api.cmssignature.validation;
using tr.gov.tubitak.uekae.esya.api.common;
using tr.gov.tubitak.uekae.esya.api.common.util;
using tr.gov.tubitak.uekae.esya.api.common.util.bag;
using tr.gov.tubitak.uekae.esya.api.smartcard.pkcs11;
using X509Certificate2 = System.Security.Cryptography.X509Certificates.X509Certificate2;

namespace ZenlaNia
{
    internal static class ImzalamaIslemleri
    {
        /// <summary>
        /// Passed to getSigner by Imzala, ImzasizVeriImzala and ImzaSertifikasi, so it must be set
        /// before any of them runs.
        /// </summary>
        internal static string SmartCardPin { get; set; }
        internal static string ImzalanacakVeri { get; set; }
        internal static string ImzalananVeri { get; set; }
        internal static string GonderilecekDosyaAdi { get; set; }
        internal static string GonderilecekDosyaTamYoluveAdi { get; set; }
        
        internal static string AlinacakDosyaId { get; set; }
        internal static string AlinacakDosyaninYeri { get; set; }
        
        /// <summary>
        /// Read by the EDefterWSService constructor. Only the exact, case-sensitive string "Test"
        /// selects the test endpoint; any other value, null included, selects the live one.
        /// </summary>
        internal static string TestOrCanli { get; set; }

        /// <summary>
        /// Always uses the first listed terminal, so the indexing fails when none is attached. The
        /// result is the raw signature bytes from the manager's signer, with no CMS wrapper around
        /// them.
        /// </summary>
        internal static byte[] Imzala(byte[] data)
        {

            //To open a connection to our smart card we use P11SmartCard object
            var terminal =
                SmartOp.getSlotAndCardType(SmartOp.getCardTerminals()[0]);
            var card = new P11SmartCard(terminal.getmObj2());

            //Retrieve signature certificate from card. Based on your application you might want to get 
            //signature or encryption certificate from smart card

            ECertificate signingCertificate = SmartCardManager.getInstance().getSignatureCertificate(false, false);

            //Now that we have our signature certificate we can get our signer to 
            //start signing process
            return SmartCardManager.getInstance().getSigner(SmartCardPin, signingCertificate).sign(data);

        }

        /// <summary>
        /// Wraps veri as the content of a BES signed-data structure and returns its encoded bytes.
        /// The signing certificate is the one chosen by SmartCardImzaSertifikasi, and certificate
        /// validation before signing is switched off.
        /// </summary>
        internal static byte[] ImzasizVeriImzala(byte[] veri)
        {
            var signedData = new BaseSignedData();

            ISignable signableByteArray = new SignableByteArray(veri);
            signedData.addContent(signableByteArray);

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters[EParameters.P_VALIDATE_CERTIFICATE_BEFORE_SIGNING] = false;
            parameters[EParameters.P_CERT_VALIDATION_POLICY]=TestConstants.getPolicy();

            ECertificate signingCertificate = SmartCardImzaSertifikasi();

            //To sign with our smart card we need a signer instance from Smart card manager

            var signer = SmartCardManager.getInstance().getSigner(SmartCardPin, signingCertificate);

            // A CertificateValidationException is only written to the console and is not rethrown,
            // so the code goes on to log out and encode. Any other exception leaves before the
            // logout.
            try
            {
                signedData.addSigner(ESignatureType.TYPE_BES, signingCertificate, signer, null, parameters);
            }catch(CertificateValidationException cve)
            {
                Console.WriteLine(cve.getCertStatusInfo().getDetailedMessage());
            }
            SmartCardManager.getInstance().logout();

            return signedData.getEncoded();
        }

        /// <summary>
        /// Returns the signature certificate the manager finds on the card. A signer is requested
        /// with SmartCardPin, and the session is logged out before returning.
        /// </summary>
        internal static ECertificate ImzaSertifikasi()
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters[EParameters.P_VALIDATE_CERTIFICATE_BEFORE_SIGNING] = false;
            parameters[EParameters.P_CERT_VALIDATION_POLICY]=TestConstants.getPolicy();
            ECertificate signingCertificate = SmartCardManager.getInstance().getSignatureCertificate(false, false);

            //To sign with our smart card we need a signer instance from Smart card manager

            var signer = SmartCardManager.getInstance().getSigner(SmartCardPin, signingCertificate);

            SmartCardManager.getInstance().logout();

            return signingCertificate;
        }

        /// <summary>
        /// Opens a session on the first terminal's slot and lets selectCertificate choose among its
        /// signature certificates with no qualified filter. A single certificate is returned as is,
        /// several give the first, and an empty list throws there.
        /// </summary>
        internal static ECertificate SmartCardImzaSertifikasi()
        {
            ECertificate signingCertificate=null;

            String cardTerminal = SmartOp.getCardTerminals()[0];

            if (cardTerminal != null)
            {
                Pair<long, CardType> card = SmartOp.getSlotAndCardType(cardTerminal);
                IBaseSmartCard smartCard = new P11SmartCard(card.getmObj2());
                smartCard.openSession(card.getmObj1());

                signingCertificate = selectCertificate(false, false, smartCard.getSignatureCertificates());
            }

            return signingCertificate;
        }

        internal static X509Certificate2 SmartCardX509Certificate2()
        {
            return SertifikaBul2(true, "SIGN");
        }

        /// <summary>
        /// Kartta bulunan sertifikalar arasindan bir tanesini secer
        /// </summary>
        /// <param name="checkIsQualified"></param>
        /// <param name="checkBeingNonQualified"></param>
        /// <param name="aCerts"></param>
        /// <returns></returns>
        internal static ECertificate selectCertificate(bool checkIsQualified, bool checkBeingNonQualified, List<byte[]> aCerts)
        {
            if (aCerts != null &&
                aCerts.Count == 0) {
                throw new Exception("Kartta sertifika bulunmuyor");
            }

            if (checkIsQualified && checkBeingNonQualified) {
                throw new Exception("Bir sertifika ya nitelikli sertifikadir, ya niteliksiz sertifikadir. Hem nitelikli hem niteliksiz olamaz");
            }

            List<ECertificate> certs = new List<ECertificate>();

            //parse asn1 bytecode to ECertificate
            foreach (byte[] certBytes in aCerts) {
                ECertificate cert = new ECertificate(certBytes);

                if (checkIsQualified) {
                    if (cert.isQualifiedCertificate()) {
                        certs.Add(cert);
                    }
                } else if (checkBeingNonQualified) {
                    if (!cert.isQualifiedCertificate()) {
                        certs.Add(cert);
                    }
                } else {
                    certs.Add(cert);
                }
            }

            ECertificate selectedCert = null;

            // Null is returned only when neither flag is set. With a flag set, the empty result
            // becomes an exception naming the missing kind.
            if (certs.Count == 0) {
                if (checkIsQualified) {
                    throw new Exception("Kartta nitelikli sertifika bulunmuyor");
                } else if (checkBeingNonQualified) {
                    throw new Exception("Kartta niteliksiz sertifika bulunmuyor");
                }

                return null;

            } else if (certs.Count == 1) {
                selectedCert = certs[0];
            } else {
                string[] certNameArray = new string[certs.Count];

                for (int i = 0; i < certs.Count; i++) {
                    certNameArray[i] = certs[i].getSubject().getCommonNameAttribute();
                }

                // When more than one certificate matches, the first is returned. The name list
                // above is built but never used.
                int select = 0;

                return select >= 0 ?
                    certs[select] :
                    null;

            }
            return selectedCert;
        }

        /// <summary>
        /// Maps each TMaliMuhurTipi member except mmtNone onto the CardType of the same name.
        /// mmtNone (value 0) and any integer outside the enum reach default and throw.
        /// </summary>
        internal static CardType MaliMuhurTipiToCardType(ImzalamaIslemleri.TMaliMuhurTipi AMaliMuhurTipi)
        {
            switch (AMaliMuhurTipi) {
                case ImzalamaIslemleri.TMaliMuhurTipi.mmtAkis: return CardType.AKIS;
                case ImzalamaIslemleri.TMaliMuhurTipi.mmtAkisKK: return CardType.AKIS_KK;
                case ImzalamaIslemleri.TMaliMuhurTipi.mmtCardos: return CardType.CARDOS;
                case ImzalamaIslemleri.TMaliMuhurTipi.mmtAladdin: return CardType.ALADDIN;
                case ImzalamaIslemleri.TMaliMuhurTipi.mmtDatakey: return CardType.DATAKEY;
                case ImzalamaIslemleri.TMaliMuhurTipi.mmtGemplus: return CardType.GEMPLUS;
                case ImzalamaIslemleri.TMaliMuhurTipi.mmtKeycorp: return CardType.KEYCORP;
                case ImzalamaIslemleri.TMaliMuhurTipi.mmtNCipher: return CardType.NCIPHER;
                case ImzalamaIslemleri.TMaliMuhurTipi.mmtSafesign: return CardType.SAFESIGN;
                case ImzalamaIslemleri.TMaliMuhurTipi.mmtSefirot: return CardType.SEFIROT;
                case ImzalamaIslemleri.TMaliMuhurTipi.mmtAepkeyper: return CardType.AEPKEYPER;
                case ImzalamaIslemleri.TMaliMuhurTipi.mmtUtimaco: return CardType.UTIMACO;
                case ImzalamaIslemleri.TMaliMuhurTipi.mmtTKart: return CardType.TKART;
                case ImzalamaIslemleri.TMaliMuhurTipi.mmtNetId: return CardType.NETID;
                default:
                    {
                        throw new Exception("Beklenmeyen mali mühür tipi: " + AMaliMuhurTipi.ToString());
                    }
            }
        }

        /// <summary>
        /// Loads the license XML from LisansDosyasiAdi on every call before touching the card, then
        /// reads the terminal, slot and qualified flag from TelroNex.EDefterClient. sertifikaTipi
        /// must be "ENC" or "SIGN"; anything else throws after the session is already open.
        /// </summary>
        internal static X509Certificate2 SertifikaBul2(bool karttanOku, string sertifikaTipi)
        {
            byte[] nSonuc = System.IO.File.ReadAllBytes(LisansDosyasiAdi);

            System.IO.Stream lisans=new System.IO.MemoryStream(nSonuc);
            LicenseUtil.setLicenseXml(lisans);

            X509Certificate2 mCertificate = null;

            String lCardTerminal = TelroNex.EDefterClient.Terminal;
            long lCardSlot = TelroNex.EDefterClient.Slot;
            bool lQCertificateFlag = TelroNex.EDefterClient.Nitelikli;

            // The card is read only when a terminal name is set or the slot is non-negative. For
            // example, an empty name with slot -1 skips the card and returns null.
            if (lCardTerminal.Length > 0 || lCardSlot >= 0) {
                Pair<long, CardType> card;

                IBaseSmartCard smartCard;

                // In the qualified case, the slot and card type are looked up from the terminal
                // name. Otherwise the configured slot is used as is and the card type comes from
                // MaliMuhurTipi, so a terminal name alone is not enough.
                if (lQCertificateFlag)//if qualified
                {
                    card = SmartOp.getSlotAndCardType(lCardTerminal);
                    smartCard = new P11SmartCard(card.getmObj2());
                    smartCard.openSession(card.getmObj1());
                } else {
                    CardType lCardType = MaliMuhurTipiToCardType((ImzalamaIslemleri.TMaliMuhurTipi)TelroNex.EDefterClient.MaliMuhurTipi);
                    card = new Pair<long, CardType>();
                    card.setmObj1(lCardSlot);
                    card.setmObj2(lCardType);
                    smartCard = new P11SmartCard(card.getmObj2());
                    smartCard.openSession(card.getmObj1());
                }

                List<byte[]> certs = null;
                switch (sertifikaTipi) {
                    case "ENC": certs = smartCard.getEncryptionCertificates(); break;
                    case "SIGN": certs = smartCard.getSignatureCertificates(); break;
                    default: throw new Exception("Sertifika tipi bilinmiyor: " + sertifikaTipi);
                }

                // Each pass overwrites mCertificate, so the result is the last certificate the
                // card lists for the type, or null if it lists none.
                foreach (byte[] certbytes in certs) {
                    mCertificate = new ECertificate(certbytes).asX509Certificate2();
                }
            }

            return mCertificate;
        }

        /// <summary>
        /// Values are cast from TelroNex.EDefterClient.MaliMuhurTipi, so their order must match the
        /// integers stored there.
        /// </summary>
        internal enum TMaliMuhurTipi
        {
            /// <summary>
            /// Value 0. MaliMuhurTipiToCardType has no case for it and throws.
            /// </summary>
            mmtNone,
            mmtAkis,
            mmtAkisKK,
            mmtCardos,
            mmtAladdin,
            mmtDatakey,
            mmtGemplus,
            mmtKeycorp,
            mmtNCipher,
            mmtSafesign,
            mmtSefirot,
            mmtAepkeyper,
            mmtUtimaco,
            mmtTKart,
            mmtNetId
        }

        /// <summary>
        /// SertifikaBul2 reads this path with File.ReadAllBytes, and so does every CreateClient
        /// call. It must name a readable license file before then, or the read throws.
        /// </summary>
        public static string LisansDosyasiAdi { get; set; }
    }
}
