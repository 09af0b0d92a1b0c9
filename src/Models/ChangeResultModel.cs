/*
 * The data of the service's answer to a change; only its code is read.
 */
namespace SignInvoice.Models
{
    public class ChangeResultModel
    {
    }
}
