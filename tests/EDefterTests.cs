/*
 * Exercises the e-Defter SOAP client against a local EDefterServer that is started once for the
 * whole class. Start finds a free loopback port and gives it to the server, and Stop disposes the
 * server. Every test builds a fresh signed client through Client, which sets the static PIN and
 * environment on ImzalamaIslemleri. Client then attaches an X509 token from the card's first
 * signature certificate, together with a CustomSoapMessageSignature over that token. Tests send a
 * fixed attachment, query its status or fetch it back by the returned package id, and expect
 * faults for an unknown id and a wrong PIN.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web.Services.Protocols;
using EDefterService;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Microsoft.Web.Services3.Security.Tokens;
using tr.gov.tubitak.uekae.esya.api.asn.x509;
using tr.gov.tubitak.uekae.esya.api.common;
using tr.gov.tubitak.uekae.esya.api.common.util.bag;
using tr.gov.tubitak.uekae.esya.api.smartcard.pkcs11;
using ZenlaNia;

namespace Tests
{
    /// <summary>Signed calls to the replacement of the e-Defter service, begun behind the licence check.</summary>
    [TestClass]
    public class EDefterTests
    {
        static EDefterServer server;
        /// <summary>
        /// The fixed payload of every send; the receive test compares it byte for byte with what
        /// comes back.
        /// </summary>
        static readonly byte[] berat = Encoding.UTF8.GetBytes("<berat>onay</berat>");

        [ClassInitialize]
        public static void Start(TestContext context)
        {
            // Binding port 0 lets the operating system pick a free port, and stopping the listener
            // right after reading the number leaves that port open for the server to bind.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            server = new EDefterServer(port);
        }

        [ClassCleanup]
        public static void Stop()
        {
            server.Dispose();
        }

        /// <summary>The card's certificate, taken as SertifikaBul2 does after its licence lines.</summary>
        static X509Certificate2 CardCertificate()
        {
            // The pair carries slot 0 and card type AKIS; openSession takes the slot from the
            // first item.
            var card = new Pair<long, CardType>();
            card.setmObj1(0);
            card.setmObj2(CardType.AKIS);
            IBaseSmartCard smartCard = new P11SmartCard(card.getmObj2());
            smartCard.openSession(card.getmObj1());
            // Index 0 takes the first signature certificate the card reports.
            return new ECertificate(smartCard.getSignatureCertificates()[0]).asX509Certificate2();
        }

        /// <summary>A client built as GibConnectServiceBase.CreateClient does, pointed at the replacement.</summary>
        static EDefterWSService Client(string pin = "123456")
        {
            // These are static, so each call to Client replaces the values left by the previous
            // call.
            ImzalamaIslemleri.SmartCardPin = pin;
            ImzalamaIslemleri.TestOrCanli = "Test";
            var client = new EDefterWSService { Url = server.Url };
            // The same token object goes into Tokens and into the signature element built over it.
            var token = new X509SecurityToken(CardCertificate());
            client.RequestSoapContext.Security.Tokens.Add(token);
            client.RequestSoapContext.Security.Elements.Add(new CustomSoapMessageSignature(token));
            return client;
        }

        static string Send()
        {
            return Client().sendDocumentFile(new attachment { fileName = "berat.zip", binaryData = berat });
        }

        [TestMethod]
        public void SendDocumentFileReturnsANewPackageId()
        {
            string id = Send();
            Assert.IsFalse(string.IsNullOrEmpty(id));
            // A second send must get an id different from the first.
            Assert.AreNotEqual(id, Send());
        }

        [TestMethod]
        public void GetBatchStatusTellsOfTheSentPackage()
        {
            string id = Send();
            durum durum = Client().getBatchStatus(id);
            Assert.AreEqual(id, durum.paketKimligi);
            // A package that was just sent is expected to report status code 0, and its
            // description must mention the sent file name.
            Assert.AreEqual(0, durum.durumKodu);
            StringAssert.Contains(durum.durumAciklama, "berat.zip");
        }

        [TestMethod]
        public void ReceiveDocumentFileGivesBackTheSameBytesAndName()
        {
            attachment received = Client().receiveDocumentFile(Send());
            Assert.AreEqual("berat.zip", received.fileName);
            CollectionAssert.AreEqual(berat, received.binaryData);
        }

        [TestMethod]
        public void AnUnknownPackageIdGivesAFault()
        {
            // "PAKET-YOK" is never returned by Send, so the server must answer with a SOAP fault,
            // which the client raises as SoapException.
            Assert.ThrowsException<SoapException>(() => Client().getBatchStatus("PAKET-YOK"));
            Assert.ThrowsException<SoapException>(() => Client().receiveDocumentFile("PAKET-YOK"));
        }

        [TestMethod]
        public void TheCardRefusesAWrongPin()
        {
            // The wrong PIN "000000" must make the card library throw ESYAException with "PIN" in
            // its message.
            var e = Assert.ThrowsException<ESYAException>(() => Client(pin: "000000").sendDocumentFile(new attachment { fileName = "a.zip", binaryData = berat }));
            StringAssert.Contains(e.Message, "PIN");
        }
    }
}
