/*
 * Holds one invoice as it is exchanged in JSON: header, seller and buyer details, totals in the
 * invoice currency and in USD, contract and transport fields, and its line items. Newtonsoft.Json
 * binds each property by its JsonProperty name rather than its C# name, so several of them differ,
 * and the four date properties go through JsonDateConverterString as day/month/year text.
 */
using System;
using Newtonsoft.Json;
using SignInvoice.Common;
using System.Collections.Generic;

namespace SignInvoice.Models
{
    public class InvoiceInfo
    {
        /// <summary>
        /// Never read from or written to JSON, so it can only be set in code.
        /// </summary>
        [JsonIgnore]
        public int? CompanyId { get; set; }

        /// <summary>
        /// Non-nullable, so a missing id deserializes as 0, and a JSON null makes deserialization
        /// fail.
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        /// Carries the JSON invoiceTemplateId; TemplateId reads the separate templateId, and
        /// Pattern reads invoiceTemplateCode.
        /// </summary>
        [JsonProperty("invoiceTemplateId")]
        public int RegisterTemplateId { get; set; }

        /// <summary>
        /// Named customerId in JSON, and null when no customer id is sent.
        /// </summary>
        [JsonProperty("customerId")]
        public int? ClientId { get; set; }

        [JsonProperty("symbol")]
        public string Symbol { get; set; }
        [JsonProperty("no")]
        public string No { get; set; }

        [JsonProperty("customerName")]
        public string CustomerName { get; set; }
        [JsonProperty("customerCode")]
        public string CustomerCode { get; set; }
        [JsonProperty("companyName")]
        public string CompanyName { get; set; }

        [JsonProperty("taxCode")]
        public string TaxCode { get; set; }

        [JsonProperty("address")]
        public string Address { get; set; }

        [JsonProperty("mobile")]
        public string Mobile { get; set; }

        [JsonProperty("fax")]
        public string Fax { get; set; }

        [JsonProperty("bankAccount")]
        public string BankAccount { get; set; }

        [JsonProperty("bankName")]
        public string BankName { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("invoiceCode")]
        public string InvoiceCode { get; set; }

    
        [JsonProperty("customerBankAccount")]
        public string CustomerBankAccount { get; set; }
        [JsonProperty("customerBankName")]
        public string CustomerBankName { get; set; }
        [JsonProperty("customerAddress")]
        public string CustomerAddress { get; set; }
        [JsonProperty("customerTaxCode")]
        public string CustomerTaxCode { get; set; }
        [JsonProperty("customerEmail")]
        public string CustomerEmail { get; set; }
        [JsonProperty("customerTel")]
        public string CustomerTel { get; set; }
        /// <summary>
        /// Non-nullable like Id, so an absent typePayment reads as 0.
        /// </summary>
        [JsonProperty("typePayment")]
        public int TypePayment { get; set; }
        [JsonProperty("paymentStatus")]
        public bool? PaymentStatus { get; set; }
        [JsonProperty("note")]
        public string Note { get; set; }



        [JsonProperty("taxId")]
        public int? TaxId { get; set; }

        [JsonProperty("taxTotal")]
        public decimal? TotalTax { get; set; }

        /// <summary>
        /// The amounts are nullable, so an absent amount stays null rather than becoming zero.
        /// </summary>
        [JsonProperty("total")]
        public decimal? Total { get; set; }

        [JsonProperty("totalDiscount")]
        public decimal? TotalDiscount { get; set; }

        [JsonProperty("sum")]
        public decimal? Sum { get; set; }

        //For create invoice
        [JsonConverter(typeof(JsonDateConverterString)), JsonProperty("invoiceDate")]
        public DateTime? Created { get; set; }

        [JsonProperty("invoiceType")]
        public int? InvoiceType { get; set; }

        [JsonProperty("templateType")]
        public int? TemplateType { get; set; }

