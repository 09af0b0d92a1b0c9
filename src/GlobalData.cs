using System.Windows.Forms;
using SignInvoice.Models;

namespace SignInvoice
{
    /// <summary>
    /// Содержит глобальные переменные приложения, такие как данные текущего пользователя или ключи запросов.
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
