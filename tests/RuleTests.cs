/*
 * The rules the jobs rest on: splitting and zipping the upload, reading the signer, dates in
 * JSON, settings, and how answers of the service become errors.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SignInvoice.Business;
using SignInvoice.Common;
using SignInvoice.Extensions;
using SignInvoice.Models;
using SignInvoice.RestApi;
using Xunit;

namespace SignInvoice.Tests
{
    /// <summary>
    /// This class is outside the service collection, so its tests neither wait for nor touch the
    /// running service.
    /// </summary>
    public class RuleTests
    {
        private static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        }

        [Fact]
        public void SplitFileMakesOrderedPartsOfAtMostMaxSize()
        {
            var folder = NewFolder();
            var source = Path.Combine(folder, "1.zip");
            // The size is 2 MiB plus 500 bytes, and i*7 wraps to a varying pattern, so parts that
            // are joined out of order fail the content check.
            var content = Enumerable.Range(0, 2 * 1024 * 1024 + 500).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(source, content);
            // With MaxFileSizeMB set to 1, each full part is 1,048,576 bytes: 2,097,652 bytes
            // splits into two full parts and a last part of 500 bytes.
            var units = new FileUnits { FileName = source, TempFolder = Directory.CreateDirectory(Path.Combine(folder, "Temp")).FullName, MaxFileSizeMB = 1 };

            units.SplitFile();

            Assert.Equal(3, units.TotalFileParts);
            Assert.Equal(new long[] { 1024 * 1024, 1024 * 1024, 500 }, units.FileParts.Select(p => new FileInfo(p).Length));
            // Joining the parts in FileParts order must rebuild the source, which proves the list
            // is ordered.
            Assert.Equal(content, units.FileParts.SelectMany(File.ReadAllBytes));
        }

        [Fact]
        public void GetInforeCompanyTakesTheCommonName()
        {
            // Only the CN value is returned and the other parts are ignored; a subject without CN
            // gives an empty string.
            Assert.Equal("Example Ltd", SignFile.GetInforeCompany("O=Example, CN=Example Ltd, C=VN"));
            Assert.Equal("", SignFile.GetInforeCompany("O=Example, C=VN"));
        }

        [Fact]
        public void DatesTravelAsDayMonthYear()
        {
            // Dates are written day first as dd/MM/yyyy under the camel-case key, so 5 March gives
            // 05/03/2026.
            var release = new InvoicesRelease { DateRelease = new DateTime(2026, 3, 5) };
            Assert.Contains("\"dateRelease\":\"05/03/2026\"", JsonConvert.SerializeObject(release));
            // 18/12/2026 can only be read as day 18 of month 12, which proves the order is day
            // then month.
            Assert.Equal(new DateTime(2026, 12, 18), JsonConvert.DeserializeObject<InvoicesRelease>("{\"dateRelease\":\"18/12/2026\"}").DateRelease);
            // A blank string is read as null rather than as an error.
            Assert.Null(JsonConvert.DeserializeObject<InvoicesRelease>("{\"dateRelease\":\" \"}").DateRelease);
            // The ISO form is rejected with a FormatException instead of being accepted.
            Assert.Throws<FormatException>(() => JsonConvert.DeserializeObject<InvoicesRelease>("{\"dateRelease\":\"2026-12-18\"}"));
        }

        private class MissingSetting : AppConfig
        {
            /// <summary>
            /// A key with no default that is absent from the config makes the constructor throw
            /// ConfigurationErrorsException.
            /// </summary>
            [Config("NoSuchKey")]
            public string Required { get; private set; }
        }

        private class DefaultedSetting : AppConfig
        {
            /// <summary>
            /// With a default and false given, the absent key yields fallback instead of an error.
            /// </summary>
            [Config("NoSuchKey", "fallback", false)]
            public string Optional { get; private set; }
        }

        [Fact]
        public void AppConfigReadsSettingsByTheirAttribute()
        {
            // The value comes from the test App.config, and the service fixture takes its port
            // from the same value.
            Assert.Equal("http://localhost:8765/api/", AppConfig.Instance.ApiBaseUri);
            Assert.Equal("fallback", new DefaultedSetting().Optional);
            Assert.Throws<System.Configuration.ConfigurationErrorsException>(() => new MissingSetting());
        }

        private static HttpResponseMessage Response(HttpStatusCode status, string body)
        {
            return new HttpResponseMessage(status) { Content = new StringContent(body) };
        }

        [Fact]
        public void ServiceAnswersBecomeRestExceptions()
        {
            // HTTP 200 with code 1 passes without throwing.
            Response(HttpStatusCode.OK, "{\"code\":1}").CustomEnsureSuccessStatusCode();
            // A 200 answer still fails when its body's code is 4, which becomes SessionEnded.
            var ended = Assert.Throws<RestException>(() => Response(HttpStatusCode.OK, "{\"code\":4,\"message\":\"ended\"}").CustomEnsureSuccessStatusCode());
            Assert.Equal(RestResultCode.SessionEnded, ended.Code);
            // A 500 status becomes ApiRequestException, whatever the body says.
            Assert.Equal(RestResultCode.ApiRequestException, Assert.Throws<RestException>(() => Response(HttpStatusCode.InternalServerError, "").CustomEnsureSuccessStatusCode()).Code);

            // An upload is accepted only with No Content.
            new HttpResponseMessage(HttpStatusCode.NoContent) { Content = new StringContent("") }.CustomEnsureSuccessStatusCodeFile();
            // For uploads even 200 is refused: code 2 in the body gives UnknownError.
            Assert.Equal(RestResultCode.UnknownError, Assert.Throws<RestException>(() => Response(HttpStatusCode.OK, "{\"code\":2}").CustomEnsureSuccessStatusCodeFile()).Code);
            Assert.Equal(RestResultCode.ApiRequestException, Assert.Throws<RestException>(() => Response(HttpStatusCode.BadRequest, "").CustomEnsureSuccessStatusCodeFile()).Code);
        }

        [Fact]
        public async Task ZipFileInvoicePacksTheFolderAndExtractRestoresIt()
        {
            var folder = NewFolder();
            var xml = Directory.CreateDirectory(Path.Combine(folder, "XML")).FullName;
            File.WriteAllText(Path.Combine(xml, "1_0000001_sign.xml"), "<a/>");

            // The zip is written beside the folder under the folder's name plus .zip.
            var zip = await FileZip.ZipFileInvoice(xml);

            Assert.Equal(xml + ".zip", zip);
            // Entries are named relative to the folder, with no folder prefix.
            Assert.Equal(new[] { "1_0000001_sign.xml" }, ZipFile.OpenRead(zip).Entries.Select(e => e.FullName));
            // A folder that does not exist gives null instead of an exception.
            Assert.Null(await FileZip.ZipFileInvoice(Path.Combine(folder, "missing")));

            // Extraction recreates the XML folder under the target and removes the zip afterwards.
            FileZip.ExtractFileInvoice(zip, Path.Combine(folder, "out"));
            Assert.Equal("<a/>", File.ReadAllText(Path.Combine(folder, "out", "XML", "1_0000001_sign.xml")));
            Assert.False(File.Exists(zip));
            // A folder in the zip's place fails the zip, and the failure reaches the caller.
            Directory.CreateDirectory(zip);
            await Assert.ThrowsAnyAsync<Exception>(() => FileZip.ZipFileInvoice(xml));
        }
    }

    /// <summary>
    /// This class joins the service collection because GetFileAsync needs the running service.
    /// </summary>
    [Collection("service")]
    public class RestClientTests
    {
        public RestClientTests(ServiceFixture service)
        {
        }

        [Fact]
        public async Task GetFileAsyncMapsMissingAndRefusedFiles()
        {
            var client = new RestClient(AppConfig.Instance.ApiBaseUri);
            // Requests must carry this header with the vendor token; the stranger client below has
            // none.
            client.DefaultRequestHeaders.Add("X-Authorization-Token", "TOKEN-VENDOR");
            var file = Path.GetTempFileName();

            Assert.True(await client.GetFileAsync("invoices/download-xml/101", file));
            Assert.Contains("id=\"data\"", File.ReadAllText(file));
            // Id 999 is not in the service's state, so it maps to InvoiceNotFound.
            Assert.Equal(RestResultCode.InvoiceNotFound, (await Assert.ThrowsAsync<RestException>(() => client.GetFileAsync("invoices/download-xml/999", file))).Code);
            var stranger = new RestClient(AppConfig.Instance.ApiBaseUri);
            Assert.Equal(RestResultCode.NotEnoughPermission, (await Assert.ThrowsAsync<RestException>(() => stranger.GetFileAsync("invoices/download-xml/101", file))).Code);
        }
    }
}
