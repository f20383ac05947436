/*
 * Console entry point whose only command, delete_msi_keys, takes a compressed product GUID and a
 * user SID and removes that product's Installer registry keys through RegistryHelper. Every
 * outcome is logged to a file under the temp folder and returned as exit code 0 for success or 1
 * for any failure.
 */
using System;
using System.IO;

namespace RegTools
{
    internal class Program
    {
        private const string DELETE_MSI_KEYS = "delete_msi_keys";
        static int Main(string[] args)
        {
            var logger = CreateLogger();
            if (args.Length == 0)
            {
                logger.Log("Invalid number of arguments.");
                return 1;
            }

            int retVal;
            if (args[0] == DELETE_MSI_KEYS)
            {
                try
                {
                    retVal = DeleteMsiKeys(args, logger);
                }
                catch (Exception ex)
                {
                    logger.Log(ex.Message);
                    logger.Log(ex.StackTrace);
                    retVal = 1;
                }
            }
            else
            {
                logger.Log("Unknown argument: " + args[0]);
                return 1;
            }

            return retVal;
        }

        private static int DeleteMsiKeys(string[] args, Logger logger)
        {
            // Exactly three arguments are expected: the command itself, the compressed GUID and
            // the SID. The GUID is passed on unchanged, with no conversion.
            if (args == null || args.Length != 3)
            {
                logger.Log("Invalid arguments. Expected 3 arguments.");
                return 1;
            }

            string compressedGuid = args[1];
            string sid = args[2];

            try
            {
                return RegistryHelper.DeleteMsiKeys(compressedGuid, sid, logger) ? 0 : 1;
            }
            catch (Exception ex)
            {
                logger.Log($"Error while deleting MSI keys: {ex}");
                return 1;
            }
        }

        private static Logger CreateLogger()
        {
            var dir = Path.Combine(Path.GetTempPath(), "Power-user");
            try
            {
                Directory.CreateDirectory(dir);
            }
            catch
            {
                // If the subfolder cannot be created, the log goes directly into the temp folder.
                dir = Path.GetTempPath();
            }

            return new(Path.Combine(dir, @"Log_MSI_custom_actions.txt"));
        }
    }
}
