/*
 * What the program is started for: the release (or, for a client, the invoice) to sign and the
 * token of the session that asked for it.
 */
using Newtonsoft.Json;

namespace SignInvoice.Models
{
    public class ReleaseInfo
    {
        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("releaseId")]
        public int ReleaseId { get; set; }

        [JsonProperty("isClientSign")]
        public bool IsClientSign { get; set; }
    }
}
