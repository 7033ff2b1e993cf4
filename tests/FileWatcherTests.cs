/*
 * Drives FileWatcher on a fresh temp folder for each test instance. The tests check which file
 * names raise ExtensionStateChanged and in which states, and that Close and a missing folder yield
 * no events. Events are queued in a BlockingCollection, and Next waits up to ten seconds for each
 * one. On timeout it returns "no event", so a missing event fails as a mismatch instead of hanging
 * the test.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using Xunit;

namespace Setup.Tests
{
    public class FileWatcherTests : IDisposable
    {
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        public void Dispose()
        {
            // The delete is recursive because the tests leave entry files behind in the folder.
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Starts a watcher whose events are queued as "browser state"; Mono raises each event on a
        /// thread-pool thread, so two events raised together may come in either order.
        /// </summary>
        private FileWatcher Watch(string folder, BlockingCollection<string> states)
        {
            // Every watcher here watches for Firefox, and OtherNamesRaiseNothing relies on that.
            var watcher = new FileWatcher(folder, Helper.BrowserApplication.Firefox);
            watcher.ExtensionStateChanged += (browser, state) => states.Add(browser + " " + state);
            return watcher;
        }

        private static string Next(BlockingCollection<string> states)
        {
            string state;
            return states.TryTake(out state, TimeSpan.FromSeconds(10)) ? state : "no event";
        }

        [Fact]
        public void EntryCreatedAndDeletedRaisesInstalledThenNotInstalledUntilClosed()
        {
            var states = new BlockingCollection<string>();
            var closedStates = new BlockingCollection<string>();
            FileWatcher watcher = Watch(_folder, states);
            // Two watchers share the folder, and only the second is closed midway, which shows
            // that Close stops just that instance.
            FileWatcher closed = Watch(_folder, closedStates);
            string entry = Path.Combine(_folder, ExtensionNames.SafeWebNameFirefox);

            File.WriteAllText(entry, "");
            Assert.Equal("Firefox Installed", Next(states));
            Assert.Equal("Firefox Installed", Next(closedStates));
            File.Delete(entry);
            Assert.Equal("Firefox NotInstalled", Next(states));
            Assert.Equal("Firefox NotInstalled", Next(closedStates));

            closed.Close(closed);
            File.WriteAllText(entry, "");
            Assert.Equal("Firefox Installed", Next(states));
            // This is checked after the open watcher has reported the new entry, so the closed
            // watcher had the same chance to report it.
            Assert.Equal(0, closedStates.Count);
            watcher.Close(watcher);
        }

        [Fact]
        public void OtherNamesRaiseNothing()
        {
            var states = new BlockingCollection<string>();
            FileWatcher watcher = Watch(_folder, states);

            File.WriteAllText(Path.Combine(_folder, ExtensionNames.SafeWebNameChrome), "");
            File.WriteAllText(Path.Combine(_folder, "other.xpi"), "");
            File.WriteAllText(Path.Combine(_folder, ExtensionNames.SafeWebNameFirefox), "");

            // The Chrome name and other.xpi were written first, yet the only event expected is the
            // Firefox one, and the count check finds nothing else queued.
            Assert.Equal("Firefox Installed", Next(states));
            Assert.Equal(0, states.Count);
            watcher.Close(watcher);
        }

        [Fact]
        public void AMissingFolderRaisesNothingAndDoesNotThrow()
        {
            var states = new BlockingCollection<string>();
            string missing = Path.Combine(_folder, "missing");

            // The watcher is created before its folder exists. The test expects neither the
            // constructor nor Close to throw, and no event even after the folder and the entry
            // appear.
            FileWatcher watcher = Watch(missing, states);
            Directory.CreateDirectory(missing);
            File.WriteAllText(Path.Combine(missing, ExtensionNames.SafeWebNameFirefox), "");
            watcher.Close(watcher);

            Assert.Equal(0, states.Count);
        }
    }
}
