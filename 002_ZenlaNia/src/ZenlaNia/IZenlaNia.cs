/*
 * Defines a COM-visible result type and interface, and builds signed SOAP clients for the ledger
 * service. CreateClient makes a fresh client and attaches an X.509 token taken from the card
 * certificate, plus a signature element that uses that same token. LedgerConnectService wraps the
 * three service calls, each on its own client that is disposed when the call returns or throws.
 */
using Microsoft.Web.Services3;
using Microsoft.Web.Services3.Messaging;
using Microsoft.Web.Services3.Security;
using Microsoft.Web.Services3.Security.Tokens;
using System;
using System.Web.Services;
using X509Certificate2 = System.Security.Cryptography.X509Certificates.X509Certificate2;


namespace ZenlaNia
{
    [System.Runtime.InteropServices.Guid("9A41FA9C-A715-45BE-AC7F-D38DBF755878")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public interface IImzalamaSonuc
    {
        int Sonuc { get; set; }
        string Kod { get; set; }
        string Aciklama { get; set; }

        byte[] attachmentData { get; set; }
        string fileName { get; set; }
        string paketKimligi { get; set; }

    }

    public class ImzalamaSonuc : IImzalamaSonuc
    {
        public int Sonuc { get; set; }
        public string Kod { get; set; }
        public string Aciklama { get; set; }
        public byte[] attachmentData { get; set; }
        public string fileName { get; set; }
        public string paketKimligi { get; set; }
  }

    [System.Runtime.InteropServices.Guid("94B76D36-3562-4166-A576-0301F52C5192")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public interface IZenlaNia
    {
        ImzalamaSonuc BeratGonder(string smardCardPin, string gonderilecekDosyaAdi, string TestOrCanli, string sonucDosyaAdi, string LisansDosyaAdi);
        ImzalamaSonuc OnayliBeratAl(string smardCardPin, string alinacakDosyaId, string TestOrCanli, string kaydedilecekYol, string sonucDosyaAdi, string LisansDosyaAdi);
        ImzalamaSonuc BeratDurumSorgula(string smardCardPin, string alinacakDosyaId, string TestOrCanli, string sonucDosyaAdi, string LisansDosyaAdi);
    }

    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("42B3FE11-8661-4530-8689-023FDC5C6CB3")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public abstract class GibConnectServiceBase<T> where T : WebServicesClientProtocol, new()
    {
        /// <summary>
        /// The certificate comes from ImzalamaIslemleri.SmartCardX509Certificate2, which reloads
        /// the license from LisansDosyasiAdi and the card settings from TelroNex.EDefterClient, so
        /// those must be set before any call here. The token goes into the tokens list and is also
        /// handed to CustomSoapMessageSignature, so the outgoing request is signed with the
        /// certificate it carries.
        /// </summary>
        protected T CreateClient()
        {
            T client = new T();
            X509Certificate2 x509cert = ImzalamaIslemleri.SmartCardX509Certificate2();
            X509SecurityToken token = new X509SecurityToken(x509cert);
            client.RequestSoapContext.Security.Tokens.Add(token);
            
            CustomSoapMessageSignature signature = new CustomSoapMessageSignature(token);

            client.RequestSoapContext.Security.Elements.Add(signature);
            return client;
        }
    }

    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.Guid("783DC298-D683-41B9-BE64-086FFB06F5CB")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class LedgerConnectService : GibConnectServiceBase<EDefterWSService>
    {
        /// <summary>
        /// The client is built inside the call, so the card is read and the request signed anew for
        /// every query. ImzalamaIslemleri.TestOrCanli is read in the client constructor at that
        /// moment and picks the test or live endpoint.
        /// </summary>
        public durum GetBatchStatus(string packageId)
        {
            using (var client = CreateClient())
            {
                return client.getBatchStatus(packageId);
            }
        }

        public string SendDocumentFile(attachment attachment)
        {
            using (var client = CreateClient())
            {
                return client.sendDocumentFile(attachment);
            }
        }

        public attachment ReceiveDocumentFile(string packageId)
        {
            using (var client = CreateClient())
            {
                return client.receiveDocumentFile(packageId);
            }
        }
    }
}
