// Stand-in for the e-signature API's smart-card part: a software card instead of a PKCS#11 device.
// One reader (SmartOp.READER_NAME) holds one card of type CARD_TYPE at slot CARD_SLOT. Its signing
// certificate is card/softcard.cer and its key is in card/softcard.p12, whose password is the PIN.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using tr.gov.tubitak.uekae.esya.api.asn.x509;
using tr.gov.tubitak.uekae.esya.api.common;
using tr.gov.tubitak.uekae.esya.api.common.crypto;
using tr.gov.tubitak.uekae.esya.api.common.util.bag;
using tr.gov.tubitak.uekae.esya.api.smartcard.pkcs11;

namespace tr.gov.tubitak.uekae.esya.api.common
{
    public class ESYAException : Exception
    {
        public ESYAException(string message) : base(message) { }
        public ESYAException(string message, Exception inner) : base(message, inner) { }
    }
}

namespace tr.gov.tubitak.uekae.esya.api.common.util
{
    /// <summary>The licence check. This stand-in holds no issuer's key, so it refuses every licence.</summary>
    public static class LicenseUtil
    {
        public static void setLicenseXml(Stream licenseXml)
        {
            int length = new StreamReader(licenseXml).ReadToEnd().Length;
            throw new ESYAException("Lisans doğrulanamadı (" + length + " karakter): e-imza kütüphanesinin yerine geçen bu sürüm hiçbir lisansı doğrulayamaz.");
        }
    }
}

namespace tr.gov.tubitak.uekae.esya.api.common.util.bag
{
    public class Pair<A, B>
    {
        private A mObj1;
        private B mObj2;

        public Pair() { }
        public Pair(A obj1, B obj2) { mObj1 = obj1; mObj2 = obj2; }
        public A getmObj1() { return mObj1; }
        public B getmObj2() { return mObj2; }
        public void setmObj1(A obj1) { mObj1 = obj1; }
        public void setmObj2(B obj2) { mObj2 = obj2; }
    }
}

namespace tr.gov.tubitak.uekae.esya.api.common.crypto
{
    public interface BaseSigner
    {
        byte[] sign(byte[] data);
    }
}

namespace tr.gov.tubitak.uekae.esya.api.smartcard.pkcs11
{
    public enum CardType { AKIS, AKIS_KK, CARDOS, ALADDIN, DATAKEY, GEMPLUS, KEYCORP, NCIPHER, SAFESIGN, SEFIROT, AEPKEYPER, UTIMACO, TKART, NETID }

    public interface IBaseSmartCard
    {
        void openSession(long slot);
        List<byte[]> getSignatureCertificates();
        List<byte[]> getEncryptionCertificates();
    }

    public static class SmartOp
    {
        public const string READER_NAME = "Software Card Reader 0";
        public const long CARD_SLOT = 0;
        public const CardType CARD_TYPE = CardType.AKIS;

        internal static string CardFile(string name)
        {
            return Path.Combine(Path.GetDirectoryName(typeof(SmartOp).Assembly.Location), name);
        }

        public static string[] getCardTerminals()
        {
            // Always the one software reader; the library lists the card readers attached to the
            // system.
            return new[] { READER_NAME };
        }

        public static Pair<long, CardType> getSlotAndCardType(string terminal)
        {
            if (terminal != READER_NAME)
                throw new ESYAException("Kart okuyucu bulunamadı: " + terminal);
            // The slot and card type are fixed here; the library finds them from the card that
            // sits in the reader.
            return new Pair<long, CardType>(CARD_SLOT, CARD_TYPE);
        }
    }

    public class P11SmartCard : IBaseSmartCard
    {
        private readonly CardType cardType;
        private bool opened;

        public P11SmartCard(CardType cardType) { this.cardType = cardType; }

        public void openSession(long slot)
        {
            if (slot != SmartOp.CARD_SLOT || cardType != SmartOp.CARD_TYPE)
                throw new ESYAException("Slot " + slot + " içinde " + cardType + " tipinde kart yok");
            opened = true;
        }

        public List<byte[]> getSignatureCertificates()
        {
            if (!opened) throw new ESYAException("Kart oturumu açık değil");
            // Always the single certificate in softcard.cer, read from disk. The library returns
            // every signing certificate found on the card.
            return new List<byte[]> { File.ReadAllBytes(SmartOp.CardFile("softcard.cer")) };
        }

        public List<byte[]> getEncryptionCertificates()
        {
            if (!opened) throw new ESYAException("Kart oturumu açık değil");
            // Always empty here; the library reads the encryption certificates held on the card.
            return new List<byte[]>();
        }
    }
}

namespace tr.gov.tubitak.uekae.esya.api.cmssignature.example.util
{
    /// <summary>The card in the one reader. getSigner logs in with the PIN; logout ends that login.</summary>
    public class SmartCardManager
    {
        private static readonly SmartCardManager instance = new SmartCardManager();
        private RSA sessionKey;

        public static SmartCardManager getInstance() { return instance; }

        public ECertificate getSignatureCertificate(bool checkIsQualified, bool checkBeingNonQualified)
        {
            Pair<long, CardType> slot = SmartOp.getSlotAndCardType(SmartOp.getCardTerminals()[0]);
            P11SmartCard card = new P11SmartCard(slot.getmObj2());
            card.openSession(slot.getmObj1());
            ECertificate cert = new ECertificate(card.getSignatureCertificates()[0]);
            if (checkIsQualified && !cert.isQualifiedCertificate())
                throw new ESYAException("Kartta nitelikli sertifika bulunmuyor");
            if (checkBeingNonQualified && cert.isQualifiedCertificate())
                throw new ESYAException("Kartta niteliksiz sertifika bulunmuyor");
            return cert;
        }

        public BaseSigner getSigner(string pin, ECertificate cert)
        {
            X509Certificate2 key;
            try
            {
                key = new X509Certificate2(SmartOp.CardFile("softcard.p12"), pin, X509KeyStorageFlags.Exportable);
            }
            catch (CryptographicException e)
            {
                throw new ESYAException("PIN hatalı, kart girişi reddedildi", e);
            }
            if (!key.RawData.SequenceEqual(cert.getEncoded()))
                throw new ESYAException("Sertifika bu kartta değil: " + cert.getSubject().getCommonNameAttribute());
            sessionKey = key.GetRSAPrivateKey();
            return new CardSigner(this, sessionKey);
        }

        public void logout() { sessionKey = null; }

        private class CardSigner : BaseSigner
        {
            private readonly SmartCardManager manager;
            private readonly RSA key;

            public CardSigner(SmartCardManager manager, RSA key) { this.manager = manager; this.key = key; }

            public byte[] sign(byte[] data)
            {
                if (manager.sessionKey != key) throw new ESYAException("Kart oturumu kapalı");
                // Signs in software with this process's key, always SHA-256 with PKCS#1 v1.5. With
                // the library, the card itself makes the signature with its private key.
                return key.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
        }
    }
}
