using Microsoft.Win32;

namespace Elysium.ApplicationBase.Model
{
    /// <summary>
    /// Keys of one product under SOFTWARE\&lt;company&gt;\&lt;product&gt;, for the current user or the machine.
    /// </summary>
    public class RegistryHandler
    {
        private readonly string _productKey;

        public RegistryHandler(string company, string productName)
        {
            _productKey = $@"SOFTWARE\{company}\{productName}";
        }

        /// <summary>null when the key does not exist.</summary>
        public RegistryKey OpenCurrentUserSubKey(string subKey, bool writable)
        {
            return Registry.CurrentUser.OpenSubKey($@"{_productKey}\{subKey}", writable);
        }

        /// <summary>null when the key does not exist.</summary>
        public RegistryKey OpenLocalMachineSubKey(string subKey, bool writable, RegistryView? view)
        {
            return Registry.LocalMachine.OpenSubKey($@"{_productKey}\{subKey}", writable);
        }

        /// <summary>Creates the product's sub key when missing.</summary>
        public void SetValue(string name, object value, bool currentUser, string subKeyName)
        {
            var root = currentUser ? Registry.CurrentUser : Registry.LocalMachine;
            using (var key = root.CreateSubKey($@"{_productKey}\{subKeyName}"))
            {
                key.SetValue(name, value);
            }
        }
    }
}
