/*
 * Watches a browser's extension folder and reports when a known extension file appears there or is
 * removed. The constructor picks a file-name filter from the browser and starts a
 * FileSystemWatcher on that folder. Created and Deleted notifications go to one handler, which
 * matches the file name against the fixed names and raises ExtensionStateChanged with the browser
 * and the new state. Close disposes the watcher to stop notifications. A small helper also closes
 * a form after a delay.
 */
using System;
using System.IO;
using System.Threading.Tasks;



namespace Setup
{
    /// <summary>
    /// The handler compares event names to these values exactly, so each must equal the on-disk
    /// entry name for its browser.
    /// </summary>
    public static class ExtensionNames
    {
        public static string SafeWebNameChrome = "gmdmpibkoenaboogkchfbegdlkdelaed";
        public static string SafeWebNameEdge = "cnkgidhpanjbmkopeiflbmehfacgbdbn";
        public static string SafeWebNameFirefox = "cyber_privacy_suite@evdevik.com.xpi";
    }


    public static class Extension
    {
        /// <summary>
        /// If called on the WinForms UI thread, the await resumes on that thread's synchronization
        /// context, so Close runs there after the delay.
        /// </summary>
        public static async Task CloseAfterDelay(this System.Windows.Forms.Form form, int millisecondsDelay)
        {
            await Task.Delay(millisecondsDelay);
            form.Close();
        }
    }


    public class FileWatcher
    {
        public delegate void ExtensionStateChangedEventHandler(Helper.BrowserApplication browser, ExtensionStates state);
        public event ExtensionStateChangedEventHandler ExtensionStateChanged;
        public delegate void FileChangedEvent(FileSystemEventArgs e);
        private readonly FileSystemWatcher _watcher;
        private bool IsExtensionEdgeInstalled;
        private bool IsExtensionChromeInstalled;
        private bool IsExtensionFirefoxInstalled;
        /// <summary>
        /// If the directory does not exist, no watcher is created and no events are raised.
        /// Exceptions during setup are logged rather than thrown.
        /// </summary>
        public FileWatcher(string directoryPath, Helper.BrowserApplication browser)
        {
            try
            {

                if (Directory.Exists(directoryPath))
                {
                    _watcher = new FileSystemWatcher(directoryPath);
                    _watcher.Created += _watcher_Changed;
                    _watcher.Deleted += _watcher_Changed;
                    _watcher.Error += _watcher_Error;

                    _watcher.Path = directoryPath;

                    // This wildcard stays in effect when the browser is none of the three, so the
                    // watcher then reports every entry in the folder.
                    string extensionName = "*.*";
                    if(browser == Helper.BrowserApplication.Chrome)
                    {
                        extensionName = ExtensionNames.SafeWebNameChrome;
                    }

                    if (browser == Helper.BrowserApplication.Edge)
                    {
                        extensionName = ExtensionNames.SafeWebNameEdge;
                    }

                    if (browser == Helper.BrowserApplication.Firefox)
                    {
                        extensionName = ExtensionNames.SafeWebNameFirefox;
                    }

                    // With a full name as the filter, only that one entry triggers notifications,
                    // for example only the Firefox .xpi file.
                    _watcher.Filter = extensionName;
                    _watcher.IncludeSubdirectories = false;
                    _watcher.NotifyFilter = NotifyFilters.LastAccess | NotifyFilters.LastWrite
                                            | NotifyFilters.FileName | NotifyFilters.DirectoryName;
                    // Set last so that notifications begin only once the path, filter and flags
                    // are all in place.
                    _watcher.EnableRaisingEvents = true;
                }
            }
            catch (Exception e)
            {
                LoggerSetup.Write(e.ToString(), false);
            }
        }


        /// <summary>
        /// FileSystemWatcher raises this on a thread-pool thread, so subscribers that update UI
        /// must marshal to the UI thread. Renames are not subscribed, so an entry renamed into or
        /// out of the watched name is not reported.
        /// </summary>
        private void _watcher_Changed(object sender, FileSystemEventArgs e)
        {
            // Without subdirectories, e.Name is the bare entry name. Equals compares it
            // case-sensitively.
            if (e.ChangeType == WatcherChangeTypes.Deleted && e.Name.Equals(ExtensionNames.SafeWebNameFirefox))
            {
                IsExtensionFirefoxInstalled = false;
                ExtensionStateChanged?.Invoke(Helper.BrowserApplication.Firefox, ExtensionStates.NotInstalled);
            }
            if (e.ChangeType == WatcherChangeTypes.Deleted && e.Name.Equals(ExtensionNames.SafeWebNameChrome))
            {
                IsExtensionChromeInstalled = false;
                ExtensionStateChanged?.Invoke(Helper.BrowserApplication.Chrome, ExtensionStates.NotInstalled);
            }
            if (e.ChangeType == WatcherChangeTypes.Deleted && e.Name.Equals(ExtensionNames.SafeWebNameEdge))
            {
                IsExtensionEdgeInstalled = false;
                ExtensionStateChanged?.Invoke(Helper.BrowserApplication.Edge, ExtensionStates.NotInstalled);
            }
            if (e.ChangeType == WatcherChangeTypes.Created && e.Name.Equals(ExtensionNames.SafeWebNameFirefox))
            {
                IsExtensionFirefoxInstalled = true;
                ExtensionStateChanged?.Invoke(Helper.BrowserApplication.Firefox, ExtensionStates.Installed);
            }
            if (e.ChangeType == WatcherChangeTypes.Created && e.Name.Equals(ExtensionNames.SafeWebNameChrome))
            {
                IsExtensionChromeInstalled = true;
                ExtensionStateChanged?.Invoke(Helper.BrowserApplication.Chrome, ExtensionStates.Installed);
            }
            if (e.ChangeType == WatcherChangeTypes.Created && e.Name.Equals(ExtensionNames.SafeWebNameEdge))
            {
                IsExtensionEdgeInstalled = true;
                ExtensionStateChanged?.Invoke(Helper.BrowserApplication.Edge, ExtensionStates.Installed);
            }
        }

        private void _watcher_Error(object sender, ErrorEventArgs e)
        {
           
        }

        /// <summary>
        /// Disposes the watcher of the instance passed in, which stops its notifications. A null
        /// argument does nothing, and any exception is swallowed.
        /// </summary>
        public virtual void Close(FileWatcher fileWatcher)
        {            
            try
            {
                if (fileWatcher != null)
                {
                    fileWatcher._watcher.Dispose();
                }
            }
            catch (Exception)
            {
            }
        }
    }

}