        /// <summary>
        /// Stays null when items is absent, because no empty list is created here.
        /// </summary>
        [JsonProperty("items")]
        public List<InvoiceDetailInfo> InvoiceDetail { get; set; }
        /// <summary>
        /// Kept out of JSON, like CompanyId.
        /// </summary>
        [JsonIgnore]
        public bool VerificationTax { get; set; }
        [JsonProperty("privateNo")]
        public string PrivateNo { get; set; }
        [JsonProperty("contractNo")]
        public string ContractNo { get; set; }
        /// <summary>
        /// Written as dd/MM/yyyy text; blank or null text reads back as null.
        /// </summary>
        [JsonProperty("contractDate"), JsonConverter(typeof(JsonDateConverterString))]
        public DateTime? ContractDate { get; set; }
        [JsonProperty("contractNote")]
        public string ContractNote { get; set; }
        [JsonProperty("about")]
        public string About { get; set; }
        [JsonProperty("typeTransit")]
        public string TypeTransit { get; set; }
        [JsonProperty("contractTransit")]
        public string ContractTransit { get; set; }
        [JsonProperty("storeOut")]
        public string StoreOut { get; set; }
        [JsonProperty("storeIn")]
        public string StoreIn { get; set; }
        [JsonProperty("rate")]
        public decimal? Rate { get; set; }
        [JsonProperty("currencyRate")]
        public decimal? CurrencyRate { get; set; }
        [JsonProperty("currency")]
        public string Currency { get; set; }

        /// <summary>
        /// These are the USD counterparts of the tax, total, sum and discount amounts; nothing here
        /// derives them from the main amounts and the rate.
        /// </summary>
        [JsonProperty("taxTotalUsd")]
        public decimal? TotalTaxUSD { get; set; }

        [JsonProperty("totalUsd")]
        public decimal? TotalUSD { get; set; }

        [JsonProperty("sumUsd")]
        public decimal? SumUSD { get; set; }

        [JsonProperty("totalDiscountUsd")]
        public decimal? TotalDiscountUSD { get; set; }


        /// <summary>
        /// The lowercase property name is used as it stands; JSON binding goes through costOther.
        /// </summary>
        [JsonProperty("costOther")]
        public decimal? costOther { get; set; }
        [JsonProperty("costOtherAir")]
        public decimal? CostOtherAir { get; set; }
        [JsonProperty("taxOtherId")]
        public int? TaxOtherId { get; set; }

        [JsonProperty("taxTotalOther")]
        public decimal? TotalTaxOther { get; set; }

        [JsonProperty("taxTotalOtherUsd")]
        public decimal? TotalTaxOtherUSD { get; set; }

        [JsonProperty("totalTicket")]
        public decimal? TotalTicket { get; set; }

        [JsonProperty("totalTicketUsd")]
        public decimal? TotalTicketUSD { get; set; }

        /// <summary>
        /// Both dates share the day/month/year converter, so any time of day is dropped when they
        /// are written.
        /// </summary>
        [JsonProperty("dateFrom"), JsonConverter(typeof(JsonDateConverterString))]
        public DateTime? DateFrom { get; set; }
        [JsonProperty("dateTo"), JsonConverter(typeof(JsonDateConverterString))]
        public DateTime? DateTo { get; set; }
        [JsonProperty("numberNew")]
        public decimal? NumberNew { get; set; }
        /// <summary>
        /// Bound to numberFist, while NumberNew holds the separate numberNew value.
        /// </summary>
        [JsonProperty("numberFist")]
        public decimal? NumberFist { get; set; }
        [JsonProperty("quantity")]
        public decimal? Quantity { get; set; }
        [JsonProperty("noClock")]
        public string NoClock { get; set; }
        /// <summary>
        /// Kept as text, so no numeric parsing happens on read.
        /// </summary>
        [JsonProperty("coefficient")]
        public string Coefficient { get; set; }
        [JsonProperty("invoiceStatus")]
        public int? InvoiceStatus { get; set; }
        [JsonProperty("invoiceTemplateCode")]
        public string Pattern { get; set; }

        [JsonProperty("templateId")]
        public int? TemplateId { get; set; }
    }
}
