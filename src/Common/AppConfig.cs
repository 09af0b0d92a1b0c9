/*
 * The program's settings, read once from appSettings: each property names its key, default and
 * whether a missing key is an error through its ConfigAttribute.
 */
using System.Configuration;
using System.Reflection;

namespace SignInvoice.Common
{
    public class AppConfig
    {
        public static AppConfig Instance { get; } = new AppConfig();

        [Config("ApiBaseUri")]
        public string ApiBaseUri { get; protected set; }

        protected AppConfig()
        {
            foreach (var property in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var config = property.GetCustomAttribute<ConfigAttribute>();
                if (config == null)
                    continue;
                var value = ConfigurationManager.AppSettings[config.Key];
                if (value == null)
                {
                    if (config.ThrowExceptionIfSourceNotExist)
                        throw new ConfigurationErrorsException($"The setting {config.Key} is missing from appSettings.");
                    value = config.DefaultValue;
                }
                property.SetValue(this, value);
            }
        }
    }
}
