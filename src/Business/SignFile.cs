/*
 * Keeps the chosen signing certificate in static state and uses it to sign a template PDF as a
 * test of the certificate, and to sign invoice XML files. The caller sets pk first, usually from
 * the picker in GetSerialNumber. AuthenticToken then builds the chain from it and signs, and
 * ExecSignToXml signs each XML on a worker task, returning output paths keyed like its input plus
 * a success flag. All fields are static, so every instance shares them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SignInvoice.Extensions;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using SignInvoice.Common;
using System.Security.Cryptography.Xml;
using Org.BouncyCastle;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Crypto;
using iTextSharp.text.pdf.security;
using iTextSharp.text.pdf;
using iTextSharp.text;
using System.IO;
using System.Security.Cryptography;
using Org.BouncyCastle.Security;

namespace SignInvoice.Business
{
    public class SignFile
    {
        /// <summary>
        /// Prefix marking the common-name part of a certificate subject.
        /// </summary>
        private const string keyGetCompany = "CN=";
        /// <summary>
        /// Selected signing certificate, shared by all instances; the signing methods read it and
        /// need it set with its private key.
        /// </summary>
        public static X509Certificate2 pk = null;
        private static IOcspClient ocspClient;
        private static ITSAClient tsaClient;
        private static IList<ICrlClient> crlList;
        /// <summary>
        /// Certificate chain in BouncyCastle form, filled by BuildChain and handed to the CRL
        /// client and to the PDF signature.
        /// </summary>
        public static IList<Org.BouncyCastle.X509.X509Certificate> chain = new List<Org.BouncyCastle.X509.X509Certificate>();
        #region constructor
        public SignFile()
        {
            Initialize();
        }
        #endregion
        #region Get SSL và Serial
        public string GetSSL()
        {
            string ssl = string.Empty;
            if (pk != null)
            {
                byte[] certBuffer = pk.Export(X509ContentType.Cert);
                // Exports only the public certificate, without the private key, and converts the
                // bytes with ToHexString; empty when pk is null.
                ssl = certBuffer.ToHexString();
            }
            return ssl;
        }
        private static void Initialize()
        {
            ocspClient = new OcspClientBouncyCastle(null);
            // Scans chain as it stands at construction; if no certificate there gives a TSA URL,
            // tsaClient stays null.
            tsaClient = GetTsaClient();
            crlList = new List<ICrlClient>();
            crlList.Add(new CrlClientOnline(chain));
        }
        public X509Certificate2 GetSerialNumber()
        {
            X509Store st = new X509Store("my");
            st.Open(OpenFlags.ReadOnly);
            var all = st.Certificates;
            // validOnly false keeps certificates that fail chain validation, so only the
            // time-validity filter applies.
            X509Certificate2Collection timeValidCertificates = all.Find(X509FindType.FindByTimeValid, DateTime.Now, validOnly: false);
            X509Certificate2Collection scollection = X509Certificate2UI.SelectFromCollection(timeValidCertificates, "Chọn thiết bị xác thực ", "Chọn một chứng chỉ từ danh sách dưới đây để nhận thông tin về chứng chỉ đó", X509SelectionFlag.MultiSelection);
            // Several may be picked but only the first is returned; cancelling or picking none
            // gives null.
            if (scollection.Count > 0)
                return scollection[0];
            return null;
        }
        /// <summary>
        /// Returns the first comma-separated part containing CN= with that prefix removed, e.g.
        /// "CN=Example Ltd, O=Example" gives "Example Ltd"; empty if no part matches.
        /// </summary>
        public static string GetInforeCompany(string subject)
        {
            var result = string.Empty;
            foreach (var info in subject.ConvertToList(','))
            {
                var tmp = info.Trim();
                if (tmp.Trim().Contains(keyGetCompany))
                {
                    result = tmp.Replace(keyGetCompany, "");
                    break;
                }
            }
            return result;
        }
        private static void BuildChain()
        {
            var x509Chain = new X509Chain();
            // The bool result of Build is ignored; the elements it produced replace those of the
            // last call in chain, leaf first.
            x509Chain.Build(pk);
            chain.Clear();
            foreach (var element in x509Chain.ChainElements)
            {
                chain.Add(DotNetUtilities.FromX509Certificate(element.Certificate));
            }
        }
        #endregion
        #region Ký xml
        public async Task<Dictionary<string, string>> ExecSignToXml(string fileOutput, Dictionary<string, string> fileXML, string signedBy)
        {
            string outputDirPath = Path.Combine(fileOutput, "XML");
            Directory.CreateDirectory(outputDirPath);
            // Captured by the worker lambda; set to N when a file fails, which also stops the
            // remaining files.
            string signSuccessfully = "Y";
            string taxCode = GlobalData.Instance.currentUser.Company.TaxCode;
            return await Task.Factory.StartNew(() =>
            {
                var resultPaths = new Dictionary<string, string>();
                // The cast needs an RSA key exposed as RSACryptoServiceProvider; any other key
                // throws, and the error surfaces when the continuation reads Result.
                var privateKey = (RSACryptoServiceProvider)pk.PrivateKey;
                string[] xpath = { "#data" };
                foreach (var xDoc in fileXML)
                {
                    var output = Path.Combine(outputDirPath, xDoc.Key);
                    string resultPath = SignVerifyEnveloperRSA.SignXmlFile(xDoc.Value,
                        output,
                        privateKey, xpath, pk);
                    // An empty path from SignXmlFile counts as failure.
                    if (resultPath.IsNullOrEmpty())
                    {
                        signSuccessfully = "N";
                        break;
                    }
                    resultPaths.Add(xDoc.Key, resultPath);
                }
                return resultPaths;
            })
            .ContinueWith(x =>
            {
                // The flag is added beside the file entries, so an input key named
                // signSuccessfully would be a duplicate and Add would throw.
                x.Result.Add("signSuccessfully", signSuccessfully);
                return x.Result;
            });
        }
        #endregion Ký xml
        #region Ký PDF
        public async Task<bool> AuthenticToken(string fileOutput, string digestAlgorithms)
        {
            // Template resolves to AppData\NewInvoiceSignInvoice\Asset\temple.pdf.
            var rootPath =
                Path.Combine(fullPathAppOfCurrentUser, "NewInvoiceSignInvoice", "Asset");
            var pathFileTemplate = Path.Combine(rootPath, templatepdfFile);
            var fileOutPutSign = string.Empty;
            bool authenticSuccessfully = false;
            return await Task.Factory.StartNew(() =>
            {
                // The chain is built on the worker just before signing, because SignDetached
                // embeds it.
                BuildChain();
                try
                {
                    fileOutPutSign = Path.Combine(rootPath, $"sign{DateTime.Now.ToString("yyyyMMddHHmmss")}.pdf");
                    using (var fsnew = new FileStream(fileOutPutSign, FileMode.Create))
                    using (var pdfReader = new PdfReader(pathFileTemplate))
                    {
                        // A null version character and append mode keep the template unchanged and
                        // add the signature as an incremental update.
                        var sign = PdfStamper.CreateSignature(pdfReader, fsnew, '\0', null, true);

                        var sap = sign.SignatureAppearance;
                        sap.ReasonCaption = "Contact:";
                        sap.Reason = "Phát hành hóa đơn";
                        sap.Location = "Hà Nội";

                        IExternalSignature pks =
                            new X509Certificate2Signature(pk, digestAlgorithms);

                        // Size 0 lets iText estimate the signature space; CMS selects a plain CMS
                        // signature rather than CAdES.
                        MakeSignature.SignDetached(sap, pks, chain, crlList, ocspClient, tsaClient, 0, CryptoStandard.CMS);
                    }
                    authenticSuccessfully = true;
                }
                catch (Exception ex)
                {
                    Logger.Default.Error(ex);
                }
                // The test file is deleted whether or not signing succeeded; only the flag is
                // returned.
                if (File.Exists(fileOutPutSign))
                {
                    File.Delete(fileOutPutSign);
                }
            }).ContinueWith(x => authenticSuccessfully);
        }
        private static ITSAClient GetTsaClient()
        {
            ITSAClient tsaClient = null;
            for (int i = 0; i < chain.Count; i++)
            {
                Org.BouncyCastle.X509.X509Certificate cert = chain[i];
                string tsaUrl = CertificateUtil.GetTSAURL(cert);
                if (tsaUrl != null)
                {
                    tsaClient = new TSAClientBouncyCastle(tsaUrl);
                    break;
                }
            }
            return tsaClient;
        }
        private static readonly string fullPathAppOfCurrentUser =
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        private static readonly string templatepdfFile = "temple.pdf";
        private static readonly string templateXMLFile = "template.xml";
        #endregion
    }
}
