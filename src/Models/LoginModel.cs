/*
 * The credentials posted to log in.
 */
using Newtonsoft.Json;

namespace SignInvoice.Models
{
    public class LoginModel
    {
        [JsonProperty("userId")]
        public string UserId { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }
    }
}
