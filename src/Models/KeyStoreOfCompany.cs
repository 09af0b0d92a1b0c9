/*
 * The signing certificate registered for a company, identified by its serial number.
 */
using Newtonsoft.Json;

namespace SignInvoice.Models
{
    public class KeyStoreOfCompany
    {
        [JsonProperty("companyId")]
        public int CompanyId { get; set; }

        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("sha")]
        public bool Sha { get; set; }
    }
}
