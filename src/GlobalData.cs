using System.Windows.Forms;
using SignInvoice.Models;

namespace SignInvoice
{
    /// <summary>
    /// Holds the program's shared values: the release being signed, the current user and the company's key store.
    /// </summary>
    public class GlobalData
    {
        public static GlobalData Instance { get { return _instance; } }

        public ReleaseInfo releaseInfo { get; set; }

        public AccountInfo currentUser { get; set; }

        public KeyStoreOfCompany keyStore { get; set; }

        public GlobalData() { }

        private static GlobalData _instance = new GlobalData();

    }
}
