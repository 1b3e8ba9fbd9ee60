/*
 * Calls the static EDefterClient and ImzalamaIslemleri members directly. Args builds the
 * eleven-item positional array that ParametreleriAta takes, and because EDefterClient's parsed
 * values are static, each test sets them again before use. The first test writes a licence file
 * that cannot be verified, then checks the result file each operation writes. Others check number
 * parsing, certificate selection and the mapping of seal types to card types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using tr.gov.tubitak.uekae.esya.api.smartcard.pkcs11;
using TelroNex;
using ZenlaNia;

namespace Tests
{
    [TestClass]
    public class TelroNexTests
    {
        static string[] Args(string islem, string dosya, string sonuc, string lisans, string muhur = "1", string slot = "0", string nitelikli = "0")
        {
            // Positions hold operation, PIN, environment, result path, input file or package id,
            // temp folder, licence path, seal type, reader name, slot and qualified flag.
            return new[] { islem, "123456", "Test", sonuc, dosya, Path.GetTempPath(), lisans, muhur, SmartOp.READER_NAME, slot, nitelikli };
        }

        [TestMethod]
        public void EachOperationStopsAtTheLicenceAndWritesItsResultFile()
        {
            // A fresh folder under the temp path keeps these files apart from other runs.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            string lisans = Path.Combine(dir, "lisans.xml");
            File.WriteAllText(lisans, "<license/>");
            string berat = Path.Combine(dir, "berat.xml");
            File.WriteAllText(berat, "<berat/>");

            string sonuc = Path.Combine(dir, "gonder.txt");
            EDefterClient.ParametreleriAta(Args("BeratGonder", berat, sonuc, lisans));
            EDefterClient.Berat_Gonder();
            // Berat_Gonder writes "Açıklama" with its message on the next line, while the other
            // two operations write "Aciklama:" followed by the message on the same line.
            StringAssert.StartsWith(File.ReadAllText(sonuc), "Sonuc:0" + Environment.NewLine + "Açıklama:" + Environment.NewLine + "Lisans doğrulanamadı");

            sonuc = Path.Combine(dir, "al.txt");
            EDefterClient.ParametreleriAta(Args("OnayliBeratAl", "PAKET-1", sonuc, lisans));
            EDefterClient.Onayli_BeratAl();
            string[] lines = File.ReadAllLines(sonuc);
            CollectionAssert.AreEqual(new[] { "Sonuc:0", "DosyaAdi:" }, new[] { lines[0], lines[2] });
            StringAssert.StartsWith(lines[1], "Aciklama:Lisans doğrulanamadı");

            sonuc = Path.Combine(dir, "durum.txt");
            EDefterClient.ParametreleriAta(Args("BeratDurumSorgula", "PAKET-1", sonuc, lisans));
            EDefterClient.Berat_DurumSorgula();
            lines = File.ReadAllLines(sonuc);
            CollectionAssert.AreEqual(new[] { "Sonuc:0", "DurumKodu:", "PaketKimligi:" }, new[] { lines[0], lines[2], lines[3] });
            StringAssert.StartsWith(lines[1], "Aciklama:Lisans doğrulanamadı");
        }

        [TestMethod]
        public void ParametreleriAtaFallsBackOnUnreadableNumbers()
        {
            // "x" and "y" are not numbers, so seal type falls back to 1 and slot to 0, and "yes"
            // gives false.
            EDefterClient.ParametreleriAta(Args("BeratGonder", "a", "b", "c", "x", "y", "yes"));
            Assert.AreEqual(1, EDefterClient.MaliMuhurTipi);
            Assert.AreEqual(0L, EDefterClient.Slot);
            Assert.IsFalse(EDefterClient.Nitelikli);

            EDefterClient.ParametreleriAta(Args("BeratGonder", "a", "b", "c", "13", "4", "1"));
            Assert.AreEqual(13, EDefterClient.MaliMuhurTipi);
            Assert.AreEqual(4L, EDefterClient.Slot);
            Assert.IsTrue(EDefterClient.Nitelikli);

            // With "2" the flag is false too, so of the values tried only "1" turns it on.
            EDefterClient.ParametreleriAta(Args("BeratGonder", "a", "b", "c", nitelikli: "2"));
            Assert.IsFalse(EDefterClient.Nitelikli);

            // A two-item array throws IndexOutOfRangeException, because the arguments are read by
            // position.
            Assert.ThrowsException<IndexOutOfRangeException>(() => EDefterClient.ParametreleriAta(new[] { "BeratGonder", "123456" }));
        }

        [TestMethod]
        public void SelectCertificateTakesTheFirstOfSeveral()
        {
            byte[] first = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "other.cer"));
            byte[] second = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "softcard.cer"));
            // With both flags false and two certificates, the first one's encoding is expected
            // back.
            CollectionAssert.AreEqual(first, ImzalamaIslemleri.selectCertificate(false, false, new List<byte[]> { first, second }).getEncoded());
        }

        [TestMethod]
        public void MaliMuhurTipiToCardTypeMapsEachSealType()
        {
            // Enum values 1 to 14 map in this order, so inserting an enum member shifts every
            // later expectation.
            CardType[] expected = { CardType.AKIS, CardType.AKIS_KK, CardType.CARDOS, CardType.ALADDIN, CardType.DATAKEY, CardType.GEMPLUS, CardType.KEYCORP,
                CardType.NCIPHER, CardType.SAFESIGN, CardType.SEFIROT, CardType.AEPKEYPER, CardType.UTIMACO, CardType.TKART, CardType.NETID };
            for (int i = 0; i < expected.Length; i++)
                Assert.AreEqual(expected[i], ImzalamaIslemleri.MaliMuhurTipiToCardType((ImzalamaIslemleri.TMaliMuhurTipi)(i + 1)));
            // ThrowsException needs the exact type, so a subclass of Exception thrown for mmtNone
            // would fail this test.
            Assert.ThrowsException<Exception>(() => ImzalamaIslemleri.MaliMuhurTipiToCardType(ImzalamaIslemleri.TMaliMuhurTipi.mmtNone));
        }
    }
}
