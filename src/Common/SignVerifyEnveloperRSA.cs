/*
 * Fills an invoice XML template with data from an InvoiceInfo, signs it with an RSA key as an
 * enveloped XML-DSig signature, and writes the result to a new file. SignXmlFile1 loads the
 * template and writes header fields from the path-to-value map built by InitPathNodeData through
 * AppendInvoiceInfo. It then adds line items and the seller signature block, and only after all
 * edits computes the signature over the element whose id is "data". SignXmlFile signs an already
 * prepared file for caller-chosen references and embeds a certificate instead of the raw key. Both
 * return the output path, or log the exception and return an empty string.
 */
using SignInvoice.Extensions;
using SignInvoice.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;

namespace SignInvoice.Common
{
    public class SignVerifyEnveloperRSA
    {
        /// <summary>
        /// Custom numeric pattern handed to FomatMonney together with en-US number formatting for
        /// every amount; under standard .NET formatting "#,###" groups thousands with commas, so
        /// 1234567 becomes "1,234,567".
        /// </summary>
        private static string stringFomat = "#,###";

        /// <summary>
        /// The template must have /inv:invoice/inv:invoiceData with an inv:items child, a direct
        /// child of the root with id="data", and an element with id="signatures". If the items node
        /// or the signatures element is missing, a step throws and the method returns an empty
        /// string.
        /// </summary>
        public static string SignXmlFile1(string FileName, string SignedFileName, RSA Key, InvoiceInfo invoiceInfo, string signedBy, string companyTaxCode)
        {
            try
            {
                // Has no leading slash, so it is evaluated from the document node and reaches the
                // same nodes as the absolute paths built in InitPathNodeData; it is used only for
                // the items path.
                string rootPath = "inv:invoice/inv:invoiceData/";
                // Built before the file is loaded; its keys are XPath expressions that rely on the
                // inv prefix registered below.
                Dictionary<string, object> pathNodeAndDataMap = InitPathNodeData(invoiceInfo, signedBy);
                string invURI = "http://laphoadon.gdt.gov.vn/2014/09/invoicexml/v1";
                XmlDocument originalDoc = new XmlDocument();
                // Whitespace-only text from the template's indentation is dropped on load, so it
                // is neither digested nor written out.
                originalDoc.PreserveWhitespace = false;
                // With XmlResolver set to null, external DTDs and entities named in the template
                // are not fetched while loading.
                using (var reader = new XmlTextReader(FileName) { XmlResolver = null })
                    originalDoc.Load(reader);
                // Every XPath used by the helpers uses the inv prefix, so it must be bound to the
                // same URI the template's elements use, or the selections find nothing.
                XmlNamespaceManager invNsmgr = new XmlNamespaceManager(originalDoc.NameTable);
                invNsmgr.AddNamespace("inv", invURI);

                // Declares the inv prefix on the root element so it is in scope for all the inv
                // elements created below.
                originalDoc.DocumentElement.SetAttribute("xmlns:inv", invURI);

                // All three edits must finish before the SignedXml is built and computed, because
                // the digest covers the document as it stands when ComputeSignature runs; any
                // later change inside the data element would break verification.
                AppendInvoiceInfo(originalDoc, invNsmgr, pathNodeAndDataMap);
                AppendInvoiceItems(originalDoc, invNsmgr, invURI, rootPath + "inv:items", invoiceInfo.InvoiceDetail);
                AppendSignatrueSellerInfo(originalDoc, invNsmgr, invURI, signedBy, companyTaxCode);


                // SignedXml works on the live document, so the signature is computed over the
                // edited content, not over the original file.
                SignedXml signedXml = new SignedXml(originalDoc);
                signedXml.SigningKey = Key;
                Reference reference = new Reference();
                // SignedXml resolves "#data" to the element whose id attribute is "data", and only
                // that subtree is digested; inv:chuky1 is inserted beside it, not inside it, so it
                // is outside this reference.
                reference.Uri = "#data"; // id của node data cần ký
                // The enveloped transform strips any Signature element within the referenced
                // subtree before digesting, so the digest stays stable even if the signatures
                // container lies inside the data element.
                XmlDsigEnvelopedSignatureTransform env = new XmlDsigEnvelopedSignatureTransform();
                reference.AddTransform(env);
                signedXml.AddReference(reference);
                // Add an RSAKeyValue KeyInfo (optional; helps recipient find key to validate).
                KeyInfo keyInfo = new KeyInfo();
                // RSAKeyValue carries only the public modulus and exponent of Key, enough for a
                // verifier to check the signature without a certificate.
                keyInfo.AddClause(new RSAKeyValue(Key));
                signedXml.KeyInfo = keyInfo;
                // Compute the signature.
                signedXml.ComputeSignature();

                // Get the XML representation of the signature and save
                // it to an XmlElement object.
                XmlElement signResult = signedXml.GetXml();
                // The signature is inserted only after it has been computed, so adding it does not
                // change the digest. If no element has id="signatures", the next AppendChild
                // throws and the method returns an empty string.
                XmlNode signatrueNode = GetElementById(originalDoc, "signatures", invNsmgr);
                //Add Node Sign in File
                signatrueNode.AppendChild(originalDoc.ImportNode(signResult, true));


                //Delete xml header before save file
                if (originalDoc.FirstChild is XmlDeclaration)
                {
                    // The XML declaration is removed only from the output; it is outside the
                    // signed element, so removing it does not affect the signature.
                    originalDoc.RemoveChild(originalDoc.FirstChild);
                }
                // Save the signed XML document to a file specified
                // using the passed string.
                XmlTextWriter xmltw = new XmlTextWriter(SignedFileName, new UTF8Encoding(true));
                // This writer was created with UTF8Encoding(true), so the file starts with a byte
                // order mark, unlike the output of SignXmlFile.
                originalDoc.WriteTo(xmltw);
                xmltw.Close();
                return SignedFileName;

            }
            catch (Exception ex)
            {
                // Every failure, from a bad template path to a signing error, ends here; callers
                // detect failure by the empty string, not by an exception.
                Logger.Default.Error(ex);
                return string.Empty;
            }
        }


