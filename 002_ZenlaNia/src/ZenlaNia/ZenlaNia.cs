/*
 * Implements three calls to the e-ledger web service: upload a file, download an approved file,
 * and query a batch status. Each method first copies its inputs into static ImzalamaIslemleri
 * properties, which stay set after the call. It then calls a new LedgerConnectService and records
 * the outcome in an ImzalamaSonuc, with Sonuc 1 for success and 0 for failure. Exceptions from the
 * call become the Aciklama text. Every method then overwrites sonucDosyaAdi with "Key:value" lines
 * and returns the same object.
 */
using System;
using System.IO;
using System.Text;
using tr.gov.tubitak.uekae.esya.api.cmssignature.example.util;

namespace ZenlaNia
{
    public class ZenlaNia : IZenlaNia
    {
        public ImzalamaSonuc BeratGonder(string smardCardPin, string gonderilecekDosyaAdi, string TestOrCanli, string sonucDosyaAdi, string LisansDosyasiAdi)
        {
            ImzalamaIslemleri.SmartCardPin = smardCardPin;
            ImzalamaIslemleri.GonderilecekDosyaTamYoluveAdi = gonderilecekDosyaAdi;
            // The upload name is the local name with its extension replaced by .zip, so
            // "C:\\data\\defter.xml" is sent as "defter.zip" whatever the file's real extension.
            ImzalamaIslemleri.GonderilecekDosyaAdi = System.IO.Path.GetFileNameWithoutExtension(gonderilecekDosyaAdi) + ".zip";
            ImzalamaIslemleri.TestOrCanli = TestOrCanli;
            ImzalamaIslemleri.LisansDosyasiAdi = LisansDosyasiAdi;
            ImzalamaSonuc imzalamaSonuc = new ImzalamaSonuc();
            string spLog = string.Empty;

            // The outer try catches failures while creating the service proxy. The inner one
            // separates SOAP faults, WCF FaultException and all other errors, including a failed
            // file read.
            try
            {
                LedgerConnectService ledgerWS = new LedgerConnectService();
                try
                {
                    // spLog is assigned only when the call returns, so on any failure it is still
                    // empty and Aciklama starts with a blank line.
                    spLog = ledgerWS.SendDocumentFile(new attachment { binaryData = File.ReadAllBytes(ImzalamaIslemleri.GonderilecekDosyaTamYoluveAdi), fileName = ImzalamaIslemleri.GonderilecekDosyaAdi });
                    imzalamaSonuc.Sonuc = 1;
                    // A null or empty reply is replaced with a fixed acceptance message; any other
                    // reply is stored unchanged.
                    imzalamaSonuc.Aciklama = string.IsNullOrEmpty(spLog) ? "Dosya işleme alınmıştır" : spLog;
                }
                catch (System.Web.Services.Protocols.SoapException ex)
                {
                    imzalamaSonuc.Sonuc = 0;
                    imzalamaSonuc.Aciklama = spLog + Environment.NewLine + ex.Message;
                }
                catch (System.ServiceModel.FaultException exe)
                {
                    // Collects the fault code, Data, message, reason and full ToString. The ?.
                    // operators keep a null Code or Reason from throwing while the text is built.
                    StringBuilder sbr = new StringBuilder();
                    sbr.AppendLine("FaultException catched:");
                    sbr.AppendLine("FaultException fault code:" + exe.Code?.ToString());
                    sbr.AppendLine("FaultException fault details:" + exe.Data?.ToString());
                    sbr.AppendLine("FaultException fault message:" + exe.Message);
                    sbr.AppendLine("FaultException fault reason:" + exe.Reason?.ToString());
                    sbr.AppendLine("FaultException :" + exe.ToString());
                    imzalamaSonuc.Sonuc = 0;
                    imzalamaSonuc.Aciklama = spLog + Environment.NewLine + sbr.ToString();
                }
                catch (Exception ex)
                {
                    imzalamaSonuc.Sonuc = 0;
                    imzalamaSonuc.Aciklama = spLog + Environment.NewLine + ex.Message;
                }
            }
            catch (Exception ex)
            {
                imzalamaSonuc.Sonuc = 0;
                imzalamaSonuc.Aciklama = spLog + Environment.NewLine + ex.Message;
            }
            StringBuilder strBuilder = new StringBuilder();
            strBuilder.AppendLine("Sonuc:" + imzalamaSonuc.Sonuc.ToString());
            strBuilder.AppendLine("Açıklama:" + imzalamaSonuc.Aciklama);
            // This write sits outside every try, so a bad result path throws to the caller after
            // the upload may have succeeded. This method writes the label "Açıklama" with Turkish
            // letters, while the other two write "Aciklama".
            System.IO.File.WriteAllText(sonucDosyaAdi, strBuilder.ToString());
            return imzalamaSonuc;


        }

