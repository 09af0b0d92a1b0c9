/*
 * Turns bytes and amounts into the text the service and the invoice XML expect.
 */
using System;
using System.Globalization;

namespace SignInvoice.Extensions
{
    public static class FormatExtensions
    {
        /// <summary>
        /// Upper-case hex digits, two per byte, without separators.
        /// </summary>
        public static string ToHexString(this byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", "");
        }

        /// <summary>
        /// Formats an amount with the given number format; no amount gives null.
        /// </summary>
        public static string FomatMonney(this decimal? value, NumberFormatInfo numberFormat, string format)
        {
            return value.HasValue ? value.Value.ToString(format, numberFormat) : null;
        }
    }
}
