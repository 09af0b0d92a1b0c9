/*
 * Small string helpers used across the program.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SignInvoice.Extensions
{
    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        /// <summary>
        /// Compares two certificate serial numbers, ignoring case and the spaces some tools put
        /// between the bytes.
        /// </summary>
        public static bool IsEquals(this string serialNumber, string other)
        {
            if (serialNumber == null || other == null)
                return serialNumber == other;
            return string.Equals(serialNumber.Replace(" ", ""), other.Replace(" ", ""), StringComparison.OrdinalIgnoreCase);
        }

        public static List<string> ConvertToList(this string value, char separator)
        {
            return value.Split(separator).ToList();
        }
    }
}