        /// <summary>
        /// alinacakDosyaId identifies the file on the service; the received file is saved under
        /// kaydedilecekYol, and its bytes and name are also returned in the result.
        /// </summary>
        public ImzalamaSonuc OnayliBeratAl(string smardCardPin, string alinacakDosyaId, string TestOrCanli, string kaydedilecekYol, string sonucDosyaAdi, string LisansDosyaAdi)
        {
            ImzalamaIslemleri.SmartCardPin = smardCardPin;
            ImzalamaIslemleri.AlinacakDosyaId = alinacakDosyaId;
            ImzalamaIslemleri.TestOrCanli = TestOrCanli;
            ImzalamaIslemleri.LisansDosyasiAdi = LisansDosyaAdi;
            ImzalamaSonuc imzalamaSonuc = new ImzalamaSonuc();
            attachment attachment = new attachment();
            try
            {
                LedgerConnectService ledgerWS = new LedgerConnectService();
                try
                {
                    attachment = ledgerWS.ReceiveDocumentFile(ImzalamaIslemleri.AlinacakDosyaId);
                    if (attachment != null)
                    {
                        // Path.GetFileName drops any directory part of the server-supplied name,
                        // so "a/b/berat.zip" is saved as "berat.zip" directly in kaydedilecekYol.
                        string kaydedilecekDosyaAdi = Path.GetFileName(attachment.fileName);
                        imzalamaSonuc.attachmentData = attachment.binaryData;
                        imzalamaSonuc.fileName = kaydedilecekDosyaAdi;
                        // The path is joined with a backslash, so "D:\\out" and "berat.zip" give
                        // "D:\\out\\berat.zip", overwriting an existing file. On success Aciklama
                        // stays null and the result line reads "Aciklama:".
                        File.WriteAllBytes(kaydedilecekYol + "\\" + kaydedilecekDosyaAdi, attachment.binaryData);
                        imzalamaSonuc.Sonuc = 1;
                    }
                    else
                    {
                        // A null reply counts as failure with a fixed message rather than as an
                        // exception.
                        imzalamaSonuc.Sonuc = 0;
                        imzalamaSonuc.Aciklama = "Dosya indirilemedi !...";
                    }
                }
                catch (System.Web.Services.Protocols.SoapException ex)
                {
                    imzalamaSonuc.Sonuc = 0;
                    imzalamaSonuc.Aciklama = ex.Message;
                }
                catch (System.ServiceModel.FaultException exe)
                {
                    StringBuilder sbr = new StringBuilder();
                    sbr.AppendLine("FaultException catched:");
                    sbr.AppendLine("FaultException fault code:" + exe.Code?.ToString());
                    sbr.AppendLine("FaultException fault details:" + exe.Data?.ToString());
                    sbr.AppendLine("FaultException fault message:" + exe.Message);
                    sbr.AppendLine("FaultException fault reason:" + exe.Reason?.ToString());
                    sbr.AppendLine("FaultException :" + exe.ToString());
                    imzalamaSonuc.Sonuc = 0;
                    imzalamaSonuc.Aciklama = sbr.ToString();
                }
                catch (Exception ex)
                {
                    imzalamaSonuc.Sonuc = 0;
                    imzalamaSonuc.Aciklama = ex.Message;
                }
            }
            catch (Exception ex)
            {
                imzalamaSonuc.Sonuc = 0;
                imzalamaSonuc.Aciklama = ex.Message;
            }

            StringBuilder strBuilder = new StringBuilder();
            strBuilder.AppendLine("Sonuc:" + imzalamaSonuc.Sonuc.ToString());
            strBuilder.AppendLine("Aciklama:" + imzalamaSonuc.Aciklama);
            // DosyaAdi is set only on success, so after a failure this line carries no name.
            strBuilder.AppendLine("DosyaAdi:" + imzalamaSonuc.fileName);
            System.IO.File.WriteAllText(sonucDosyaAdi, strBuilder.ToString());
            return imzalamaSonuc;
        }

