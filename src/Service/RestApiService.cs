/*
 * Wraps a RestClient pointed at the configured API base URI. Each method fills a relative route
 * template with an id or token, sends a GET or POST, and unwraps the ApiResponse envelope,
 * returning either its Data or its Code. Authentication rides in a default request header on the
 * shared client. That header is set either by the token constructor or by a successful LoginAsync,
 * so later calls on the same instance carry it. Multipart uploads send local file parts one by one
 * and delete each part after it is sent.
 */
using Newtonsoft.Json;
using NLog;
using SignInvoice.Business;
using SignInvoice.Common;
using SignInvoice.Models;
using SignInvoice.RestApi;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SignInvoice.Service
{
    public class RestApiService
    {
        /// <summary>
        /// The constructor and LoginAsync both use this header name on the client's default
        /// headers.
        /// </summary>
        const string XAuthenTokenHeader = "X-Authorization-Token";
        /// <summary>
        /// Route templates are relative to the base URI, and string.Format replaces {0} with a
        /// token or id, for example "release/{0}" with 7 gives "release/7".
        /// </summary>
        const string SessionInfo = "session/account-info/{0}";
        const string UploadInvoices = "release/upload-release-invoices/{0}";
        const string ClientUploadInvoices = "release/client-release-invoices/{0}";

        const string UserLogin = "session/login";
        const string keyStores = "keystores/company/{0}";
        const string updatekeyStores = "keystores";
        const string InvoicesRelease = "release/{0}";
        const string FileInvoices = "invoices/print-view/{0}"; 
        const string UpdateStatusRelease = "release/update-status/{0}";
        const string InvoiceOfClient = "invoices/invoice-Of-client/{0}";

        const string URLDownloadXml = "invoices/download-xml/{0}";

        private readonly RestClient _restClient;

        public RestApiService()
        {
            var baseUri = AppConfig.Instance.ApiBaseUri;  
            _restClient = new RestClient(baseUri);
        }
        /// <summary>
        /// Chaining to this() builds the client first, then the token is attached once for every
        /// request from this instance, so a caller holding a token need not call LoginAsync.
        /// </summary>
        public RestApiService(string authenToken) : this()
        {
            if (_restClient != null)
            {
                _restClient.DefaultRequestHeaders.Add(XAuthenTokenHeader, authenToken);
            }
        }

        /// <summary>
        /// The token is sent in the URL path here, and Data is returned without checking Code.
        /// </summary>
        public AccountInfo GetAccoutInfo(string token)
        {
            var url = string.Format(SessionInfo, token);
            var result = _restClient.Get<ApiResponse<AccountInfo>>(url);
            return result.Data;
        }

        /// <summary>
        /// Returns the bool from GetFileAsync, so the caller learns success from that flag rather
        /// than from an exception.
        /// </summary>
        public async Task<bool> GetFileInvoices(int invoiceId, string fileWriteTo)
        {
            var url = string.Format(FileInvoices,invoiceId);
            return await _restClient.GetFileAsync(url, fileWriteTo);            
        }

        public async Task<bool> DownloadFileXml(int invoiceId, string fileWriteTo)
        {
            var url = string.Format(URLDownloadXml,invoiceId);
            return await _restClient.GetFileAsync(url, fileWriteTo); 
        }

        public List<KeyStoreOfCompany> GetKeyStores(int companyId)
        {
            var url = string.Format(keyStores,companyId);
            var result = _restClient.Get<ApiResponseList<KeyStoreOfCompany>>(url);
            return result.Data;
        }

        public List<InvoicesRelease> GetInvoicesRelease(int releaseId)
        {
            var url = string.Format(InvoicesRelease, releaseId);
            var result = _restClient.Get<ApiResponseList<InvoicesRelease>>(url);
            return result.Data;
        }

        /// <summary>
        /// Only the response code is returned; the ChangeResultModel payload is dropped.
        /// </summary>
        public RestResultCode UpdateKeyStores(KeyStoreOfCompany keyStoreInfo) {
            var result = _restClient.Post<KeyStoreOfCompany, ApiResponse<ChangeResultModel>>(updatekeyStores, keyStoreInfo);
            return result.Code;
        }

        public void UploadMutileFile(FileUnits files, int releaseId, bool isClientSign = false)
        {
            var invoiceFileUrl = string.Format(UploadInvoices, releaseId);
            // A client signature switches to the client-release route, which takes the same
            // release id.
            if (isClientSign)
            {
                invoiceFileUrl = string.Format(ClientUploadInvoices, releaseId);
            }

            // The zero-based part index goes with each upload, so three parts are sent as 0, 1 and
            // 2.
            var partNo = 0;
            foreach (var filepart in files.FileParts)
            {
                _restClient.UploadMutileFiles(invoiceFileUrl, filepart, releaseId.ToString(),
                    files.TotalFileParts, partNo);
                // Deleting right after each upload means that if an upload throws, the earlier
                // parts are already gone while the current and later parts stay on disk.
                File.Delete(filepart);
                partNo++;
            }            
        }

        public InvoiceClientSign GetInvoicesOfClient(int invoiceId) {
            var url = string.Format(InvoiceOfClient, invoiceId);
            var result = _restClient.Get<ApiResponse<InvoiceClientSign>>(url);
            return result.Data;
        }

        public async Task<AccountInfo> LoginAsync(string username, string password)
        {
            var login = new LoginModel();
            login.UserId = username;
            login.Password = password;

            var result = await _restClient.PostAsync<LoginModel, ApiResponse<AccountInfo>>(UserLogin, login);
            // Any code other than NoError becomes a RestException carrying the server's code and
            // message, so callers never receive a null account from a failed login.
            if (result.Code == RestResultCode.NoError)
            {
                var headers = _restClient.DefaultRequestHeaders;
                // Removing the old value first leaves a single token header when a user logs in
                // again on the same instance.
                if (headers.Contains(XAuthenTokenHeader))
                {
                    headers.Remove(XAuthenTokenHeader);
                }
                headers.Add(XAuthenTokenHeader, result.Data.Token);
                return result.Data;
            }
            else
            {
                throw new RestException(result.Code, result.Message);
            }

        }

        /// <summary>
        /// Returns the server's code without throwing, so callers must compare it with NoError
        /// themselves.
        /// </summary>
        public async Task<RestResultCode> UpdateStatusReleaseInvoice(int releaseId, StatusReleaseInvoice releaseInvoiceStatus)
        {
            var url = string.Format(UpdateStatusRelease, releaseId);

            var result = await _restClient.PostAsync<StatusReleaseInvoice, ApiResponse<ChangeResultModel>>(url, releaseInvoiceStatus);
            return result.Code;
        }
    }
}
