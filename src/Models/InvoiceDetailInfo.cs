/*
 * One line item of an invoice.
 */
using Newtonsoft.Json;

namespace SignInvoice.Models
{
    /// <summary>
    /// Every number is nullable, so a key that is missing from the JSON or set to null leaves its
    /// property null rather than zero.
    /// </summary>
    public class InvoiceDetailInfo
    {
        [JsonProperty("productName")]
        public string ProductName { get; set; }

        [JsonProperty("unit")]
        public string Unit { get; set; }

        [JsonProperty("quantity")]
        public decimal? Quantity { get; set; }

        [JsonProperty("price")]
        public decimal? Price { get; set; }

        [JsonProperty("total")]
        public decimal? Total { get; set; }

        [JsonProperty("taxId")]
        public int? TaxId { get; set; }

        [JsonProperty("amountTax")]
        public decimal? AmountTax { get; set; }
    }
}
