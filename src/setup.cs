using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

using Microsoft.Win32;

namespace Setup
{

    #region ConfigManager
    /// <summary>
    /// This class allows to generate a configuration file for the antivirus software
    /// </summary>
    public sealed class ConfigManager
    {
        #region Configuration constants and variables

        /// <summary>
        /// Indicates the relative location of the database from the Installation.AppData directory
        /// </summary>
        public static string DatabaseDirectory = string.Format(@"Antivirus\{0}\{1}", LabelSetup.CompanyName,  LabelSetup.LabelName);

        /// <summary>
        /// Indicates the file where the log will be written, relative to Installation.AppData
        /// </summary>
        public static string UpdateLogFile = @"update.log";

        /// <summary>
        /// Indicates the maximum size of the log before it gets compressed
        /// </summary>
        public static string LogFileMaxSize = "1M";

        /// <summary>
        /// Indicates whether a time saying when an event happened should be written before the message.
        /// </summary>
        public static string LogTime = "yes";

        /// <summary>
        /// Not used
        /// </summary>
        public static string LogVerbose = "LogVerbose";

        /// <summary>
        /// Indicates if logging should occur through syslog or to the specified file. 
        /// </summary>
        public static string LogSyslog = "LogSyslog";

        /// <summary>
        /// Indicates the syslog facility to use when reporting. 
        /// </summary>
        public static string LogFacility = "LogFacility";

        /// <summary>
        /// Indicates when to rotate logs. Logs could be rotated on a weekly, daily, monthly, yearly, or size basis. 
        /// </summary>
        public static string LogRotate = "LogRotate";

        /// <summary>
        /// Indicates whether to allow supplementary group IDs	 
        /// </summary>
        public static string AllowSupplementaryGroups = "AllowSupplementaryGroups";

        /// <summary>
        /// Not applicable to Windows. Indicates if the updater should download database information using DNS.
        /// </summary>
        public static string DNSDatabaseInfo = "DNSDatabaseInfo";

        /// <summary>
        /// Indicates a private database mirror to use by all users.
        /// </summary>
        public static string DatabaseMirror = "database.clamav.net";

        /// <summary>
        /// Indicates the maximum number of download attempts.
        /// </summary>
        public static string MaxAttempts = "MaxAttempts";

        /// <summary>
        /// Indicates if patch files are to be used when possible.
        /// </summary>
        public static string ScriptedUpdates = "ScriptedUpdates";

        /// <summary>
        /// Indicates whether or not the database files are to be compressed to conserve space in the database directory. Default value is no.
        /// </summary>
        public static string CompressLocalDatabase = "CompressLocalDatabase";

        /// <summary>
        /// Indicates the address of a server to use for HTTP/HTTPS connections. Use only if you HTTP proxy requires it.
        /// </summary>
        public static string HTTPProxyServer = "HTTPProxyServer";

        /// <summary>
        /// Indicates the port to use with the HTTP proxy.
        /// </summary>
        public static string HTTPProxyPort = "HTTPProxyPort";

        /// <summary>
        /// Indicates the username to use when authenticating with the HTTP proxy.
        /// </summary>
        public static string HTTPProxyUsername = "HTTPProxyUsername";

        /// <summary>
        /// Indicates the password to use when authenticating with the HTTP proxy.
        /// </summary>
        public static string HTTPProxyPassword = "HTTPProxyPassword";

        /// <summary>
        /// Indicates an alternate user agent string to use.
        /// </summary>
        public static string HTTPUserAgent = "HTTPUserAgent";

        /// <summary>
        /// IP address used to connect to web server
        /// </summary>
        public static string LocalIPAddress = "LocalIPAddress";

        /// <summary>
        /// Name of clamd configuration file, clamd must be reloaded manually for changes to take effect
        /// </summary>
        public static string NotifyClamd = "NotifyClamd";

        /// <summary>
        /// Command to execute if an update was performed.
        /// </summary>
        public static string OnUpdateExecute = "OnUpdateExecute";

        /// <summary>
        /// Command to execute if an update error occurs.
        /// </summary>
        public static string OnErrorExecute = "OnErrorExecute";

        /// <summary>
        /// Indicates the command to run if the database is found to be outdated. 
        /// </summary>
        public static string OnOutdatedExecute = "OnOutdatedExecute";

        /// <summary>
        /// Not used by normal user.
        /// </summary>
        public static string Foreground = "Foreground";

        /// <summary>
        /// Enable debug mode
        /// </summary>
        public static string Debug = "Debug";

        /// <summary>
        /// Indicates the connection timeout.
        /// </summary>
        public static string ConnectTimeout = "ConnectTimeout";

