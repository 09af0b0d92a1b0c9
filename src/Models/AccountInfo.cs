/*
 * The account that a release token or a login belongs to, with the company it signs for.
 */
using System;
using Newtonsoft.Json;
using SignInvoice.Common;

namespace SignInvoice.Models
{
    public class AccountInfo
    {
        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("company")]
        public CompanyInfo Company { get; set; }
    }

    public class CompanyInfo
    {
        [JsonProperty("id")]
        public int? Id { get; set; }

        [JsonProperty("taxCode")]
        public string TaxCode { get; set; }

        /// <summary>
        /// When set, the signed invoices are merged into one PDF and shown after signing.
        /// </summary>
        [JsonProperty("openFileWhenSign")]
        public bool OpenFileWhenSign { get; set; }

        /// <summary>
        /// When set, a certificate other than the registered one is accepted.
        /// </summary>
        [JsonProperty("checkToken")]
        public bool CheckToken { get; set; }

        [JsonConverter(typeof(JsonDateConverterString)), JsonProperty("currentDate")]
        public DateTime? CurrentDate { get; set; }

        [JsonProperty("verificationTax")]
        public bool VerificationTax { get; set; }
    }
}
