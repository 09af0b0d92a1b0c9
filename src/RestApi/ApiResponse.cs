/*
 * The envelope of every JSON answer of the web service: a result code, a message and the data.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using SignInvoice.Common;

namespace SignInvoice.RestApi
{
    public class ApiResponse
    {
        [JsonProperty("code")]
        public RestResultCode Code { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }
    }

    public class ApiResponse<T> : ApiResponse
    {
        [JsonProperty("data")]
        public T Data { get; set; }
    }

    public class ApiResponseList<T> : ApiResponse
    {
        [JsonProperty("data")]
        public List<T> Data { get; set; }
    }
}