        /// <summary>
        /// Queries the processing status of the batch with the given id and reports its code,
        /// description and package id.
        /// </summary>
        public ImzalamaSonuc BeratDurumSorgula(string smardCardPin, string alinacakDosyaId, string TestOrCanli, string sonucDosyaAdi, string LisansDosyaAdi)
        {
            ImzalamaIslemleri.SmartCardPin = smardCardPin;
            ImzalamaIslemleri.AlinacakDosyaId = alinacakDosyaId;
            ImzalamaIslemleri.TestOrCanli = TestOrCanli;
            ImzalamaIslemleri.LisansDosyasiAdi = LisansDosyaAdi;
            ImzalamaSonuc imzalamaSonuc = new ImzalamaSonuc();
            try
            {
                LedgerConnectService ledgerWS = new LedgerConnectService();
                try
                {
                    durum durum = ledgerWS.GetBatchStatus(ImzalamaIslemleri.AlinacakDosyaId);

                    if (durum != null)
                    {
                        imzalamaSonuc.paketKimligi = durum.paketKimligi;
                        // The numeric status code is stored as text, so code 0 becomes "0". A
                        // non-null reply counts as success whatever code the service returns.
                        imzalamaSonuc.Kod = durum.durumKodu.ToString();
                        imzalamaSonuc.Aciklama = durum.durumAciklama;
                        imzalamaSonuc.Sonuc = 1;
                    }
                    else
                    {
                        imzalamaSonuc.Sonuc = 0;
                        imzalamaSonuc.Aciklama = "Durum bilgisi alınamadı !...";
                    }
                }
                catch (System.Web.Services.Protocols.SoapException ex)
                {
                    imzalamaSonuc.Sonuc = 0;
                    imzalamaSonuc.Aciklama = ex.Message;
                }
                catch (System.ServiceModel.FaultException exe)
                {
                    StringBuilder sbr = new StringBuilder();
                    sbr.AppendLine("FaultException catched:");
                    sbr.AppendLine("FaultException fault code:" + exe.Code?.ToString());
                    sbr.AppendLine("FaultException fault details:" + exe.Data?.ToString());
                    sbr.AppendLine("FaultException fault message:" + exe.Message);
                    sbr.AppendLine("FaultException fault reason:" + exe.Reason?.ToString());
                    sbr.AppendLine("FaultException :" + exe.ToString());
                    imzalamaSonuc.Sonuc = 0;
                    imzalamaSonuc.Aciklama = sbr.ToString();
                }
                catch (Exception ex)
                {
                    imzalamaSonuc.Sonuc = 0;
                    imzalamaSonuc.Aciklama = ex.Message;
                }
            }
            catch (Exception ex)
            {
                imzalamaSonuc.Sonuc = 0;
                imzalamaSonuc.Aciklama = ex.Message;
            }

            StringBuilder strBuilder = new StringBuilder();
            strBuilder.AppendLine("Sonuc:" + imzalamaSonuc.Sonuc.ToString());
            strBuilder.AppendLine("Aciklama:" + imzalamaSonuc.Aciklama);
            // On failure Kod and paketKimligi are never set, so these two lines are written with
            // nothing after the colon.
            strBuilder.AppendLine("DurumKodu:" + imzalamaSonuc.Kod);
            strBuilder.AppendLine("PaketKimligi:" + imzalamaSonuc.paketKimligi);
            System.IO.File.WriteAllText(sonucDosyaAdi, strBuilder.ToString());
            return imzalamaSonuc;
        }
    }
}
