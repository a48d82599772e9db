using System;
using Microsoft.Win32;

namespace FenviBex.Utils
{
    public class ReadWriteRegKey
    {
        /// <summary>
        /// Returns null when the subkey or value is missing, or when the value is not a string,
        /// because the cast throws and the catch returns null.
        /// </summary>
        public static string Read(string subKey, string KeyName, RegistryKey baseRegistryKey)
        {
            RegistryKey sk1 = baseRegistryKey.OpenSubKey(subKey);

            // If the RegistrySubKey doesn't exist -> (null)
            if (sk1 == null)
            {
                return null;
            }
            else
            {
                try
                {
                    // If the RegistryKey exists, I get its value
                    // or null is returned.
                    return (string)sk1.GetValue(KeyName.ToUpper());
                }
                catch
                {
                    return null;
                }
                finally
                {
                    sk1.Close();
                }
            }
        }

        /// <summary>
        /// Creates the subkey if needed. Any exception, such as denied access, returns false.
        /// </summary>
        public static bool Write(string subKey, string KeyName, object Value, RegistryKey baseRegistryKey, RegistryValueKind ValueType)
        {
            try
            {
                // I have to use CreateSubKey 
                // (create or open it if already exits), 
                // 'cause OpenSubKey open a subKey as read-only
                using (RegistryKey sk1 = baseRegistryKey.CreateSubKey(subKey))
                    // Save the value
                    sk1.SetValue(KeyName.ToUpper(), Value, ValueType);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Uses CreateSubKey, so deleting from a subkey that does not exist creates it. The name is
        /// not upper-cased here, unlike in Read and Write.
        /// </summary>
        public static bool DeleteKey(string subKey, string KeyName, RegistryKey baseRegistryKey)
        {
            try
            {
                using (RegistryKey sk1 = baseRegistryKey.CreateSubKey(subKey))
                {
                    if (sk1 == null)
                    {
                        return true;
                    }

                    // Throws if the value does not exist, which is caught and returns false.
                    sk1.DeleteValue(KeyName);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

    }
}
