/*
 * Attaches a configuration key, a default value and a throw-if-missing flag to a property or
 * field; the attribute only stores these for code that reads it by reflection.
 */
using System;

namespace SignInvoice.Common
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ConfigAttribute : Attribute
    {
        public string Key { get; private set; }
        public string DefaultValue { get; private set; }
        public bool ThrowExceptionIfSourceNotExist { get; private set; }
        /// <summary>
        /// This form defaults to an empty string and to throwing when the source is missing.
        /// </summary>
        public ConfigAttribute(string key) 
        {
            this.Key = key;
            this.DefaultValue = string.Empty;
            ThrowExceptionIfSourceNotExist = true;
        }
        public ConfigAttribute(string key, string defaultValue, bool throwExceptionIfSourceNotExist)
        {
            this.Key = key;
            this.DefaultValue = defaultValue;
            this.ThrowExceptionIfSourceNotExist = throwExceptionIfSourceNotExist;
        }
    }
}
