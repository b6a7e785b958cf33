/*
 * Downloads an add-in upgrade archive on a thread-pool thread, backs up the current program folder
 * into a zip, extracts the archive over it and reports the outcome through the UpdateResult event.
 * DownloadUpdate queues DoWork, and DoWork holds a per-instance lock so overlapping requests run
 * one after another. Only Outlook 2013 and 2016 go on to download. The archive is written next to
 * the add-in as "<AssemblyName>.poa", and an empty or failed download counts as no update. If
 * backup or extraction throws, no event is raised and the exception goes to the error callback
 * given to SafeThreadPool.Execute, which logs it.
 */
using System;
using System.IO;
using System.Net;
using Tallerel;
using Tallerel.IO;
using Tallerel.Threading;


namespace QuabeLio
{
    public class AddInUpdater
    {
        /// <summary>
        /// Attached to the WebClient as its Credentials for the download request.
        /// </summary>
        private readonly NetworkCredential _serverCredentials;
        /// <summary>
        /// Per-instance lock that serializes DoWork runs queued by repeated DownloadUpdate calls.
        /// </summary>
        private readonly object _lock = new object();
        public event EventHandler<AddInUpdateEventArgs> UpdateResult;

        public string DownloadUrl { get; private set; }
        public Runtime.AugmentedOutlookAddInInfo CurrentAddIn { get; private set; }
        /// <summary>
        /// True only while DoWork is inside its try block; it is set on the worker thread and read
        /// by other threads without the lock.
        /// </summary>
        public bool IsDownloadInProgress { get; private set; }

        public AddInUpdater(string downloadUrl, Runtime.AugmentedOutlookAddInInfo currentAddIn, NetworkCredential serverCredentials)
        {
            DownloadUrl = downloadUrl;
            CurrentAddIn = currentAddIn;
            _serverCredentials = serverCredentials;
        }


        /// <summary>
        /// Returns at once; the result arrives only through UpdateResult, which is raised on the
        /// worker thread while the lock is held.
        /// </summary>
        public void DownloadUpdate()
        {
            SafeThreadPool.Execute(DoWork, ex =>
            {
                Log.Error(UncategorizedLogEvents.Uncategorized_568, "An error occurred while attempting to download upgrade archive", ex);
            });
        }


        private void DoWork()
        {
            lock (_lock)
            {
                if (CurrentAddIn.OutlookVersion.OfficeVersion == OfficeVersion.Office2013 || 
                    CurrentAddIn.OutlookVersion.OfficeVersion == OfficeVersion.Office2016)
                {
                    try
                    {
                        // The finally below resets this even when the download, backup or
                        // extraction throws.
                        IsDownloadInProgress = true;

                        var updateIsAvailable = DownloadUpgradeArchive();
                        if (updateIsAvailable)
                        {
                            // The downloaded archive stays inside a TempFile scope for the whole
                            // backup and extraction.
                            using (new TempFile(UpgradeFileName))
                            {
                                ReplaceOriginalWithUpgrade();
                            }
                            // Raised only after the new files are on disk, so handlers never see
                            // this status before the replacement is done.
                            FireUpdateAvailable();
                        }
                        else
                        {
                            FireNoUpdateAvailable();
                        }
                    }
                    finally
                    {
                        IsDownloadInProgress = false;
                    }
                }
                else
                {
                    // Any other Office version is logged with its version details and answered as
                    // if no update existed.
                    Log.Info(OutlookAddInLogEvents.UnSupportedOutlookVersionAskedForUpdate, "Unsupported addin version asked for an update.", new
                    {
                        OfficeVersion = CurrentAddIn.OutlookVersion?.OfficeVersion.GetName(),
                        OutlookVersion = CurrentAddIn.OutlookVersion?.ToString(),
                        AddInVersion = CurrentAddIn.AssemblyVersion?.ToString(),
                        AssemblyName = CurrentAddIn.AssemblyName,
                        ProductVersion = CurrentAddIn.ProductVersion?.ToString(),
                    });

                    FireNoUpdateAvailable();
                }
            }
        }

        private string UpgradeFileName
        {
            get
            {
                // Example: AssemblyName "Addin" in folder "C:\P" gives "C:\P\Addin.poa"; the same
                // path is used to download, extract and size-check the archive.
                return Path.Combine(CurrentAddIn.AddInProgramFolder, CurrentAddIn.AssemblyName + ".poa");
            }
        }

        private bool DownloadUpgradeArchive()
        {
            try
            {
                using (var client = new WebClient())
                {
                    // The add-in's UserAgent is sent so the server sees which add-in is asking.
                    client.Headers[HttpRequestHeader.UserAgent] = CurrentAddIn.UserAgent;
                    client.Credentials = _serverCredentials;
                    client.DownloadFile(DownloadUrl, UpgradeFileName);
                }

                var fileInfo = new FileInfo(UpgradeFileName);
                // A zero-byte response is deleted and reported as no update instead of being
                // extracted.
                if (fileInfo.Length == 0)
                {
                    fileInfo.Delete();
                    return false;
                }

                return true;
            }
            catch (WebException wex)
            {
                // Only the WebException status is logged. Both catch blocks fall through to return
                // false, so listeners see a network error as "no update".
                Log.Error(UncategorizedLogEvents.Uncategorized_569, "Error contacting server: " + wex.Status);
            }
            catch (Exception ex)
            {
                Log.Error(UncategorizedLogEvents.Uncategorized_570, ex.ToAggregatedErrorMessage());
            }
            return false;
        }

        private void ReplaceOriginalWithUpgrade()
        {
            // The backup must come first, because extraction overwrites the files it is meant to
            // capture.
            ArchiveOriginal();
            ExtractAndDeleteUpgradeArchive();
        }

        private void ArchiveOriginal()
        {
            var zip = new ZipFile();
            // GetFiles returns only top-level files, so subdirectories of the program folder are
            // not backed up.
            foreach (var fileInfo in new DirectoryInfo(CurrentAddIn.AddInProgramFolder).GetFiles())
            {
                // Skipping .poa keeps the downloaded archive out of the backup, and skipping .bak
                // keeps earlier backups out of it.
                if (fileInfo.Extension != ".poa" && fileInfo.Extension != ".bak")
                {
                    zip.AddFile(fileInfo);
                }
            }
            zip.Save(Path.Combine(CurrentAddIn.AddInProgramFolder, CurrentAddIn.AssemblyName + "-" + CurrentAddIn.AssemblyVersion + ".bak"));
        }

        private void ExtractAndDeleteUpgradeArchive()
        {
            var zip = new ZipFile();
            // Unpacks the downloaded archive straight into the live program folder.
            zip.Extract(UpgradeFileName, CurrentAddIn.AddInProgramFolder);
        }

        private void FireUpdateAvailable()
        {
            FireEvent(AddInUpdateEventArgs.UpdateStatus.UpdateAvailable);
        }

        private void FireNoUpdateAvailable()
        {
            FireEvent(AddInUpdateEventArgs.UpdateStatus.NoUpdateAvailable);
        }

        private void FireEvent(AddInUpdateEventArgs.UpdateStatus status)
        {
            // Copying the delegate first means an unsubscribe on another thread between the null
            // check and the call cannot make it null.
            var result = UpdateResult;
            if (result != null)
            {
                result(this, new AddInUpdateEventArgs(status));
            }
        }
    }
}
