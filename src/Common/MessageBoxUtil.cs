/*
 * Shows dialogs under one fixed caption, turning a RestResultCode into text through
 * Util.GetErrorMessageWhenCallAPI.
 */
using System.Windows.Forms;

namespace SignInvoice.Common
{
    public static class MessageBoxUtil
    {
        public static DialogResult Show(RestResultCode errorCode, MessageBoxButtons buttons = MessageBoxButtons.OK)
        {
            // When the code maps to no text, no dialog appears and Cancel is returned instead.
            string errorMessage = Util.GetErrorMessageWhenCallAPI(errorCode);
            if (string.IsNullOrEmpty(errorMessage))
                return DialogResult.Cancel;
            else return MessageBox.Show(
                        errorMessage,
                        "Hóa đơn điện tử",
                        buttons);
        }
        /// <summary>
        /// Behaves like Show but parents the dialog to owner, so it is modal to that window.
        /// </summary>
        public static DialogResult ShowExceptionCallApi(IWin32Window owner, RestResultCode errorCode, MessageBoxButtons buttons = MessageBoxButtons.OK)
        {
            string errorMessage = Util.GetErrorMessageWhenCallAPI(errorCode);
            if (string.IsNullOrEmpty(errorMessage))
                return DialogResult.Cancel;
            else return MessageBox.Show(owner,
                        errorMessage,
                        "Hóa đơn điện tử",
                        buttons);
        }
        /// <summary>
        /// Shows plain text with only an OK button.
        /// </summary>
        public static DialogResult Show(string text)
        {
            return   MessageBox.Show(
                        text,
                        "Hóa đơn điện tử");
        }
        
    }
}
