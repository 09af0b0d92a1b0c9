/*
 * Wraps HttpClient for a REST API at a fixed base address, with sync and async calls that send
 * JSON, stream files down, post file chunks as multipart forms and read paging headers. Every
 * method except the chunk upload first asks NativeMethods.InternetDisconnected and throws
 * RestException with InternetNotConnecting when it returns true, before any request is sent.
 * Responses go through CustomEnsureSuccessStatusCode, or a File variant for uploads, before their
 * bodies are read. Sync methods block on the base async calls with .Result.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using SignInvoice.Extensions;
using SignInvoice.Common;

namespace SignInvoice.RestApi
{
    public class RestClient : HttpClient
    {
        public RestClient(string baseApiUri)
        {
            if (baseApiUri.IsNullOrWhiteSpace())
            {
                // An empty or whitespace-only address also raises ArgumentNullException, not just
                // null.
                throw new ArgumentNullException();
            }
            // The string must be an absolute URI, or the Uri constructor throws. Relative
            // requestUri values passed to later calls are resolved against this base.
            this.BaseAddress = new Uri(baseApiUri);
            this.DefaultRequestHeaders.Accept.Clear();
            this.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("*/*"));
        }

        public T Get<T>(string requestUri) where T : class
        {
            if (NativeMethods.InternetDisconnected())
            {
                throw new RestException(RestResultCode.InternetNotConnecting);
            }
            var response = base.GetAsync(requestUri).Result;
            response.CustomEnsureSuccessStatusCode();
            return response.Content.ReadAsAsync<T>().Result;
        }

        public async Task<T> GetAsync<T>(string requestUri) where T : class
        {
            if (NativeMethods.InternetDisconnected())
            {
                throw new RestException(RestResultCode.InternetNotConnecting);
            }
            var response = await base.GetAsync(requestUri);
            response.CustomEnsureSuccessStatusCode();
            return await response.Content.ReadAsAsync<T>();
        }

        public async Task<bool> GetFileAsync(string requestUri, string fileToWriteTo)
        {
            if (NativeMethods.InternetDisconnected())
            {
                throw new RestException(RestResultCode.InternetNotConnecting);
            }
            // ResponseHeadersRead returns as soon as the headers arrive, so the body streams into
            // the file and is not buffered in memory first.
            var response = await base.GetAsync(requestUri, HttpCompletionOption.ResponseHeadersRead);
            if (!response.IsSuccessStatusCode)
            {
                // A 404 maps to InvoiceNotFound. Every other failing status, such as 500, maps to
                // NotEnoughPermission.
                if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    throw new RestException(RestResultCode.InvoiceNotFound);
                }
                else
                {
                    throw new RestException(RestResultCode.NotEnoughPermission);
                }
            }

            using (var streamToReadFrom = response.Content.ReadAsStreamAsync().Result)
            {
                // FileMode.Create makes a new file or truncates an existing one, so a retry
                // overwrites an earlier partial download.
                using (var streamToWriteTo = File.Open(fileToWriteTo, FileMode.Create))
                {
                    await streamToReadFrom.CopyToAsync(streamToWriteTo);
                }
            }

            return true;
        }

        public void UploadMutileFiles(string requestUri, string fullPathSourceFile, string fileName, int totalPart, int indexChunk)
        {
            // The whole chunk file is read into memory before posting.
            var content = new ByteArrayContent(File.ReadAllBytes(fullPathSourceFile));
            using (var form = new MultipartFormDataContent())
            {
                // The form part is named "fileName" and carries the upload file name "Invoice".
                form.Add(content, "fileName", "Invoice");
                // These headers sit on the multipart content itself. For example, fileName
                // "inv01", indexChunk 2 and totalPart 5 send name "inv01.zip", chunk "2" and
                // chunks "5".
                form.Headers.Add("name", string.Format("{0}.zip", fileName));
                form.Headers.Add("chunk", indexChunk.ToString());
                form.Headers.Add("chunks", totalPart.ToString());
                var responseMessage = base.PostAsync(requestUri, form).Result;
                responseMessage.CustomEnsureSuccessStatusCodeFile();
            }
        }

        public Tuple<T, int, int, int> GetTupleData<T>(string requestUri) where T : class
        {
            if (NativeMethods.InternetDisconnected())
            {
                throw new RestException(RestResultCode.InternetNotConnecting);
            }
            var response = base.GetAsync(requestUri).Result;
            response.CustomEnsureSuccessStatusCode();

            // When a header is absent, FirstOrDefault yields a default pair whose Value is null,
            // which is why each value is null-checked below.
            var totalIEnumerable = response.Headers.FirstOrDefault(p => p.Key == "X-Collection-Total").Value;
            var skipIEnumerable = response.Headers.FirstOrDefault(p => p.Key == "X-Collection-Skip").Value;
            var takeIEnumerable = response.Headers.FirstOrDefault(p => p.Key == "X-Collection-Take").Value;

            // Missing headers and unparsable values both leave 0, because TryParse writes 0 when
            // it fails. For example, Total "120", Skip "20" and no Take give (body, 120, 20, 0).
            int total = 0;
            int skip = 0;
            int take = 0;
            if (totalIEnumerable != null && totalIEnumerable.ToList().Count > 0)
            {
                int.TryParse(totalIEnumerable.ToList()[0], out total);
            }

            if (skipIEnumerable != null && skipIEnumerable.ToList().Count > 0)
            {
                int.TryParse(skipIEnumerable.ToList()[0], out skip);
            }

            if (takeIEnumerable != null && takeIEnumerable.ToList().Count > 0)
            {
                int.TryParse(takeIEnumerable.ToList()[0], out take);
            }
            var t = response.Content.ReadAsAsync<T>().Result;
            return Tuple.Create(t, total, skip, take);
        }

        public U Post<T, U>(string requestUri, T t) where T : class where U : class
        {
            if (NativeMethods.InternetDisconnected())
            {
                throw new RestException(RestResultCode.InternetNotConnecting);
            }
            // PostAsJsonAsync serializes t as a JSON body. The reply is deserialized as U.
            var response = this.PostAsJsonAsync(requestUri, t).Result;
            response.CustomEnsureSuccessStatusCode();
            return response.Content.ReadAsAsync<U>().Result;
        }

        public async Task<U> PostAsync<T, U>(string requestUri, T t) where T : class where U : class
        {
            if (NativeMethods.InternetDisconnected())
            {
                throw new RestException(RestResultCode.InternetNotConnecting);
            }
            var response = await this.PostAsJsonAsync(requestUri, t);
            response.CustomEnsureSuccessStatusCode();
            return await response.Content.ReadAsAsync<U>();
        }

        public bool Delete(string requestUri)
        {
            if (NativeMethods.InternetDisconnected())
            {
                throw new RestException(RestResultCode.InternetNotConnecting);
            }
            var response = base.DeleteAsync(requestUri).Result;
            response.CustomEnsureSuccessStatusCode();
            // This reports the success flag after the status check has already run on the
            // response.
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// The new modifier hides HttpClient.DeleteAsync(string). Calls made through a RestClient
        /// reference get this bool version, while calls through an HttpClient reference still get
        /// the base method, which returns the raw response.
        /// </summary>
        public new async Task<bool> DeleteAsync(string requestUri)
        {
            if (NativeMethods.InternetDisconnected())
            {
                throw new RestException(RestResultCode.InternetNotConnecting);
            }
            var response = await base.DeleteAsync(requestUri);
            response.CustomEnsureSuccessStatusCode();
            return response.IsSuccessStatusCode;
        }
    }
}
