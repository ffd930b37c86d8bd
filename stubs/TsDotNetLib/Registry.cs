// Stand-in for TsDotNetLib, the vendor's library that writes HKLM through the app's privileged
// service. This one does the same work on HKEY_LOCAL_MACHINE directly, through Microsoft.Win32.Registry.
using System;

namespace TsDotNetLib
{
    public static class Registry
    {
        public static bool ValueExistsLM(string key, string name)
        {
            using (Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key, false))
                return rk != null && rk.GetValue(name) != null;
        }

        public static string GetStringLM(string key, string name)
        {
            using (Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key, false))
                return rk == null ? null : rk.GetValue(name) as string;
        }

        public static void SetStringLM(string key, string name, string value)
        {
            using (Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(key))
                rk.SetValue(name, value, Microsoft.Win32.RegistryValueKind.String);
        }

        public static void SetValueLM(string key, string name, UInt32 value)
        {
            using (Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(key))
                rk.SetValue(name, unchecked((int)value), Microsoft.Win32.RegistryValueKind.DWord);
        }
    }
}
