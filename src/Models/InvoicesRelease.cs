/*
 * One invoice of a release, as the service lists it and as its signed status is posted back.
 */
using System;
using Newtonsoft.Json;
using SignInvoice.Common;

namespace SignInvoice.Models
{
    public class InvoicesRelease
    {
        public InvoicesRelease() { }

        public InvoicesRelease(InvoiceClientSign invoiceClientSign)
        {
            this.InvoiceId = invoiceClientSign.InvoiceId;
            this.InvoiceNo = invoiceClientSign.InvoiceNo;
        }

        [JsonProperty("invoiceId")]
        public int InvoiceId { get; set; }

        [JsonProperty("invoiceNo")]
        public string InvoiceNo { get; set; }

        [JsonProperty("verificationCode")]
        public string VerificationCode { get; set; }

        [JsonConverter(typeof(JsonDateConverterString)), JsonProperty("dateRelease")]
        public DateTime? DateRelease { get; set; }

        [JsonProperty("printed")]
        public bool Printed { get; set; }

        [JsonProperty("signed")]
        public bool Signed { get; set; }

        /// <summary>
        /// Local files of the invoice; never sent.
        /// </summary>
        [JsonIgnore]
        public string FullPathFileInvoiceSign { get; set; }

        [JsonIgnore]
        public string FileSign { get; set; }
    }
}
