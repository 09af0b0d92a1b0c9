/*
 * Stand-in for System.Security's certificate picker (X509Certificate2UI.SelectFromCollection),
 * which Mono leaves unimplemented. Compiled into SignInvoice only off Windows; the compiler then
 * prefers it over System.Security's (warning CS0436). A plain dialog with the given title and
 * message, the certificates listed with the first preselected, OK and Cancel.
 */
using System.Drawing;
using System.Windows.Forms;

namespace System.Security.Cryptography.X509Certificates
{
    internal static class X509Certificate2UI
    {
        public static X509Certificate2Collection SelectFromCollection(X509Certificate2Collection certificates, string title, string message, X509SelectionFlag selectionFlag)
        {
            var selected = new X509Certificate2Collection();
            using (var form = new Form { Text = title, ClientSize = new Size(480, 260), StartPosition = FormStartPosition.CenterScreen, FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false })
            {
                var label = new Label { Text = message, Location = new Point(10, 10), Size = new Size(460, 32) };
                // Each row gives only the subject and issuer simple names and the expiry date;
                // unlike the Windows dialog, this one offers no way to open a certificate's
                // details before choosing.
                var list = new ListBox { Location = new Point(10, 45), Size = new Size(460, 170), SelectionMode = selectionFlag == X509SelectionFlag.MultiSelection ? SelectionMode.MultiExtended : SelectionMode.One };
                foreach (X509Certificate2 certificate in certificates)
                {
                    list.Items.Add($"{certificate.GetNameInfo(X509NameType.SimpleName, false)} - {certificate.GetNameInfo(X509NameType.SimpleName, true)} - {certificate.NotAfter:dd/MM/yyyy}");
                }
                if (list.Items.Count > 0)
                    list.SelectedIndex = 0;
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(314, 225), Size = new Size(75, 25) };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(395, 225), Size = new Size(75, 25) };
                form.Controls.AddRange(new Control[] { label, list, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                if (form.ShowDialog() == DialogResult.OK)
                {
                    foreach (int index in list.SelectedIndices)
                        selected.Add(certificates[index]);
                }
            }
            return selected;
        }
    }
}
