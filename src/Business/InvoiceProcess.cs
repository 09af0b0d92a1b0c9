/*
 * Forwards each release request to RestApiService through a thin layer: every method takes the
 * caller's token, replaces the shared static client with one built from it, and sends one request.
 * The two download methods first make sure the target folder exists. They then name the file from
 * the invoice id and number, and return that path once the download task completes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SignInvoice.Models;
using SignInvoice.Service;
using SignInvoice.Common;
using System.IO;

namespace SignInvoice.Business
{
    public static class InvoiceProcess
    {
        private static RestApiService _apiService;
        public static AccountInfo GetAccountInfo(string token)
        {
            _apiService = new RestApiService(token);
            return _apiService.GetAccoutInfo(token);
        }
        public static async Task< string> DownloadFileInvoices(string token,int invoiceId, string invoiceNo, string fullPathFile)
        {
            _apiService = new RestApiService(token);
            // The argument is a folder path, so File.Exists is false for it and CreateDirectory
            // runs each time, doing nothing when the folder already exists.
            if (!File.Exists(fullPathFile))
            {
                Directory.CreateDirectory(fullPathFile);
            }
            // Example: invoice 15 with number 0000123 is saved as 15_0000123_sign.pdf inside that
            // folder.
            fullPathFile = Path.Combine(fullPathFile, $"{invoiceId}_{invoiceNo}_sign.pdf");
            await _apiService.GetFileInvoices(invoiceId, fullPathFile);
            return fullPathFile;
        }
        public static async Task<string> DownLoadXMLFile(string token,int invoiceId, string invoiceNo, string fullPathFile)
        {
            _apiService = new RestApiService(token);
            if (!File.Exists(fullPathFile))
            {
                Directory.CreateDirectory(fullPathFile);
            }
            // Same naming without the suffix, e.g. 15_0000123.xml.
            fullPathFile = Path.Combine(fullPathFile, $"{invoiceId}_{invoiceNo}.xml");
            await _apiService.DownloadFileXml(invoiceId, fullPathFile);
            return fullPathFile;
        }
        public static void UploadInvoiceSigned(string token,int releaseId, FileUnits files, bool isClientSign = false)
        {
            _apiService = new RestApiService(token);
            _apiService.UploadMutileFile(files, releaseId, isClientSign);
        }
        public static List<InvoicesRelease> GetInvoicesRelease(string token, int releaseId)
        {
            _apiService = new RestApiService(token);
            return _apiService.GetInvoicesRelease(releaseId);
        }
        public static async Task<RestResultCode> UpdataStatusInvoicesRelease(string token, int releaseId, StatusReleaseInvoice statusInvoicesRelease)
        {
            _apiService = new RestApiService(token);
            // The service's result code is passed through unchanged; callers decide what a code
            // other than NoError means.
            return await _apiService.UpdateStatusReleaseInvoice(releaseId, statusInvoicesRelease);
        }
        public static InvoiceClientSign GetInvoicesOfClient(string token, int invoiceId)
        {
            _apiService = new RestApiService(token);
            return _apiService.GetInvoicesOfClient(invoiceId);
        }
    }
}
