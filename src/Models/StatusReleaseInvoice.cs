/*
 * The signed status of a release posted back to the service: the signing certificate, its
 * holder and the invoices with their verification codes.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SignInvoice.Models
{
    public class StatusReleaseInvoice
    {
        /// <summary>
        /// The signing certificate as hex text.
        /// </summary>
        [JsonProperty("ssl")]
        public string SSL { get; set; }

        [JsonProperty("tokenCompany")]
        public string TokenCompany { get; set; }

        [JsonProperty("isClientSign")]
        public bool IsClientSign { get; set; }

        [JsonProperty("invoicesRelease")]
        public List<InvoicesRelease> InvoicesRelease { get; set; }
    }
}
