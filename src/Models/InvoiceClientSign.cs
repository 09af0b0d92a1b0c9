/*
 * An invoice that a client signs, with whether the client has signed it already.
 */
using Newtonsoft.Json;

namespace SignInvoice.Models
{
    public class InvoiceClientSign
    {
        [JsonProperty("invoiceId")]
        public int InvoiceId { get; set; }

        [JsonProperty("invoiceNo")]
        public string InvoiceNo { get; set; }

        [JsonProperty("clientSign")]
        public bool ClientSign { get; set; }
    }
}
