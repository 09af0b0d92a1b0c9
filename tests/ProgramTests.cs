/*
 * Signing a vendor release and a client's invoice, registering and checking the certificate and
 * opening the signed invoices, run through the real SignInvoice.exe against the service stand-in,
 * and the ways a run ends without signing.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.Xml;
using System.Xml;
using iTextSharp.text.pdf;
using SignInvoice.Extensions;
using SignInvoice.Models;
using Xunit;

namespace SignInvoice.Tests
{
    [Collection("service")]
    public class ProgramTests
    {
        private readonly ServiceFixture service;

        public ProgramTests(ServiceFixture service)
        {
            this.service = service;
        }

        private class ServiceState
        {
            public List<KeyStoreOfCompany> Keystores { get; set; }
        }

        /// <summary>
        /// Expects exactly one signed XML per invoice id in State/uploads/kind/id, named from the
        /// id: 101 gives "0" plus "000101", so 101_0000101_sign.xml. The found names are sorted
        /// before comparing, so the ids must be passed in the order their names sort.
        /// </summary>
        private void AssertSignedUpload(string kind, int id, params int[] invoiceIds)
        {
            var files = Directory.GetFiles(Path.Combine(service.State, "uploads", kind, id.ToString()), "*_sign.xml");
            Assert.Equal(invoiceIds.Select(i => $"{i}_0{i:000000}_sign.xml"), files.Select(Path.GetFileName).OrderBy(f => f));
            foreach (var file in files)
            {
                var document = new XmlDocument();
                document.Load(file);
                var signedXml = new SignedXml(document);
                signedXml.LoadXml((XmlElement)document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
                // The first XML-DSig Signature element of each file must verify against the
                // fixture's certificate; true checks the signature alone, without building or
                // validating the certificate's chain.
                Assert.True(signedXml.CheckSignature(service.Certificate, true), file);
            }
        }

        [Fact]
        public void SignsVendorReleaseUploadsItAndPostsItsStatus()
        {
            service.SignVendorRelease();

            AssertSignedUpload("release", 1, 101, 102, 103);
            // The status posted for release 1 is stored as release-1.json. SSL must be the
            // certificate's raw DER bytes in upper-case hex, as ToHexString writes them, and
            // TokenCompany must be its subject's simple name.
            var status = service.Read<StatusReleaseInvoice>("status", "release-1.json");
            Assert.False(status.IsClientSign);
            Assert.Equal(service.Certificate.RawData.ToHexString(), status.SSL);
            Assert.Equal(service.Certificate.GetNameInfo(System.Security.Cryptography.X509Certificates.X509NameType.SimpleName, false), status.TokenCompany);
            Assert.Equal(new[] { 101, 102, 103 }, status.InvoicesRelease.Select(i => i.InvoiceId));
            Assert.All(status.InvoicesRelease, i =>
            {
                Assert.True(i.Signed);
                // A verification code is one to eight upper-case hex digits.
                Assert.Matches("^[0-9A-F]{1,8}$", i.VerificationCode);
                Assert.Equal(new System.DateTime(2026, 12, 18), i.DateRelease);
            });
        }

        [Fact]
        public void SignsClientInvoiceAndPostsItAsClientSigned()
        {
            // The program gets the release JSON as its argument, and the picker and then the
            // message box are each answered with Return.
            service.RunProgram("{\"token\":\"TOKEN-CLIENT\",\"releaseId\":201,\"isClientSign\":true}", ServiceFixture.Picker, "Return", ServiceFixture.Message, "Return");

            // A client's upload goes under uploads/client/201 with its one invoice, and its status
            // is stored as client-201.json.
            AssertSignedUpload("client", 201, 201);
            var status = service.Read<StatusReleaseInvoice>("status", "client-201.json");
            Assert.True(status.IsClientSign);
            Assert.Equal(201, status.InvoicesRelease.Single().InvoiceId);
        }

        [Fact]
        public void RegistersFirstCertificateAndRefusesAnotherSerial()
        {
            service.SignVendorRelease();
            // The first signing stores the chosen certificate's serial as company 1's key store;
            // IsEquals lets the stored form differ in spaces and case.
            var registered = service.Read<ServiceState>("state.json").Keystores.Single(k => k.CompanyId == 1);
            Assert.True(registered.SerialNumber.IsEquals(service.Certificate.SerialNumber));

            service.RunProgram("{\"token\":\"TOKEN-OTHER\",\"releaseId\":3,\"isClientSign\":false}", ServiceFixture.Picker, "Return", ServiceFixture.Message, "Return");

            // Read gives null for a file that does not exist, so this asserts that no status was
            // posted for release 3.
            Assert.Null(service.Read<StatusReleaseInvoice>("status", "release-3.json"));
            Assert.False(Directory.Exists(Path.Combine(service.State, "uploads", "release", "3")));
            Assert.Equal("0A1B2C3D4E5F60718293A4B5C6D7E8F901234567", service.Read<ServiceState>("state.json").Keystores.Single(k => k.CompanyId == 2).SerialNumber);
        }

        [Fact]
        public void OpensMergedPdfOfSignedInvoices()
        {
            service.SignVendorRelease();

            // The merged file is named after the release id inside its Sign folder; the three
            // signed invoices give three pages.
            var merged = Path.Combine(ServiceFixture.AppFolder, "Release", "1", "Sign", "1.pdf");
            using (var reader = new PdfReader(merged))
            {
                Assert.Equal(3, reader.NumberOfPages);
            }
            // Opening the merged file is checked through explorer.log, which must list its full
            // path.
            Assert.Contains(merged, File.ReadAllLines(Path.Combine(service.State, "explorer.log")));
        }

        [Fact]
        public void CheckTokenAcceptsAnotherCertificate()
        {
            service.RunProgram("{\"token\":\"TOKEN-CHECK\",\"releaseId\":4,\"isClientSign\":false}", ServiceFixture.Picker, "Return", ServiceFixture.Message, "Return");

            // The run must end with invoice 105 uploaded under release 4 and signed with the
            // fixture's certificate.
            AssertSignedUpload("release", 4, 105);
        }

        [Fact]
        public void RunsThatSignNothing()
        {
            service.SignVendorRelease();
            service.RunProgram("{\"token\":\"TOKEN-CLIENT\",\"releaseId\":202,\"isClientSign\":true}", ServiceFixture.Picker, "Return", ServiceFixture.Message, "Return");
            // Client invoice 202 must leave neither a status nor an upload.
            Assert.Null(service.Read<StatusReleaseInvoice>("status", "client-202.json"));
            Assert.False(Directory.Exists(Path.Combine(service.State, "uploads", "client", "202")));

            // Cancelling the picker, an empty release, a token the service does not know, and a
            // signing whose zip (a folder is in its place) or whose upload (a file is where its
            // parts go) fails each end after one message and leave the service as it was.
            const string vendorRelease = "{\"token\":\"TOKEN-VENDOR\",\"releaseId\":1,\"isClientSign\":false}";
            // The snapshot is taken after the runs above, so their files are part of what must
            // stay unchanged.
            var before = Snapshot();
            service.RunProgram(vendorRelease, ServiceFixture.Picker, "Escape", ServiceFixture.Message, "Return");
            service.RunProgram("{\"token\":\"TOKEN-VENDOR\",\"releaseId\":2,\"isClientSign\":false}", ServiceFixture.Picker, "Return", ServiceFixture.Message, "Return");
            service.RunProgram("{\"token\":\"TOKEN-UNKNOWN\",\"releaseId\":1,\"isClientSign\":false}", ServiceFixture.Message, "Return");
            // A folder named XML.zip in release 1's folder stands where the archive would be
            // written; it is removed after the run so that later runs can write the archive.
            var zip = Directory.CreateDirectory(Path.Combine(ServiceFixture.AppFolder, "Release", "1", "XML.zip"));
            service.RunProgram(vendorRelease, ServiceFixture.Picker, "Return", ServiceFixture.Message, "Return");
            zip.Delete();
            var parts = Path.Combine(ServiceFixture.AppFolder, "Temp");
            // Temp must already exist from an earlier signing, or Delete throws. The folder and
            // everything in it are replaced by an empty file of the same name, so no part file can
            // be created under it, and the file is removed after the run.
            Directory.Delete(parts, true);
            File.WriteAllText(parts, "");
            service.RunProgram(vendorRelease, ServiceFixture.Picker, "Return", ServiceFixture.Message, "Return");
            File.Delete(parts);
            Assert.Equal(before, Snapshot());
        }

        /// <summary>
        /// Every file under the state folder, sorted by path, as its path and Base64 content, so an
        /// added, removed or changed file makes two snapshots differ.
        /// </summary>
        private string[] Snapshot()
        {
            return Directory.GetFiles(service.State, "*", SearchOption.AllDirectories).OrderBy(f => f)
                .Select(f => f + ":" + System.Convert.ToBase64String(File.ReadAllBytes(f))).ToArray();
        }
    }
}
