/*
 * Wraps HKEY_LOCAL_MACHINE behind two interfaces, so callers read values, list sub keys and open
 * nested keys without Microsoft.Win32 types. Every open goes through one helper that turns a
 * missing key or an exception into null. Each wrapper holds its key until Close is called.
 */
using Microsoft.Win32;
using System;

namespace SettingUtilImpl.IO
{
    /// <summary>A read-only registry key.</summary>
    public interface IRegistryKey
    {
        object GetValue(string name);
        string[] GetSubKeyNames();
        string[] GetValueNames();
        IRegistryKey OpenSubKey(string name);
        /// <summary>
        /// The wrapper is not IDisposable, so this is the only way to release its handle.
        /// </summary>
        void Close();
    }

    /// <summary>Read-only access to HKEY_LOCAL_MACHINE.</summary>
    public interface IRegistryAccessor
    {
        IRegistryKey OpenLocalMachineSubKey(string name);
        string[] GetLocalMachineKeyNames(string keyPath);
    }

    public class RegistryAccessor : IRegistryAccessor
    {
        /// <summary>null when the key is missing or can't be read.</summary>
        public IRegistryKey OpenLocalMachineSubKey(string name)
        {
            return RegistryKeyAccessor.Open(Registry.LocalMachine, name);
        }

        /// <summary>The key's immediate sub key names; null when the key is missing.</summary>
        public string[] GetLocalMachineKeyNames(string keyPath)
        {
            // Unlike OpenLocalMachineSubKey, exceptions here propagate to the caller; the key is
            // disposed before the names are returned.
            using (var key = Registry.LocalMachine.OpenSubKey(keyPath))
            {
                return key?.GetSubKeyNames();
            }
        }

        private class RegistryKeyAccessor : IRegistryKey
        {
            private readonly RegistryKey _key;

            private RegistryKeyAccessor(RegistryKey key)
            {
                _key = key;
            }

            internal static IRegistryKey Open(RegistryKey parent, string name)
            {
                try
                {
                    var key = parent.OpenSubKey(name);
                    // A missing key comes back as null from OpenSubKey and is passed on unwrapped.
                    return key == null ? null : new RegistryKeyAccessor(key);
                }
                catch (Exception)
                {
                    return null;
                }
            }

            public object GetValue(string name) => _key.GetValue(name);

            public string[] GetSubKeyNames() => _key.GetSubKeyNames();

            public string[] GetValueNames() => _key.GetValueNames();

            /// <summary>
            /// Nested opens keep the null-on-failure rule, and the child must be closed separately
            /// from this key.
            /// </summary>
            public IRegistryKey OpenSubKey(string name) => Open(_key, name);

            public void Close() => _key.Close();
        }
    }
}
