/*
 * Runs a form whose Shown handler awaits CloseAfterDelay and checks that Application.Run returns
 * once the delay has passed.
 */
using System.Diagnostics;
using System.Windows.Forms;
using Xunit;

namespace Setup.Tests
{
    public class ExtensionTests
    {
        [Fact]
        public void CloseAfterDelayClosesTheShownForm()
        {
            using (var form = new Form())
            using (var giveUp = new Timer { Interval = 10000 })
            {
                // Ends the run should CloseAfterDelay never close the form.
                giveUp.Tick += (sender, e) => form.Close();
                form.Shown += async (sender, e) =>
                {
                    giveUp.Start();
                    await form.CloseAfterDelay(300);
                };
                Stopwatch watch = Stopwatch.StartNew();

                Application.Run(form);

                // The elapsed time must be at least the 300 ms delay and under 9000 ms, so a close
                // by the 10-second backstop timer fails the test.
                Assert.InRange(watch.ElapsedMilliseconds, 300, 9000);
            }
        }
    }
}
