/*
 * Starts the add-in through AddInHarness and checks what startup shows. With a valid server, the
 * Tallerel menu appears and then gains Synchronize, and startup and shutdown lines reach the log.
 * When SiteUrl is empty or not http, one message box gives the reason and the menu keeps only two
 * items.
 */
using System;
using System.IO;
using System.Linq;
using Tallerel;
using Xunit;

namespace QuabeLio.Tests
{
    public class AddInStartupTests
    {
        [Fact]
        public void StartupShowsTheTallerelMenuAndShutdownIsLogged()
        {
            // Length of the log before the harness starts, so later checks read only what this run
            // appended; it is zero when no log file exists yet.
            var logged = File.Exists(Log.LogFileName) ? File.ReadAllText(Log.LogFileName).Length : 0;
            using (var harness = new AddInHarness())
            {
                var menu = (OutlookStandIn.CommandBarPopup)harness.Menu;
                Assert.Equal("Tallerel", menu.Caption);
                Assert.Contains("About Tallerel Booking", harness.VisibleMenuItems);
                Assert.Equal(Path.GetDirectoryName(typeof(ThisAddIn).Assembly.Location), OutlookContext.Current.AddInInfo.AddInProgramFolder);
                AddInHarness.WaitFor(() => File.ReadAllText(Log.LogFileName).Substring(logged).Contains("Core initialization"));
                AddInHarness.WaitFor(() => harness.VisibleMenuItems.Contains("Synchronize"));
            }
            // Checked after the using block, because disposing the harness is what stops the
            // add-in and writes this line.
            Assert.Contains("QuabeLio was shut down because Outlook was closed.", File.ReadAllText(Log.LogFileName).Substring(logged));
        }

        [Theory]
        [InlineData("", "The server URL is not specified.")]
        [InlineData("ftp://127.0.0.1/", "The server URL is not a valid http or https address.")]
        public void StartupWithoutAnHttpSiteUrlShowsWhyAndLoadsNoModule(string siteUrl, string reason)
        {
            using (var harness = new AddInHarness(siteUrl: siteUrl))
            {
                AddInHarness.WaitFor(() => harness.Messages.Count > 0);
                Assert.Equal("Tallerel Booking was unable to start. " + reason, harness.Messages.Single());
                Assert.Equal(new[] { "Connecting to Tallerel...", "About Tallerel Booking" }, harness.VisibleMenuItems);
            }
        }
    }
}
