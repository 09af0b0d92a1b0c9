/*
 * Forwards account and key-store requests to the web service, each call building a new
 * RestApiService from the release token in GlobalData, so that release info must be set first.
 */
using System.Linq;
using SignInvoice.Models;
using SignInvoice.Service;
using SignInvoice.Common;

namespace SignInvoice.Business
{
    public static class Account
    {
        private static RestApiService _apiService;
        public static AccountInfo GetAccountInfo()
        {
            _apiService = new RestApiService ();
            return _apiService.GetAccoutInfo(GlobalData.Instance.releaseInfo.Token);
        }
        public static KeyStoreOfCompany GetKeyStores()
        {
            // Client-signed releases skip the service and get an empty key store.
            if (GlobalData.Instance.releaseInfo.IsClientSign)
                return new KeyStoreOfCompany();
            _apiService = new RestApiService(GlobalData.Instance.releaseInfo.Token);
            var response = _apiService.GetKeyStores(GlobalData.Instance.currentUser.Company.Id.Value);
            // Only the first key store is used; an empty response yields the default value.
            return response.FirstOrDefault();
        }
        public static bool UpdateKeyStore(KeyStoreOfCompany keyStore)
        { 
            _apiService = new RestApiService(GlobalData.Instance.releaseInfo.Token);
            var response = _apiService.UpdateKeyStores(keyStore);
            if (response != RestResultCode.NoError)
                return false;
            return true;
        }
    }
}
