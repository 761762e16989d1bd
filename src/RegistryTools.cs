using System;
using Microsoft.Win32;

namespace AntivirusProject
{
    /// <summary>
    /// Keeps the settings in the current user's registry, under Software\garlaRex Free Antivirus.
    /// </summary>
    public class RegistryTools
    {
        private const String KeyName = @"Software\garlaRex Free Antivirus";

        /// <summary>
        /// The stored value, or null while that value, or the whole key, is not there yet.
        /// </summary>
        public object Read(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyName))
            {
                return key == null ? null : key.GetValue(name);
            }
        }

        public void Write(string name, object value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyName))
            {
                key.SetValue(name, value);
            }
        }

        /// <summary>
        /// The folder the program runs from, with no trailing separator: help.rtf, freshclam.conf,
        /// the logs, the database and the default quarantine live there.
        /// </summary>
        public string GetMyAppData()
        {
            return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
        }
    }
}
