using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using QuabeLio.Net;
using Xunit;
using BookingServer = QuabeLio.Server.BookingServer;

namespace QuabeLio.Tests
{
    public class UpdateModuleTests
    {
        [Fact]
        public void EachConnectionChecksForAnUpdateAndUnpacksOneOverTheAddInFolder()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            File.WriteAllText(Path.Combine(folder, "QuabeLio.dll.config"), "old");
            // The replacement has the same name as the old file, so it needs its own sibling
            // folder.
            var newFile = Path.Combine(Directory.CreateDirectory(Path.Combine(folder + "-new")).FullName, "QuabeLio.dll.config");
            File.WriteAllText(newFile, "new");
            var update = folder + ".zip";
            var zip = new Tallerel.IO.ZipFile();
            zip.AddFile(new FileInfo(newFile));
            zip.Save(update);

            using (var harness = new AddInHarness(seed =>
            {
                seed["Settings"]["Handshake"]["DisabledModules"] = new JArray();
                // With this false the check can run again, so the later connection triggers a
                // second check.
                seed["Settings"]["Handshake"]["Settings"]["CheckOnlyForAddInUpdatesOnce"] = false;
            }))
            {
                // The first check must finish before the program folder is pointed at the temp
                // folder.
                AddInHarness.WaitFor(() => harness.Messages.Contains("No new version is available."));
                OutlookContext.Current.AddInInfo.AddInProgramFolder = folder;

                using (var server = harness.StartServer(seed =>
                {
                    seed["Settings"]["Handshake"]["DisabledModules"] = new JArray();
                    seed["Settings"]["UpdateFile"] = update;
                    seed["Settings"]["UpdateVersion"] = "1.1.0.0";
                }))
                {
                    ServiceConnectivity.Instance.Connect();
                    AddInHarness.WaitFor(() => harness.Messages.Contains("A new version of Tallerel Booking is available."));
                }
            }

            Assert.Equal("new", File.ReadAllText(Path.Combine(folder, "QuabeLio.dll.config")));
            Assert.True(File.Exists(Path.Combine(folder, "QuabeLio-1.0.0.0.bak")));
            // Only the replaced config and the backup may remain, so any leftover file fails here.
            Assert.Equal(2, Directory.GetFiles(folder).Length);
        }
    }
}