        /// <summary>
        /// Builds &lt;inv:chuky1 id="chuky1"&gt; holding signedBy and taxCode and places it right
        /// after the id="data" element. InsertAfter on the root requires that element to be a
        /// direct child of the root, otherwise it throws ArgumentException; when no such element
        /// exists, the null reference makes InsertAfter put chuky1 first among the root's children.
        /// </summary>
        private static void AppendSignatrueSellerInfo(XmlDocument doc, XmlNamespaceManager nsmgr, string xmlns, string signedBy, string companyTaxCode)
        {
            XmlNode dataNode = GetElementById(doc, "data", nsmgr);
            XmlElement chuKyNode = doc.CreateElement("inv", "chuky1", xmlns);
            // Gives the block an id attribute of the same form as the data node, so GetElementById
            // can find it.
            chuKyNode.SetAttribute("id", "chuky1");

            XmlElement signedByEl = doc.CreateElement("inv", "signedBy", xmlns);
            XmlElement taxCodeEl = doc.CreateElement("inv", "taxCode", xmlns);
            signedByEl.InnerText = signedBy;
            taxCodeEl.InnerText = companyTaxCode;

            chuKyNode.AppendChild(signedByEl);
            chuKyNode.AppendChild(taxCodeEl);
            doc.DocumentElement.InsertAfter(chuKyNode, dataNode);
        }

        /// <summary>
        /// Returns the first element in document order, at any depth and in any namespace, whose id
        /// attribute equals the argument, or null when none does. The id is placed between single
        /// quotes in the XPath, so it must not itself contain a single quote.
        /// </summary>
        private static XmlNode GetElementById(XmlDocument doc, string id, XmlNamespaceManager nsmgr)
        {
            return doc.SelectSingleNode($"//*[@id='{id}']", nsmgr);
        }

