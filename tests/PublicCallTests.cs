/*
 * Test-signing the PDF template, filling and signing an invoice XML and logging in, through the
 * public calls other programs make.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Threading.Tasks;
using System.Xml;
using SignInvoice.Business;
using SignInvoice.Common;
using SignInvoice.Models;
using SignInvoice.Service;
using Xunit;

namespace SignInvoice.Tests
{
    [Collection("service")]
    public class PublicCallTests
    {
        /// <summary>
        /// Both the template and the XPath queries use this namespace URI; the inv prefix only
        /// matches elements that carry this same URI.
        /// </summary>
        private const string InvUri = "http://laphoadon.gdt.gov.vn/2014/09/invoicexml/v1";
        private readonly ServiceFixture service;

        public PublicCallTests(ServiceFixture service)
        {
            this.service = service;
        }

        /// <summary>
        /// AuthenticToken reads the template at this path under the application data folder, so the
        /// tests create and delete the file there instead of passing it in.
        /// </summary>
        private static readonly string Template = Path.Combine(ServiceFixture.AppFolder, "Asset", "temple.pdf");

        [Fact]
        public async Task AuthenticTokenSignsThePdfTemplate()
        {
            // WriteAllBytes fails when the folder is missing, so the Asset folder is created
            // first.
            Directory.CreateDirectory(Path.GetDirectoryName(Template));
            File.WriteAllBytes(Template, OnePagePdf());
            // SignFile.pk is static and outlives the test, so each test sets it again rather than
            // relying on the order tests run in.
            SignFile.pk = service.Certificate;
            try
            {
                Assert.True(await new SignFile().AuthenticToken(null, "SHA-256"));
                // A second test signs with the chain of this certificate alone.
                Assert.True(await new SignFile().AuthenticToken(null, "SHA-256"));
                // The static chain must hold exactly one entry after the two calls, so a repeated
                // call must not add the certificate twice.
                Assert.Single(SignFile.chain);
            }
            finally
            {
                // Deleting in finally keeps the template absent even when an assertion fails,
                // which the test without a template depends on.
                File.Delete(Template);
            }
        }

        [Fact]
        public async Task AuthenticTokenWithoutTemplateAnswersFalseAndLogsIt()
        {
            SignFile.pk = service.Certificate;

            Assert.False(await new SignFile().AuthenticToken(null, "SHA-256"));
            // Single demands exactly one file in the logs folder, so no log at all, or a second
            // log file, fails the test.
            var log = Directory.GetFiles(Path.Combine(ServiceFixture.AppFolder, "logs")).Single();
            Assert.Contains("SignInvoice.Business.SignFile", File.ReadAllText(log));
        }

        [Fact]
        public void SignXmlFile1FillsAndSignsTheTemplate()
        {
            // A fresh folder named by a GUID keeps runs from reading each other's template or
            // output.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            var template = Path.Combine(folder, "template.xml");
            // SignXmlFile1 fills the empty elements, and the signature goes into the signatures
            // element.
            File.WriteAllText(template, $"<inv:invoice xmlns:inv=\"{InvUri}\"><inv:invoiceData id=\"data\"><inv:invoiceNumber/><inv:buyerLegalName/>"
                + "<inv:totalAmountWithVAT/><inv:items/></inv:invoiceData><inv:signatures id=\"signatures\"/></inv:invoice>");
            // The ampersand checks that escaping survives the round trip, and the second line has
            // no TaxId or AmountTax, so it is the untaxed line.
            var invoice = new InvoiceInfo
            {
                No = "0000301",
                CustomerName = "Cong ty A & B",
                Sum = 1234567m,
                InvoiceDetail = new List<InvoiceDetailInfo>
                {
                    new InvoiceDetailInfo { ProductName = "Giay", Unit = "ram", Quantity = 2, Price = 60000, Total = 120000, TaxId = 1, AmountTax = 12000 },
                    new InvoiceDetailInfo { ProductName = "But", Unit = "cai", Quantity = 10, Price = 5000, Total = 50000 }
                }
            };
            // The same RSA key signs the file and later checks the signature.
            var key = (RSA)service.Certificate.PrivateKey;

            var output = SignVerifyEnveloperRSA.SignXmlFile1(template, Path.Combine(folder, "signed.xml"), key, invoice, "Nguoi ky", "0101234567");

            var document = new XmlDocument();
            document.Load(output);
            var ns = new XmlNamespaceManager(document.NameTable);
            ns.AddNamespace("inv", InvUri);
            Assert.Equal("0000301", document.SelectSingleNode("//inv:invoiceNumber", ns).InnerText);
            Assert.Equal("Cong ty A & B", document.SelectSingleNode("//inv:buyerLegalName", ns).InnerText);
            // The decimal 1234567 must come out with comma group separators, as 1,234,567.
            Assert.Equal("1,234,567", document.SelectSingleNode("//inv:totalAmountWithVAT", ns).InnerText);
            var items = document.SelectNodes("//inv:item", ns).Cast<XmlNode>().ToList();
            // Only the taxed line carries its VAT amount.
            Assert.Equal(new[] { 10, 8 }, items.Select(i => i.ChildNodes.Count));
            Assert.Equal("Giay", items[0].SelectSingleNode("inv:itemName", ns).InnerText);
            // The taxCode under chuky1 carries the last argument passed to SignXmlFile1.
            Assert.Equal("0101234567", document.SelectSingleNode("//inv:chuky1/inv:taxCode", ns).InnerText);
            var signedXml = new SignedXml(document);
            // The first child of the signatures element is loaded as the Signature element that
            // CheckSignature verifies.
            signedXml.LoadXml((XmlElement)document.SelectSingleNode("//inv:signatures", ns).FirstChild);
            Assert.True(signedXml.CheckSignature(key));

            // A missing template gives an empty string rather than an exception.
            Assert.Equal("", SignVerifyEnveloperRSA.SignXmlFile1(Path.Combine(folder, "missing.xml"), Path.Combine(folder, "out.xml"), key, invoice, "Nguoi ky", "0101234567"));
        }

        [Fact]
        public async Task LoginAsyncAnswersTheAccountAndSendsItsToken()
        {
            // The login token stays with this instance, which is why the fresh instance further
            // down is refused.
            var api = new RestApiService();

            var account = await api.LoginAsync("ketoan", "matkhau123");

            Assert.Equal("TOKEN-VENDOR", account.Token);
            Assert.Equal(1, account.Company.Id);
            // Key stores are served only to a known token.
            Assert.NotNull(api.GetKeyStores(1));
            // A new RestApiService has never logged in, so it sends no known token and gets
            // SessionEnded.
            var refused = Assert.Throws<RestException>(() => new RestApiService().GetKeyStores(1));
            Assert.Equal(RestResultCode.SessionEnded, refused.Code);
        }

        [Fact]
        public async Task LoginAsyncWithWrongPasswordThrowsLoginFailed()
        {
            var failed = await Assert.ThrowsAsync<RestException>(() => new RestApiService().LoginAsync("ketoan", "sai"));

            Assert.Equal(RestResultCode.LoginFailed, failed.Code);
        }

        internal static byte[] OnePagePdf()
        {
            // The three objects are a catalog, a page tree and one page of 595 by 842 points, the
            // smallest set a reader needs to open the file.
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] >>"
            };
            var pdf = "%PDF-1.4\n";
            var offsets = new List<int>();
            for (var i = 0; i < objects.Length; i++)
            {
                // The offset is taken before the object is appended, and ASCII gives one byte per
                // character, so the first object sits at 9, the length of the header line.
                offsets.Add(pdf.Length);
                pdf += $"{i + 1} 0 obj\n{objects[i]}\nendobj\n";
            }
            var xref = pdf.Length;
            // Each xref entry is a 10-digit offset, a generation and a flag, so the first object's
            // entry is "0000000009 00000 n"; entry 0 is the free head with generation 65535.
            pdf += $"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n" + string.Concat(offsets.Select(o => $"{o:0000000000} 00000 n \n"));
            // startxref gives the byte offset of the xref keyword, and Size counts the free entry
            // too, so it is 4.
            pdf += $"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n";
            return System.Text.Encoding.ASCII.GetBytes(pdf);
        }
    }
}
