/*
 * Removes a product's per-user Windows Installer registration in two places: under the user's hive
 * in HKEY_USERS and under that SID's UserData branch in HKEY_LOCAL_MACHINE. Both deletions are
 * always attempted, user hive first, and each logs its attempt and outcome. Only the HKEY_USERS
 * result decides the return value.
 */
using Microsoft.Win32;
using System;

namespace RegTools
{
    internal class RegistryHelper
    {
        // Product information
        private const string HKEY_USERS_PRODUCTS = @"Software\Microsoft\Installer\Products";

        // UserData information
        private const string HKEY_LOCAL_MACHINE_USER_DATA = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData";

        public static bool DeleteMsiKeys(string compressedGuid, string sid, Logger logger)
        {
            bool result = DeleteUserProductKey(compressedGuid, sid, logger);
            // The machine-side result is discarded, so a failure there still lets the call report
            // success.
            _ = DeleteLocalMachineProductKey(compressedGuid, sid, logger);
            return result;
        }

        private static bool DeleteUserProductKey(string compressedGuid, string sid, Logger logger)
        {
            // On a 64-bit OS the 64-bit view is opened, even from a 32-bit process.
            using var usersKey = RegistryKey.OpenBaseKey(RegistryHive.Users, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);

            var usersKeyPath = $@"{sid}\" + HKEY_USERS_PRODUCTS;
            var keyToDelete = @"HKEY_USERS\" + usersKeyPath + @"\" + compressedGuid;
            
            // Opening for writing can throw when access is denied. That exception is not caught
            // here and reaches the catch in Program.
            using (var productKey = usersKey.OpenSubKey(usersKeyPath, writable: true))
            {
                if (productKey == null)
                {
                    logger.Log(@"Unable to find HKEY_USERS\" + usersKeyPath);
                    return false;
                }

                try
                {
                    logger.Log(@"Try to delete " + keyToDelete);
                    // DeleteSubKeyTree throws when the subkey does not exist, so a product that is
                    // already removed lands in the catch and returns false.
                    productKey.DeleteSubKeyTree(compressedGuid);
                    logger.Log(@"Key deleted " + keyToDelete);
                    return true;
                }
                catch (Exception ex)
                {
                    logger.Log(ex.Message);
                    logger.Log(ex.StackTrace);
                    return false;
                }
            }
        }

        private static bool DeleteLocalMachineProductKey(string compressedGuid, string sid, Logger logger)
        {
            using var localMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);

            // The SID sits after UserData, so each user has a separate Products branch on the
            // machine side.
            var userDataKeyPath = $@"{HKEY_LOCAL_MACHINE_USER_DATA}\{sid}\Products";
            var keyToDelete = @"HKEY_LOCAL_MACHINE\" + userDataKeyPath + @"\" + compressedGuid;

            using (var productKey = localMachineKey.OpenSubKey(userDataKeyPath, writable: true))
            {
                if (productKey == null)
                {
                    // Unlike the user-hive message, this one names the full product key rather
                    // than the parent key that could not be opened.
                    logger.Log(@"Unable to find " + keyToDelete);
                    return false;
                }

                try
                {
                    logger.Log(@"Try to delete " + keyToDelete);
                    productKey.DeleteSubKeyTree(compressedGuid);
                    logger.Log(@"Key deleted " + keyToDelete);
                    return true;
                }
                catch (Exception ex)
                {
                    logger.Log(ex.Message);
                    logger.Log(ex.StackTrace);
                    return false;
                }
            }
        }
    }
}