        /// <summary>
        /// Indicates the receive timeout.
        /// </summary>
        public static string ReceiveTimeout = "ReceiveTimeout";

        /// <summary>
        /// Indicates if the database files should be tested before actually removing the previous database entry.
        /// </summary>
        public static string TestDatabases = "TestDatabases";

        /// <summary>
        /// Not used by end user
        /// </summary>
        public static string SubmitDetectionStats = "SubmitDetectionStats";

        /// <summary>
        /// Not used by end user
        /// </summary>
        public static string DetectionStatsCountry = "DetectionStatsCountry";

        /// <summary>
        /// Not used by end user
        /// </summary>
        public static string DetectionStatsHostID = "DetectionStatsHostID";

        /// <summary>
        /// Enables the database of checksums for Safe Browsing. Ensures a website is legitimate and hasn't been compromised and serving viruses!
        /// </summary>
        public static string SafeBrowsing = "SafeBrowsing";

        /// <summary>
        /// Indicates whether bytecode signatures are used.
        /// </summary>
        public static string Bytecode = "Bytecode";
        #endregion Configuration constants and variables

        #region Constructors

        /// <summary>
        /// ConfigManager default constructor
        /// </summary>
        public ConfigManager()
        {
            // Reading DatabasePath and AppData queries the machine registry, so constructing a
            // ConfigManager throws ArgumentException when the product key is absent. These five
            // entries always open the file, in this order.
            Options.Add(new Tuple<string, string>("DatabaseDirectory", Installation.DatabasePath));
            Options.Add(new Tuple<string, string>("UpdateLogFile", Path.Combine(Installation.AppData, ConfigManager.UpdateLogFile)));
            // The static fields are read once, here. Assigning them after construction does not
            // change this instance's options.
            Options.Add(new Tuple<string, string>("LogFileMaxSize", ConfigManager.LogFileMaxSize));
            Options.Add(new Tuple<string, string>("LogTime", ConfigManager.LogTime));
            Options.Add(new Tuple<string, string>("DatabaseMirror", ConfigManager.DatabaseMirror));
        }
        #endregion Constructors

        #region Fields and Properties

        /// <summary>
        /// List order is the line order of the written file. The list is public, so entries may
        /// also be edited or removed directly.
        /// </summary>
        public List<Tuple<string, string>> Options = new List<Tuple<string, string>>();
        /// <summary>
        /// Gets the value of the database directory option.
        /// </summary>
        public string DbLocation
        {
            get
            {
                // Returns the value set by the constructor unless that entry has been removed from
                // Options. Once it is gone, this returns null.
                return GetOption("DatabaseDirectory");
            }
        }

        public static string DatabaseCustomURL;
        public static string PrivateMirror;
        public static string ExtraDatabase;
        #endregion

        #region Methods

        /// <summary>
        /// Returns the option with the specified name from the configuration file
        /// </summary>
        /// <param name="optionName">The name of the option</param>
        /// <returns></returns>
        private string GetOption(string optionName)
        {
            // String == is ordinal and case-sensitive, so "databasedirectory" is not found. Null
            // is returned when no entry matches.
            Tuple<string, string> tuple = Options.Find(t => t.Item1 == optionName);

            if (tuple == null)
            {
                return null;
            }

            return tuple.Item2;
        }

        /// <summary>
        /// Adds an option and value entry to our options list
        /// </summary>
        /// <param name="optionName">The name of the option</param>
        /// <param name="optionValue">The value of the option</param>
        public void AddOption(string optionName, string optionValue)
        {
            // Entries are appended, never replaced. A repeated name gives two lines in the file,
            // and GetOption still returns the first one.
            Options.Add(new Tuple<string, string>(optionName, optionValue));
        }

        /// <summary>
        /// Creates the configuration file for the antivirus at the given path
        /// </summary>
        /// <param name="configPath">The path to the configuration file to create</param>
        public void CreateConfigFile(string configPath)
        {
            // This StreamWriter constructor replaces any existing file and writes UTF-8 without a
            // byte order mark. The using block flushes and closes the file even if a write throws.
            using (var file = new StreamWriter(configPath))
            {
                foreach (var tuple in this.Options)
                {
                    // Each entry becomes one line: ("MaxAttempts", "5") gives MaxAttempts "5". A
                    // null value is formatted as an empty string, giving MaxAttempts "".
                    file.WriteLine( "{0} \"{1}\"", tuple.Item1, tuple.Item2);
                }
            }
        }
        #endregion Methods
    }
    #endregion ConfigManager

    #region Installation details

    /// <summary>
    /// The installation class providing launching the scanner and other routines.
    /// </summary>
    public static class Installation
    {
        #region Properties

