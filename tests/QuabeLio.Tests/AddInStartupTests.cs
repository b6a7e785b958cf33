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
            using (var harness = new AddInHarness())
            {
                var menu = (OutlookStandIn.CommandBarPopup)harness.Menu;
                Assert.Equal("Tallerel", menu.Caption);
                Assert.Contains("About Tallerel Booking", harness.VisibleMenuItems);
                AddInHarness.WaitFor(() => File.ReadAllText(Log.LogFileName).Contains("Core initialization"));
            }
            // The environment info is logged on the thread pool and may come after the shutdown.
            var lines = File.ReadAllLines(Log.LogFileName);
            Assert.Contains(lines.Skip(Array.FindLastIndex(lines, x => x.Contains("Core initialization"))), x => x.Contains("was shut down because Outlook was closed"));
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
