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
                // The connection runs on its own thread, logging and calling the server until the
                // menu shows the user logged in; shutting down before would log after the shutdown.
                AddInHarness.WaitFor(() => harness.VisibleMenuItems.Contains("Synchronize"));
            }
            Assert.Contains("was shut down because Outlook was closed", File.ReadAllLines(Log.LogFileName).Last());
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