        /// <summary>
        /// Gets the current application version as a formatted string
        /// </summary>
        public static string ApplicationVersionStr
        {
            get
            {
                return string.Format(@"{0}.{1}.{2}", MajorVersion, MinorVersion, BuildVersion);
            }
        }

        /// <summary>
        /// Gets the current application major version
        /// </summary>
        public static int MajorVersion
        {
            get
            {
                return ApplicationVersion.Major;
            }
        }

        /// <summary>
        /// Gets the current application minor version
        /// </summary>
        public static int MinorVersion
        {
            get
            {
                return ApplicationVersion.Minor;
            }
        }

        /// <summary>
        /// Gets the current application build version
        /// </summary>
        public static int BuildVersion
        {
            get
            {
                return ApplicationVersion.Build;
            }
        }

        /// <summary>
        /// Gets the current application version
        /// </summary>
        public static Version ApplicationVersion
        {
            get
            {
                // This is the version of the assembly that contains this class, not necessarily
                // that of the process's entry program.
                return Assembly.GetExecutingAssembly().GetName().Version;
            }
        }

        private static string AppDataPath;

        /// <summary>
        /// Gets the data folder of the application
        /// </summary>
        public static String AppData
        {
            get
            {
                // The value is cached for the life of the process, so later registry changes are
                // not seen. The throw below leaves the field null, so the next call retries the
                // lookup.
                if (AppDataPath == null)
                {
                    // Registry.LocalMachine follows the process bitness, so a 32-bit process on
                    // 64-bit Windows reads the WOW6432Node view.
                    using (RegistryKey Key = Registry.LocalMachine.OpenSubKey(String.Format(@"Software\{0}\{1}", LabelSetup.CompanyName, LabelSetup.LabelName)))
                    {

                        if (Key != null)
                        {
                            // A missing DataDir value gives an empty string, and Path.Combine then
                            // returns just the label name, a relative path. A value of non-string
                            // type makes the cast throw InvalidCastException.
                            AppDataPath = Path.Combine((String)Key.GetValue("DataDir", String.Empty), LabelSetup.LabelName);
                        }
                        else
                        {
                            throw new ArgumentException("Can't find application path.");
                        }
                    }
                }

                return AppDataPath;
            }
        }

        private static string applicationPath;

        /// <summary>
        /// Gets the application path of the anti-virus scanner
        /// </summary>
        public static string ProgramPath
        {
            get
            {
                if (applicationPath == null)
                {
                    using (RegistryKey Key = Registry.LocalMachine.OpenSubKey(string.Format(@"Software\{0}\{1}", LabelSetup.CompanyName, LabelSetup.LabelName)))
                    {
                        if (Key != null)
                        {
                            // A missing InstallDir value caches an empty string. That is not null,
                            // so the key is not read again.
                            applicationPath = (String)Key.GetValue("InstallDir", String.Empty);
                        }
                        else
                        {
                            throw new ArgumentException("Can not find application path.");
                        }
                    }
                }

                return applicationPath;
            }
        }

        private static string dbPath;

        /// <summary>
        /// Gets the path to the databases that are used by the anti-virus scanner
        /// </summary>
        public static string DatabasePath
        {
            get
            {
                if (dbPath == null)
                {
                    using (RegistryKey Key = Registry.LocalMachine.OpenSubKey(String.Format(@"Software\{0}\{1}", LabelSetup.CompanyName, LabelSetup.LabelName)))
                    {
                        if (Key != null)
                        {
                            // As with InstallDir, a missing DBPath caches an empty string, which
                            // the constructor then writes as the DatabaseDirectory option.
                            dbPath = (String)Key.GetValue("DBPath", String.Empty);
                        }
                        else
                        {
                            throw new ArgumentException("Can't programsettings database path.");
                        }
                    }
                }

                return dbPath;
            }
        }

        /// <summary>
        /// Gets the path to anti-virus scanner scan folders list
        /// </summary>
        public static string ScanFolderListFile
        {
            get
            {
                // Each access reads AppData, so this throws for as long as the product key is
                // missing.
                return Path.Combine(AppData, "ScanFolderList.txt");
            }
        }

        /// <summary>
        /// Gets the anti-virus scanner scheduler prefix scan folders list
        /// </summary>
        public static string ScanFolderListFileSchedulerPrefix
        {
            get
            {
                // No extension is added. The result is a prefix, such as <AppData>\ScanFolderList,
                // next to ScanFolderList.txt.
                return Path.Combine(AppData, "ScanFolderList");
            }
        }
        #endregion Properties
    }
    #endregion Installation details
}
