/*
 * Points Mono's LocalMachine hive at a temp folder. It then checks the paths Installation reads
 * from the key LabelSetup names, the ArgumentException raised without that key, the config file
 * ConfigManager writes from those paths, and the version string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace Setup.Tests
{
    /// <summary>
    /// Installation caches each path for the life of the process, so these cases run by name: the
    /// missing key is read before any case writes it.
    /// </summary>
    [TestCaseOrderer("Setup.Tests.ByNameOrderer", "Setup.Tests")]
    public class InstallationTests
    {
        /// <summary>
        /// The folder is static, so all cases and the registry share one root, which matches
        /// Installation keeping the values it read first.
        /// </summary>
        private static readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        /// <summary>
        /// Runs before any case reaches the registry, so the variable is set before the hive is
        /// first read.
        /// </summary>
        static InstallationTests()
        {
            // Mono keeps the LocalMachine hive in this folder; it is read at the first registry access.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Folder, "registry"));
        }

        private static void WriteKey()
        {
            // CreateSubKey opens the key if it already exists, so both B_ and C_ can call
            // WriteKey.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(string.Format(@"Software\{0}\{1}", LabelSetup.CompanyName, LabelSetup.LabelName)))
            {
                key.SetValue("DataDir", Path.Combine(Folder, "data"));
                key.SetValue("InstallDir", Path.Combine(Folder, "program"));
                key.SetValue("DBPath", Path.Combine(Folder, "db"));
            }
        }

        [Fact]
        public void A_MissingKeyGivesArgumentException()
        {
            // Wrapping each getter in a lambda lets Assert.Throws observe the exception raised by
            // the property read itself.
            Assert.Throws<ArgumentException>(() => Installation.AppData);
            Assert.Throws<ArgumentException>(() => Installation.ProgramPath);
            Assert.Throws<ArgumentException>(() => Installation.DatabasePath);
        }

        [Fact]
        public void B_PathsAreBuiltFromTheKey()
        {
            WriteKey();

            // AppData is DataDir with LabelName appended, while ProgramPath and DatabasePath are
            // the raw InstallDir and DBPath values. The scan-folder list file and the scheduler
            // prefix both sit inside AppData.
            string appData = Path.Combine(Folder, "data", LabelSetup.LabelName);
            Assert.Equal(appData, Installation.AppData);
            Assert.Equal(Path.Combine(Folder, "program"), Installation.ProgramPath);
            Assert.Equal(Path.Combine(Folder, "db"), Installation.DatabasePath);
            Assert.Equal(Path.Combine(appData, "ScanFolderList.txt"), Installation.ScanFolderListFile);
            Assert.Equal(Path.Combine(appData, "ScanFolderList"), Installation.ScanFolderListFileSchedulerPrefix);
        }

        [Fact]
        public void C_ConfigFileHoldsTheDefaultsThenTheAddedOptions()
        {
            WriteKey();
            string configPath = Path.Combine(Folder, "scanner.conf");

            var config = new ConfigManager();
            config.AddOption(ConfigManager.MaxAttempts, "5");
            config.CreateConfigFile(configPath);

            Assert.Equal(Path.Combine(Folder, "db"), config.DbLocation);
            // Five default lines come before the option added through AddOption, each written as a
            // name followed by its quoted value. UpdateLogFile is update.log inside AppData.
            Assert.Equal(new[]
            {
                string.Format("DatabaseDirectory \"{0}\"", Path.Combine(Folder, "db")),
                string.Format("UpdateLogFile \"{0}\"", Path.Combine(Folder, "data", LabelSetup.LabelName, "update.log")),
                "LogFileMaxSize \"1M\"",
                "LogTime \"yes\"",
                "DatabaseMirror \"database.clamav.net\"",
                "MaxAttempts \"5\""
            }, File.ReadAllLines(configPath));
        }

        [Fact]
        public void VersionIsMajorMinorBuildOfTheSetupAssembly()
        {
            Version version = typeof(Installation).Assembly.GetName().Version;

            // Only three parts are used, so the revision number is left out.
            Assert.Equal(string.Format("{0}.{1}.{2}", version.Major, version.Minor, version.Build), Installation.ApplicationVersionStr);
        }
    }

    public class ByNameOrderer : ITestCaseOrderer
    {
        /// <summary>
        /// Sorts by method name with the default string comparer, so A_, B_ and C_ run in turn and
        /// VersionIs comes after them.
        /// </summary>
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
        {
            return testCases.OrderBy(testCase => testCase.TestMethod.Method.Name);
        }
    }
}