        /// <summary>
        /// Appends one inv:item per detail entry under the node at nodePath, after any children the
        /// template already has there. A missing items node makes the first AppendChild throw, and
        /// a null list throws as well.
        /// </summary>
        private static void AppendInvoiceItems(XmlDocument doc,
            XmlNamespaceManager nsmgr,
            string xmlns,
            string nodePath,
            List<InvoiceDetailInfo> invoiceDetail)
        {
            // Captured by the lambda and incremented after each item, so lineNumber runs 1, 2, 3
            // in list order.
            var count = 1;
            var cultureInfo = CultureInfo.GetCultureInfo("en-US");
            var itemsNode = doc.SelectSingleNode(nodePath, nsmgr);

            invoiceDetail.ForEach((iv) =>
            {
                XmlElement itemNode = doc.CreateElement("inv", "item", xmlns);
                itemsNode.AppendChild(itemNode);
                // Child elements are appended in this fixed order, which is the order they appear
                // in the output.
                AddInvoiceItemData(itemNode, doc.CreateElement("inv", "lineNumber", xmlns), count.ToString());
                AddInvoiceItemData(itemNode, doc.CreateElement("inv", "itemCode", xmlns), "");
                AddInvoiceItemData(itemNode, doc.CreateElement("inv", "itemName", xmlns), iv.ProductName);
                AddInvoiceItemData(itemNode, doc.CreateElement("inv", "unitCode", xmlns), iv.Unit);
                AddInvoiceItemData(itemNode, doc.CreateElement("inv", "unitName", xmlns), iv.Unit);
                AddInvoiceItemData(itemNode, doc.CreateElement("inv", "quantity", xmlns), iv.Quantity.FomatMonney(cultureInfo.NumberFormat, stringFomat));
                AddInvoiceItemData(itemNode, doc.CreateElement("inv", "unitPrice", xmlns), iv.Price.FomatMonney(cultureInfo.NumberFormat, stringFomat));
                AddInvoiceItemData(itemNode, doc.CreateElement("inv", "itemTotalAmountWithoutVat", xmlns), iv.Total.FomatMonney(cultureInfo.NumberFormat, stringFomat));
                // vatAmount and vatDisplay are written only when TaxId has a value; for an untaxed
                // line both elements are left out entirely rather than left empty.
                if (iv.TaxId.HasValue)
                {
                    AddInvoiceItemData(itemNode, doc.CreateElement("inv", "vatAmount", xmlns), iv.AmountTax.FomatMonney(cultureInfo.NumberFormat, stringFomat));
                    AddInvoiceItemData(itemNode, doc.CreateElement("inv", "vatDisplay", xmlns), "");
                }
                count++;
            });
        }

        /// <summary>
        /// Sets the text and then attaches dataEle as the last child of itemEle, so the call order
        /// in AppendInvoiceItems sets the element order.
        /// </summary>
        private static void AddInvoiceItemData(XmlElement itemEle, XmlElement dataEle, string data)
        {
            dataEle.InnerText = data;
            itemEle.AppendChild(dataEle);
        }

        /// <summary>
        /// For each path, a null value leaves the template text as it is, while any other value,
        /// including an empty string, overwrites every matching node. For example,
        /// currencyRateInwords (null) keeps the template text, but discountAmount ("") is cleared.
        /// Paths that match nothing are skipped without error.
        /// </summary>
        private static void AppendInvoiceInfo(XmlDocument doc, XmlNamespaceManager nsmgr, Dictionary<string, object> pathNodeAndDataMap)
        {
            foreach (var item in pathNodeAndDataMap)
            {
                var invoicePath = item.Key;
                var data = item.Value;

                if (data != null)
                {
                    foreach (XmlNode node in doc.SelectNodes(invoicePath, nsmgr))
                    {
                        // Assigning InnerText replaces all children of the node, including any
                        // nested elements, with a single text node.
                        node.InnerText = data.ToString();
                    }
                }

            }
        }

