using System;
using Microsoft.Win32;

namespace ClickAndShareWebView.Helper
{
    /// <summary>
    /// Reads string values from HKEY_LOCAL_MACHINE.
    /// </summary>
    public static class RegistryKeyHelper
    {
        /// <summary>
        /// Gets registry key value from local machine.
        /// </summary>
        /// <param name="registryKeyPath">Registry key path</param>
        /// <param name="key">Key name</param>
        /// <param name="defaultValue">Default value</param>
        /// <returns>String value or def if not found</returns>
        public static string GetFromRegistryKey(string registryKeyPath, string key, string defaultValue)
        {
            try
            {
                using (var subKey = Registry.LocalMachine.OpenSubKey(registryKeyPath))
                {
                    // A non-string value, such as a DWORD, fails the cast and gives null, which
                    // then becomes the default.
                    var value = subKey?.GetValue(key) as string;
                    // A whitespace-only value is treated as missing.
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        value = defaultValue;
                    }

                    return value;
                }
            }
            catch {
                return defaultValue;
            }
        }
    }
}
