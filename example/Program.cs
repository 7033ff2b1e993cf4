using System;
using System.IO;
using System.Windows.Forms;

namespace Setup.Example
{
    /// <summary>
    /// Calls the library as the setup program does: the log, the install paths, the scanner's config
    /// file, a watcher of a browser's extension folder and a form that closes itself.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Arguments: a browser (Chrome, Edge or Firefox), the folder to watch and the seconds the form stays.
        /// </summary>
        public static int Main(string[] args)
        {
            Helper.BrowserApplication browser;
            int seconds;
            if (args.Length != 3 || !Enum.TryParse(args[0], out browser) || !Enum.IsDefined(typeof(Helper.BrowserApplication), browser)
                || !int.TryParse(args[2], out seconds))
            {
                Console.WriteLine("Unknown browser or arguments. Usage: Example.exe Chrome|Edge|Firefox <folder> <seconds>");
                return 1;
            }

            Directory.CreateDirectory(Installation.AppData);
            LoggerSetup.Open(Path.Combine(Installation.AppData, "setup.log"), true);
            LoggerSetup.Write("Version: " + Installation.ApplicationVersionStr);
            LoggerSetup.Write("AppData: " + Installation.AppData);
            LoggerSetup.Write("ProgramPath: " + Installation.ProgramPath);
            LoggerSetup.Write("DatabasePath: " + Installation.DatabasePath);
            LoggerSetup.Write("ScanFolderListFile: " + Installation.ScanFolderListFile);

            var config = new ConfigManager();
            config.AddOption(ConfigManager.MaxAttempts, "5");
            string configPath = Path.Combine(Installation.AppData, "scanner.conf");
            config.CreateConfigFile(configPath);
            LoggerSetup.Write("Config file: " + configPath);

            var watcher = new FileWatcher(args[1], browser);
            watcher.ExtensionStateChanged += (changed, state) => LoggerSetup.Write(changed + " " + state);
            LoggerSetup.Write("Watching " + args[1] + " for " + browser);

            using (var form = new Form { Text = "Setup example" })
            {
                form.Shown += async (sender, e) => await form.CloseAfterDelay(seconds * 1000);
                Application.Run(form);
            }

            watcher.Close(watcher);
            LoggerSetup.Close();
            return 0;
        }
    }
}