        /// <summary>
        /// Maps absolute XPath paths to the values written by AppendInvoiceInfo. Dictionary.Add
        /// throws on a duplicate key, so each path can appear only once.
        /// </summary>
        private static Dictionary<string, object> InitPathNodeData(InvoiceInfo invoiceInfo, string signedBy)
        {
            var cultureInfo = CultureInfo.GetCultureInfo("en-US");
            Dictionary<string, object> pathNodeValue = new Dictionary<string, object>();
            string rootPath = "/inv:invoice/inv:invoiceData/";

            pathNodeValue.Add(rootPath + "inv:invoiceAppRecordId", invoiceInfo.Id);
            pathNodeValue.Add(rootPath + "inv:invoiceType", invoiceInfo.InvoiceType);
            pathNodeValue.Add(rootPath + "inv:templateCode", invoiceInfo.InvoiceCode);
            pathNodeValue.Add(rootPath + "inv:invoiceSeries", invoiceInfo.Symbol);
            pathNodeValue.Add(rootPath + "inv:invoiceNumber", invoiceInfo.No);
            pathNodeValue.Add(rootPath + "inv:invoiceName", "HDGTT");
            pathNodeValue.Add(rootPath + "inv:signedBy", signedBy);
            // The "s" format gives the sortable pattern yyyy-MM-ddTHH:mm:ss with no time zone, and
            // the same Created value fills the issued, signed and submitted dates.
            pathNodeValue.Add(rootPath + "inv:invoiceIssuedDate", string.Format("{0:s}", invoiceInfo.Created));
            pathNodeValue.Add(rootPath + "inv:signedDate", string.Format("{0:s}", invoiceInfo.Created));
            pathNodeValue.Add(rootPath + "inv:submittedDate", string.Format("{0:s}", invoiceInfo.Created));
            // A null Currency is written as "VND".
            pathNodeValue.Add(rootPath + "inv:currencyCode", invoiceInfo.Currency ?? "VND");
            pathNodeValue.Add(rootPath + "inv:currencyRate", invoiceInfo.CurrencyRate.FomatMonney(cultureInfo.NumberFormat, stringFomat));
            // Entries with null leave the template's text for that node unchanged.
            pathNodeValue.Add(rootPath + "inv:currencyRateInwords", null);
            pathNodeValue.Add(rootPath + "inv:rate", invoiceInfo.Rate.FomatMonney(cultureInfo.NumberFormat, stringFomat));
            pathNodeValue.Add(rootPath + "inv:privateNo", invoiceInfo.PrivateNo);
            // Without a ContractDate the empty string clears the node, unlike a null entry, which
            // would leave the template text.
            pathNodeValue.Add(rootPath + "inv:contractDate", invoiceInfo.ContractDate.HasValue ? string.Format("{0:s}", invoiceInfo.ContractDate) : "");
            pathNodeValue.Add(rootPath + "inv:contractNo", invoiceInfo.ContractNo);
            pathNodeValue.Add(rootPath + "inv:contractNote", invoiceInfo.ContractNote);
            pathNodeValue.Add(rootPath + "inv:typeTransit", invoiceInfo.TypeTransit);
            pathNodeValue.Add(rootPath + "inv:contractTransit", invoiceInfo.ContractTransit);
            pathNodeValue.Add(rootPath + "inv:about", invoiceInfo.About);
            pathNodeValue.Add(rootPath + "inv:storeIn", invoiceInfo.StoreIn);
            pathNodeValue.Add(rootPath + "inv:storeOut", invoiceInfo.StoreOut);
            pathNodeValue.Add(rootPath + "inv:invoiceNote", invoiceInfo.Note);
            pathNodeValue.Add(rootPath + "inv:replacedTemplateCode", null);
            pathNodeValue.Add(rootPath + "inv:replacedInvoiceSeries", null);
            pathNodeValue.Add(rootPath + "inv:replacedInvoiceNumber", null);
            pathNodeValue.Add(rootPath + "inv:companyId", invoiceInfo.CompanyId);
            pathNodeValue.Add(rootPath + "inv:adjustmentType", null);
            pathNodeValue.Add(rootPath + "inv:payments/inv:payment/inv:paymentMethodName", invoiceInfo.TypePayment);


            pathNodeValue.Add(rootPath + "inv:sellerLegalName", invoiceInfo.CompanyName);
            pathNodeValue.Add(rootPath + "inv:sellerTaxCode", invoiceInfo.TaxCode);
            pathNodeValue.Add(rootPath + "inv:sellerAddressLine", invoiceInfo.Address);
            pathNodeValue.Add(rootPath + "inv:sellerPhoneNumber", invoiceInfo.Mobile);
            pathNodeValue.Add(rootPath + "inv:sellerFaxNumber", invoiceInfo.Fax);
            pathNodeValue.Add(rootPath + "inv:sellerEmail", invoiceInfo.Email);
            pathNodeValue.Add(rootPath + "inv:sellerBankName", invoiceInfo.BankName);
            pathNodeValue.Add(rootPath + "inv:sellerBankAccount", invoiceInfo.BankAccount);

            // CustomerName fills both the display name and the legal name of the buyer.
            pathNodeValue.Add(rootPath + "inv:buyerDisplayName", invoiceInfo.CustomerName);
            pathNodeValue.Add(rootPath + "inv:buyerLegalName", invoiceInfo.CustomerName);
            pathNodeValue.Add(rootPath + "inv:buyerTaxCode", invoiceInfo.CustomerTaxCode);
            pathNodeValue.Add(rootPath + "inv:buyerAddressLine", invoiceInfo.CustomerAddress);
            pathNodeValue.Add(rootPath + "inv:buyerPhoneNumber", invoiceInfo.CustomerTel);
            pathNodeValue.Add(rootPath + "inv:buyerFaxNumber", null);
            pathNodeValue.Add(rootPath + "inv:buyerEmail", invoiceInfo.CustomerEmail);
            pathNodeValue.Add(rootPath + "inv:buyerBankName", invoiceInfo.CustomerBankName);
            pathNodeValue.Add(rootPath + "inv:buyerBankAccount", invoiceInfo.CustomerBankAccount);

            pathNodeValue.Add(rootPath + "inv:invoiceTaxBreakdowns/inv:invoiceTaxBreakdown/inv:vatPercentage", null);
            pathNodeValue.Add(rootPath + "inv:invoiceTaxBreakdowns/inv:invoiceTaxBreakdown/inv:vatPercentageDisplay", null);
            pathNodeValue.Add(rootPath + "inv:invoiceTaxBreakdowns/inv:invoiceTaxBreakdown/inv:vatTaxableAmount", invoiceInfo.TotalTax.FomatMonney(cultureInfo.NumberFormat, stringFomat));


            pathNodeValue.Add(rootPath + "inv:invoiceTaxOther/inv:taxOtherPercentage", null);
            pathNodeValue.Add(rootPath + "inv:invoiceTaxOther/inv:taxOtherPercentageDisplay", null);
            pathNodeValue.Add(rootPath + "inv:invoiceTaxOther/inv:taxOtherTotal", invoiceInfo.TotalTaxOther.FomatMonney(cultureInfo.NumberFormat, stringFomat));
            pathNodeValue.Add(rootPath + "inv:invoiceTaxOther/inv:taxOtherTotalUsd", invoiceInfo.TotalTaxOtherUSD.FomatMonney(cultureInfo.NumberFormat, stringFomat));


            pathNodeValue.Add(rootPath + "inv:costOther", invoiceInfo.costOther.FomatMonney(cultureInfo.NumberFormat, stringFomat));
            pathNodeValue.Add(rootPath + "inv:costOtherAir", invoiceInfo.CostOtherAir.FomatMonney(cultureInfo.NumberFormat, stringFomat));
            pathNodeValue.Add(rootPath + "inv:totalTicket", invoiceInfo.TotalTicket.FomatMonney(cultureInfo.NumberFormat, stringFomat));
            pathNodeValue.Add(rootPath + "inv:totalTicketUsd", invoiceInfo.TotalTicketUSD.FomatMonney(cultureInfo.NumberFormat, stringFomat));


            // Total fills both the sum of line amounts and the total without VAT.
            pathNodeValue.Add(rootPath + "inv:sumOfTotalLineAmountWithoutVAT", invoiceInfo.Total.FomatMonney(cultureInfo.NumberFormat, stringFomat));
            pathNodeValue.Add(rootPath + "inv:totalAmountWithoutVAT", invoiceInfo.Total.FomatMonney(cultureInfo.NumberFormat, stringFomat));
            pathNodeValue.Add(rootPath + "inv:totalAmountWithoutVATUsd", invoiceInfo.TotalUSD.FomatMonney(cultureInfo.NumberFormat, stringFomat));
            pathNodeValue.Add(rootPath + "inv:totalVATAmount", invoiceInfo.TotalTax.FomatMonney(cultureInfo.NumberFormat, stringFomat));
            pathNodeValue.Add(rootPath + "inv:totalVATAmountUsd", invoiceInfo.TotalTaxUSD.FomatMonney(cultureInfo.NumberFormat, stringFomat));


            pathNodeValue.Add(rootPath + "inv:totalAmountWithVAT", invoiceInfo.Sum.FomatMonney(cultureInfo.NumberFormat, stringFomat));
            pathNodeValue.Add(rootPath + "inv:totalAmountWithVATUsd", invoiceInfo.SumUSD.FomatMonney(cultureInfo.NumberFormat, stringFomat));
            // Empty strings here clear the template text, while the null entries below leave it
            // unchanged.
            pathNodeValue.Add(rootPath + "inv:totalAmountWithVATInWords", "");
            pathNodeValue.Add(rootPath + "inv:discountAmount", "");
            pathNodeValue.Add(rootPath + "inv:discountAmountUsd", null);
            pathNodeValue.Add(rootPath + "inv:isDiscountAmtPos", null);

            return pathNodeValue;
        }
        /// <summary>
        /// Signs an existing file without editing its content: it adds one Reference per entry of
        /// ElementsToSign (for example "" for the whole document or "#id" for one element) and
        /// embeds the certificate as X509Data. The signature is appended as the last child of the
        /// root element.
        /// </summary>
        public static string SignXmlFile(string fileName,
            string signedFileName,
            RSA Key,
            string[] ElementsToSign,
            System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
        {
            try
            {
                // These throws happen inside the try, so a missing argument is logged and yields
                // an empty string like any other failure; certificate is not checked here.
                if (fileName == null)
                    throw new ArgumentNullException("FileName");
                if (signedFileName == null)
                    throw new ArgumentNullException("SignedFileName");
                if (Key == null)
                    throw new ArgumentNullException("Key");
                if (ElementsToSign == null)
                    throw new ArgumentNullException("ElementsToSign");

                // Create a new XML document.
                XmlDocument doc = new XmlDocument();

                // Format the document to ignore white spaces.
                doc.PreserveWhitespace = false;

                // Load the document with file content.
                using (var reader = new XmlTextReader(fileName) { XmlResolver = null })
                    doc.Load(reader);

                // Create a SignedXml object.
                SignedXml signedXml = new SignedXml(doc);

                // Add the key to the SignedXml document.
                signedXml.SigningKey = Key;

                // Specify the transform to apply to the document.
                foreach (string elementToSign in ElementsToSign)
                {
                    Reference reference = new Reference();
                    reference.Uri = elementToSign;

                    // Add the transform to the reference.
                    XmlDsigEnvelopedSignatureTransform envelop = new XmlDsigEnvelopedSignatureTransform();
                    // For a "" reference the enveloped transform is what keeps the Signature
                    // appended into the root out of its own digest.
                    reference.AddTransform(envelop);
                    signedXml.AddReference(reference);
                }

                KeyInfo keyInfo = new KeyInfo();
                // KeyInfo carries the certificate rather than a bare RSAKeyValue, so verifiers get
                // the certificate along with the public key.
                KeyInfoX509Data keyInfoX509Data = new KeyInfoX509Data(certificate);

                keyInfo.AddClause(keyInfoX509Data);
                signedXml.KeyInfo = keyInfo;


                // Compute the signature.
                signedXml.ComputeSignature();

                // Get the XML representation of the signature and save
                // it to an XmlElement object.
                XmlElement signResult = signedXml.GetXml();


                //Add Node Sign in File
                doc.DocumentElement.AppendChild(doc.ImportNode(signResult, true));


                //Delete xml header before save file
                if (doc.FirstChild is XmlDeclaration)
                {
                    // The declaration is outside the canonicalized content, so removing it after
                    // signing does not affect the digest.
                    doc.RemoveChild(doc.FirstChild);
                }
                // Save the signed XML document to a file specified
                // using the passed string.
                XmlTextWriter xmltw = new XmlTextWriter(signedFileName, new UTF8Encoding(false));
                // The writer was created with UTF8Encoding(false), so this file has no byte order
                // mark, unlike the output of SignXmlFile1.
                doc.WriteTo(xmltw);
                xmltw.Close();
                return signedFileName;
            }
            catch (Exception ex)
            {
                // Argument errors, load errors and signing errors all end here with an empty
                // string as the result.
                Logger.Default.Error(ex);
                return string.Empty;
            }
        }
    }
}
