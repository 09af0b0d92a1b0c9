/*
 * The start: reads the release to sign from the first argument, loads the account and key store
 * of its token, then runs the Loadding form, which signs the release and ends the program.
 */
using System;
using System.Windows.Forms;
using Newtonsoft.Json;
using SignInvoice.Business;
using SignInvoice.Common;
using SignInvoice.Models;

namespace SignInvoice
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                var releaseInfo = JsonConvert.DeserializeObject<ReleaseInfo>(args[0]);
                GlobalData.Instance.releaseInfo = releaseInfo;
                GlobalData.Instance.currentUser = Account.GetAccountInfo();
                GlobalData.Instance.keyStore = Account.GetKeyStores();
                Application.Run(new Loadding(releaseInfo));
            }
            catch (RestException ex)
            {
                Logger.Default.Error(ex);
                MessageBoxUtil.Show(ex.Code);
            }
            catch (Exception ex)
            {
                Logger.Default.Error(ex);
                MessageBoxUtil.Show(RestResultCode.UnknownError);
            }
        }
    }
}
