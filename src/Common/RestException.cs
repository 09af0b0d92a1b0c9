/*
 * Pairs an exception with a RestResultCode, the type MessageBoxUtil turns into error text.
 */
using System;

namespace SignInvoice.Common
{
    public class RestException : Exception
    {
        public RestResultCode Code { get; set; }

        /// <summary>
        /// With no code given, Code is NoError.
        /// </summary>
        public RestException()
        {
            this.Code = RestResultCode.NoError;
        }

        /// <summary>
        /// Keeps the base Exception's default message.
        /// </summary>
        public RestException(RestResultCode responseCode) 
        {
            this.Code = responseCode;
        }

        public RestException(RestResultCode responseCode, string message) : base(message)
        {
            this.Code = responseCode;
        }

        public RestException(RestResultCode responseCode, string message, Exception inner) : base(message, inner)
        {
            this.Code = responseCode;
        }
    }
}
