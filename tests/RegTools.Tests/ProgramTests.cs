/*
 * Runs the program's entry point in-process against Windows Installer product keys seeded under a
 * test-only SID in both HKEY_USERS and HKEY_LOCAL_MACHINE. Each test then checks the exit code,
 * which keys remain, and the lines appended to the log. The constructor and Dispose both remove
 * that SID's trees, so every test starts and ends without seeded keys.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Xunit;

namespace RegTools.Tests
{
    /// <summary>
    /// Runs RegTools.exe through its entry point against keys seeded under a SID that only these
    /// tests use.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        private const string Sid = "S-1-5-21-1000-2000-3000-4242";
        private const string Product = "F5E13667147C4A04884B7D7500FCBD56";
        private const string OtherProduct = "00112233445566778899AABBCCDDEEFF";
        private const string UserProducts = Sid + @"\Software\Microsoft\Installer\Products";
        private const string UserData = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData";
        private const string MachineProducts = UserData + @"\" + Sid + @"\Products";

        private static readonly string LogPath = Path.Combine(Path.GetTempPath(), "Power-user", "Log_MSI_custom_actions.txt");

        /// <summary>
        /// xUnit builds a new instance per test, so this clears keys left by an earlier aborted
        /// run.
        /// </summary>
        public ProgramTests() => Dispose();

        public void Dispose()
        {
            Registry.Users.DeleteSubKeyTree(Sid, false);
            using var userData = Registry.LocalMachine.OpenSubKey(UserData, true);
            // The UserData key may be absent, so a null handle is skipped, and passing false to
            // DeleteSubKeyTree tolerates a missing SID key.
            userData?.DeleteSubKeyTree(Sid, false);
        }

        /// <summary>
        /// ExecuteAssembly runs the program's Main in this process and returns its exit code.
        /// </summary>
        private static int Run(params string[] args) =>
            AppDomain.CurrentDomain.ExecuteAssembly(typeof(GuidHelper).Assembly.Location, args);

        private static void Seed(RegistryKey hive, string productsPath, string product)
        {
            // The SourceList child and its value make the product key a non-empty tree, so the
            // asserts below show it was removed with its children.
            using var key = hive.CreateSubKey($@"{productsPath}\{product}\SourceList");
            key.SetValue("PackageName", "product.msi");
        }

        private static bool Exists(RegistryKey hive, string path)
        {
            using var key = hive.OpenSubKey(path);
            return key != null;
        }

        [Fact]
        public void DeleteMsiKeysRemovesBothProductKeysAndLogsEachStep()
        {
            foreach (var product in new[] { Product, OtherProduct })
            {
                Seed(Registry.Users, UserProducts, product);
                Seed(Registry.LocalMachine, MachineProducts, product);
            }
            // Only text appended after this offset is checked, so lines from earlier runs cannot
            // satisfy the asserts.
            long logStart = File.Exists(LogPath) ? new FileInfo(LogPath).Length : 0;

            Assert.Equal(0, Run("delete_msi_keys", Product, Sid));

            Assert.False(Exists(Registry.Users, $@"{UserProducts}\{Product}"));
            Assert.False(Exists(Registry.LocalMachine, $@"{MachineProducts}\{Product}"));
            // The other product's keys must survive, showing that deletion is limited to the named
            // product.
            Assert.True(Exists(Registry.Users, $@"{UserProducts}\{OtherProduct}\SourceList"));
            Assert.True(Exists(Registry.LocalMachine, $@"{MachineProducts}\{OtherProduct}\SourceList"));

            string log;
            using (var stream = File.OpenRead(LogPath))
            {
                stream.Seek(logStart, SeekOrigin.Begin);
                log = new StreamReader(stream).ReadToEnd();
            }
            // With (?m), ^ and $ match at each line, and \r?$ allows CRLF line endings.
            const string timestamp = @"^\d{4}-\d{2}-\d{2}T\d{2}:\d{2}:\d{2} ";
            Assert.Matches($@"(?m){timestamp}{Regex.Escape($@"Key deleted HKEY_USERS\{UserProducts}\{Product}")}\r?$", log);
            Assert.Matches($@"(?m){timestamp}{Regex.Escape($@"Key deleted HKEY_LOCAL_MACHINE\{MachineProducts}\{Product}")}\r?$", log);
        }

        [Fact]
        public void MissingUserProductKeyFailsButMachineKeyIsStillDeleted()
        {
            Seed(Registry.Users, UserProducts, OtherProduct);
            Seed(Registry.LocalMachine, MachineProducts, Product);

            // The user key for Product is missing, giving exit code 1, yet the machine key is
            // still removed.
            Assert.Equal(1, Run("delete_msi_keys", Product, Sid));
            Assert.False(Exists(Registry.LocalMachine, $@"{MachineProducts}\{Product}"));

            Registry.Users.DeleteSubKeyTree(Sid);
            // Now both keys are gone, and the run still reports failure.
            Assert.Equal(1, Run("delete_msi_keys", Product, Sid));
        }

        [Theory]
        [InlineData]
        [InlineData("delete_msi_keys", Product)]
        [InlineData("unknown_command", Product, Sid)]
        public void BadArgumentsExitWithOne(params string[] args)
        {
            Assert.Equal(1, Run(args));
        }
    }
}
