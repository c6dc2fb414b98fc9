using System;
using Microsoft.Win32;

namespace Licensing.Common
{
    /// <summary>
    /// Opens one registry key under a hive, trying the native path first and then its
    /// Wow6432Node copy, and reads values from it. One key is open at a time.
    /// </summary>
    public class RegistryHelper : IDisposable
    {
        private readonly RegistryKey _hive;
        private RegistryKey _currentKey;

        public RegistryHelper(RegistryKey hive)
        {
            _hive = hive;
        }

        /// <summary>
        /// Name of the open key, or of the hive when none is open.
        /// </summary>
        public string Name
        {
            get { return (_currentKey ?? _hive).Name; }
        }

        /// <summary>
        /// Opens <paramref name="subKey"/>, or <paramref name="wow64SubKey"/> when the first is
        /// missing. Returns false when neither opens.
        /// </summary>
        public bool OpenSubKey(string subKey, string wow64SubKey, bool writable)
        {
            RegistryKey key = _hive.OpenSubKey(subKey, writable);
            if (key == null && !string.IsNullOrEmpty(wow64SubKey))
            {
                key = _hive.OpenSubKey(wow64SubKey, writable);
            }
            if (key == null)
            {
                return false;
            }
            CloseCurrentKey();
            _currentKey = key;
            return true;
        }

        /// <summary>
        /// Reads a value of the open key as text. Returns false when no key is open or the value
        /// is absent.
        /// </summary>
        public bool GetValue(string name, out string value)
        {
            value = null;
            object data = _currentKey == null ? null : _currentKey.GetValue(name);
            if (data == null)
            {
                return false;
            }
            value = data.ToString();
            return true;
        }

        /// <summary>
        /// Reads a value of the open key as a number. Returns false when the value is absent or is
        /// not a number.
        /// </summary>
        public bool GetValue(string name, out int value)
        {
            value = 0;
            string text;
            return GetValue(name, out text) && int.TryParse(text, out value);
        }

        /// <summary>
        /// Closes the open key before the helper is used for another one.
        /// </summary>
        public void ResetHive()
        {
            CloseCurrentKey();
        }

        public void Dispose()
        {
            CloseCurrentKey();
        }

        private void CloseCurrentKey()
        {
            if (_currentKey != null)
            {
                _currentKey.Close();
                _currentKey = null;
            }
        }
    }
}
