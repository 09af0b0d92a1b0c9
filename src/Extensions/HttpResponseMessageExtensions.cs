/*
 * Turns an HTTP response from the API into either a normal return or a RestException. Both methods
 * block while reading the body and report any non-success HTTP status as
 * RestResultCode.ApiRequestException; they differ in what counts as success for a 2xx response.
 */
using System.Net;
using System.Net.Http;
using Newtonsoft.Json;
using SignInvoice.Common;
using SignInvoice.RestApi;

namespace SignInvoice.Extensions
{
    public static class HttpResponseMessageExtensions
    {
        public static void CustomEnsureSuccessStatusCode(this HttpResponseMessage response)
        {
            if (response.IsSuccessStatusCode)
            {
                // Blocks on the read, then parses the body as an ApiResponse so its result code
                // can be checked.
                var re = response.Content.ReadAsStringAsync().Result;
                var data = JsonConvert.DeserializeObject<ApiResponse>(re);
                // A 2xx response still fails when the body's Code is anything other than NoError,
                // and the body's message is carried in the exception.
                if (data.Code != RestResultCode.NoError)
                {
                    throw new RestException(data.Code, data.Message);
                }
            }
            else
            {
                // The body is disposed before throwing because it is not read on this path.
                if (response.Content != null) response.Content.Dispose();
                throw new RestException(RestResultCode.ApiRequestException);
            }
        }


        public static void CustomEnsureSuccessStatusCodeFile(this HttpResponseMessage response)
        {
            if (response.IsSuccessStatusCode)
            {
                var re = response.Content.ReadAsStringAsync().Result;
                var data = JsonConvert.DeserializeObject<ApiResponse>(re);
                // Only 204 No Content passes; any other 2xx, such as 200, throws with the Code and
                // Message parsed from its body.
                if (response.StatusCode != HttpStatusCode.NoContent)
                {
                    throw new RestException(data.Code, data.Message);
                }
            }
            else
            {
                if (response.Content != null) response.Content.Dispose();
                throw new RestException(RestResultCode.ApiRequestException);
            }
        }
    }
}
