/*
 * Moves a local site between this machine and a Dropbox account. PackFolder dumps MySQL and zips
 * the dump with the document root, LogAndSave uploads that archive in the background, and
 * LogAndDownload fetches it, unpacks it over the document root and feeds the dump to mysql. Each
 * transfer stores the cloud file's revision in data.CloudFileRev, and CheckChangesOnFolder
 * compares against it while polling, so only other revisions raise newCloudFile. SignIn reuses the
 * stored access token or asks through a login form, and progress, status text and the busy layer
 * go through optional delegates.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using BRADEZO.Model;
using BRADEZO.Windows;
using Dropbox.Api;
using Dropbox.Api.Files;
using Ionic.Zip;

namespace BRADEZO.Utility
{
    /// <summary>
    /// Backs the document root and a database up to the cloud drive and back. The archive holds the
    /// document root under htdocs/ and the database dump as database.sql.
    /// </summary>
    public class CloudOperations
    {
        public delegate void HandleVisibility(Visibility state);
        public delegate void HandleInt(int value);

        private const string DumpName = "database.sql";
        private const string SiteFolder = "htdocs";
        private const int PollMilliseconds = 3000;

        // One watch of the cloud file per program, however often the cloud options change.
        private static volatile bool watching;

        /// <summary>
        /// Optional; when null, Log writes nothing.
        /// </summary>
        private readonly AppLog dv;
        private readonly MAMPSettings data;
        /// <summary>
        /// Optional; called with Collapsed after a failure and at the end of every download.
        /// </summary>
        private readonly HandleVisibility layer;
        /// <summary>
        /// Receives each status line that Say also logs at level I.
        /// </summary>
        private readonly NetworkHelper.HandleRequestWithStringParam message;
        /// <summary>
        /// progressInit gets the bar's maximum (100) and progressChange each new percent, both on
        /// the UI thread.
        /// </summary>
        private readonly HandleInt progressInit;
        private readonly HandleInt progressChange;
        /// <summary>
        /// Called by the watcher once for each revision it finds in the cloud that differs from the
        /// known one.
        /// </summary>
        private readonly NetworkHelper.HandleRequest newCloudFile;
        /// <summary>
        /// Called when the token cannot be saved for lack of access rights.
        /// </summary>
        private readonly NetworkHelper.HandleRequest restartAsAdmin;
        /// <summary>
        /// Shared by every upload and download of this instance; once cancelled, a source stays
        /// cancelled, so later transfers of the same instance get an already cancelled token.
        /// </summary>
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();

        /// <summary>
        /// Any of the delegates may be null; data must not be, as the methods read it without
        /// checks.
        /// </summary>
        public CloudOperations(AppLog dv, MAMPSettings data, HandleVisibility layer, NetworkHelper.HandleRequestWithStringParam message,
            HandleInt progressInit, HandleInt progressChange, NetworkHelper.HandleRequest newCloudFile, NetworkHelper.HandleRequest restartAsAdmin)
        {
            this.dv = dv;
            this.data = data;
            this.layer = layer;
            this.message = message;
            this.progressInit = progressInit;
            this.progressChange = progressChange;
            this.newCloudFile = newCloudFile;
            this.restartAsAdmin = restartAsAdmin;
        }

        /// <summary>Dumps the database (every database when it is empty) and packs it with the document root.</summary>
        public string PackFolder(int mysqlPort, string user, string database)
        {
            try
            {
                // The pack folder under the user's cloud folder, created if missing so the dump
                // and the archive can be written there.
                string folder = ArchiveFolder();
                Directory.CreateDirectory(folder);
                string dump = Path.Combine(folder, DumpName);
                Say("Dumping the database...");
                // An empty database dumps everything; otherwise the name is quoted so one with
                // spaces stays one argument, e.g. shop gives --databases "shop".
                RunMySqlTool("mysqldump.exe", Connection(mysqlPort, user) +
                    (string.IsNullOrEmpty(database) ? " --all-databases" : " --databases \"" + database + "\""), null, dump);

                Say("Packing the document root and the database...");
                // Named by CloudName, so an encrypted backup and a plain one use different file
                // names.
                string archive = Path.Combine(folder, CloudName(data));
                using (var zip = new ZipFile())
                {
                    // The password and AES-256 are set before any entry is added, because
                    // DotNetZip applies them to entries added afterwards.
                    if (data.IsCloudEncrypted)
                    {
                        zip.Password = data.CloudEncryptionKey;
                        zip.Encryption = EncryptionAlgorithm.WinZipAes256;
                        // A copy of the key goes to CloudEncryptionKey.txt on the desktop only
                        // when the settings ask for it.
                        if (data.IsCloudKeyOnDesktop)
                            File.WriteAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "CloudEncryptionKey.txt"), data.CloudEncryptionKey);
                    }
                    // The document root goes under htdocs/ and the dump at the archive root, the
                    // layout Unpack maps back.
                    zip.AddDirectory(data.DocumentRoot, SiteFolder);
                    zip.AddFile(dump, string.Empty);
                    zip.Save(archive);
                }
                // The dump is deleted only after a successful save; after a failure it stays in
                // the pack folder.
                File.Delete(dump);
                return archive;
            }
            catch (Exception ex)
            {
                // Failures are logged, reported and hide the layer; callers get null instead of an
                // exception and must check for it.
                Fail("Creating the archive failed", ex);
                return null;
            }
        }

        /// <summary>Uploads the archive in the background, keeps its revision and then calls afterUpload.</summary>
        public void LogAndSave(string cloudName, string localPath, NetworkHelper.HandleRequest afterUpload, bool encrypted)
        {
            // Runs on the thread pool and returns at once; the caller learns of success only
            // through afterUpload and of failure only through message.
            Task.Run(async () =>
            {
                try
                {
                    // SignIn may show the login form, which it opens on the UI thread itself.
                    DropboxClient client = SignIn();
                    Say(encrypted ? "Uploading the encrypted archive..." : "Uploading the archive...");
                    Metadata uploaded;
                    using (FileStream file = File.OpenRead(localPath))
                        uploaded = await client.Files.UploadAsync("/" + cloudName, file, Progress(file.Length), cancellation.Token);
                    // Keeping the uploaded revision makes the watcher treat this file as already
                    // known, so this program's own upload does not raise newCloudFile.
                    data.CloudFileRev = uploaded.Rev;
                    Say("Upload finished.");
                    if (afterUpload != null)
                        afterUpload();
                }
                catch (Exception ex)
                {
                    Fail("Upload to the cloud failed", ex);
                }
            });
        }

        /// <summary>
        /// Logs and reports a failure like the other methods but then rethrows, so callers must
        /// catch; SignIn runs on a pool thread.
        /// </summary>
        public async Task<Metadata> DoesFileExists(string cloudPath)
        {
            try
            {
                return await Task.Run(() => SignIn().Files.GetMetadataAsync(cloudPath));
            }
            catch (Exception ex)
            {
                Fail("Looking for data in the cloud failed", ex);
                throw;
            }
        }

        /// <summary>
        /// Restores the document root and the database from the cloud archive; false when there is
        /// none. A wrong key or a broken archive fails with a message starting "PKZIPError-".
        /// </summary>
        public async Task<bool> LogAndDownload(int mysqlPort, string user)
        {
            // Paths are worked out before the try so the finally block can remove them whatever
            // happens.
            string folder = ArchiveFolder();
            string archive = Path.Combine(folder, CloudName(data));
            string dump = Path.Combine(folder, DumpName);
            try
            {
                DropboxClient client = SignIn();
                // A null answer ends the restore with false before anything is written; other
                // errors reach the caller, as this method has no catch.
                Metadata stored = await client.Files.GetMetadataAsync("/" + CloudName(data));
                if (stored == null)
                    return false;

                Directory.CreateDirectory(folder);
                Say("Downloading the archive...");
                using (FileStream file = File.Create(archive))
                    stored = await client.Files.DownloadAsync("/" + CloudName(data), file, Progress((long)stored.Size), cancellation.Token);

                Say("Unpacking the document root...");
                // An unpack failure throws before mysql runs, so a wrong key leaves the database
                // as it was.
                Unpack(archive, dump);
                Say("Loading the database...");
                // mysql reads the dump on standard input and replays it against the local server.
                RunMySqlTool("mysql.exe", Connection(mysqlPort, user), dump, null);
                data.CloudFileRev = stored.Rev;
                Say("Download finished.");
                return true;
            }
            finally
            {
                // Removes the archive, the dump and the temporary .part file on success and
                // failure alike; no message is shown on failure, so callers must report errors
                // themselves.
                foreach (string file in new[] { archive, dump, dump + ".part" })
                    if (File.Exists(file))
                        File.Delete(file);
                if (layer != null)
                    HideLayer();
            }
        }

        public void LogAndDelete(string cloudName)
        {
            try
            {
                // Blocks the calling thread until the delete finishes; a null result is reported
                // as nothing to delete.
                Metadata deleted = SignIn().Files.DeleteAsync("/" + cloudName).GetAwaiter().GetResult();
                Say(deleted == null ? "There was no data in the cloud to delete." : "The data was deleted from the cloud.");
            }
            catch (Exception ex)
            {
                Fail("Deleting from the cloud failed", ex);
            }
        }

        /// <summary>
        /// Only true cancels; false does nothing.
        /// </summary>
        public void CancelPendingOperation(bool cancel)
        {
            if (cancel)
                cancellation.Cancel();
        }

        /// <summary>
        /// While the cloud is on, looks at the stored revision every few seconds and calls
        /// newCloudFile once for each revision that differs from data.CloudFileRev.
        /// </summary>
        public void CheckChangesOnFolder()
        {
            // The static flag keeps one watcher across all instances, so a second call while one
            // runs returns at once.
            if (watching)
                return;
            watching = true;
            Task.Run(async () =>
            {
                // The last revision already announced, so a new revision raises newCloudFile once,
                // though it stays unequal to CloudFileRev until downloaded.
                string announced = null;
                // The loop ends and the flag clears once IsCloudActive turns false; checks come
                // every PollMilliseconds (3 s) plus the request time.
                while (data.IsCloudActive)
                {
                    try
                    {
                        string token = Settings.ReadAppSetting("CloudAccessToken");
                        // Polling pauses during an upload and when no token is stored; the watcher
                        // never opens the login form.
                        if (!data.IsUploading && !string.IsNullOrEmpty(token))
                        {
                            // Uses the name for the current encryption setting, so switching
                            // encryption changes which file is watched.
                            Metadata stored = await new DropboxClient(token).Files.GetMetadataAsync("/" + CloudName(data));
                            if (stored != null && stored.Rev != data.CloudFileRev && stored.Rev != announced)
                            {
                                announced = stored.Rev;
                                if (newCloudFile != null)
                                    newCloudFile();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors are only logged; the loop carries on after the delay.
                        Log("E", "Checking the cloud for changes failed: " + FileManager.GetAllMessagesFromExceptionAndInnerExceptionAsString(ex));
                    }
                    await Task.Delay(PollMilliseconds);
                }
                watching = false;
            });
        }

        /// <summary>The archive's name in the cloud: the encrypted one while encryption is on.</summary>
        internal static string CloudName(MAMPSettings data)
        {
            // A null data falls back to the plain name.
            return data != null && data.IsCloudEncrypted ? Constants.LocalhostCloudEncryptedName : Constants.LocalhostCloudName;
        }

        private static string ArchiveFolder()
        {
            return Path.Combine(Settings.GetCurrentUserMAMPFreeCloudPackFolder(), Constants.MAMPCloudArchiveFolder);
        }

        private static string Connection(int mysqlPort, string user)
        {
            return "--host=127.0.0.1 --port=" + mysqlPort + " --user=" + user + " --password=root";
        }

        /// <summary>Runs the bundle's MySQL client program, its input or output bound to a file.</summary>
        private static void RunMySqlTool(string program, string arguments, string inputFile, string outputFile)
        {
            // The tool is taken from the bundle's bin\mysql\bin folder under the base path.
            var start = new ProcessStartInfo(Settings.GetBaseMampPath() + "bin\\mysql\\bin\\" + program, arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = inputFile != null,
                RedirectStandardOutput = outputFile != null,
                RedirectStandardError = true
            };
            using (Process process = Process.Start(start))
            {
                // Standard error is read asynchronously from the start, so a full error pipe
                // cannot stall the tool while its output or input is copied.
                Task<string> errors = process.StandardError.ReadToEndAsync();
                // Output is copied until the tool closes it, then input is written; each caller
                // uses only one of the two.
                if (outputFile != null)
                    using (FileStream output = File.Create(outputFile))
                        process.StandardOutput.BaseStream.CopyTo(output);
                if (inputFile != null)
                {
                    using (FileStream input = File.OpenRead(inputFile))
                        input.CopyTo(process.StandardInput.BaseStream);
                    // Closing standard input signals end of file, so mysql can finish and exit.
                    process.StandardInput.Close();
                }
                process.WaitForExit();
                // A nonzero exit throws with the tool's error text, which the calling method turns
                // into its failure.
                if (process.ExitCode != 0)
                    throw new InvalidOperationException(program + " failed: " + errors.Result);
            }
        }

        private void Unpack(string archive, string dump)
        {
            try
            {
                using (ZipFile zip = ZipFile.Read(archive))
                {
                    // The key must match the one PackFolder used; a wrong one surfaces as a
                    // ZipException when an entry is extracted.
                    if (data.IsCloudEncrypted)
                        zip.Password = data.CloudEncryptionKey;
                    foreach (ZipEntry entry in zip)
                    {
                        string target = entry.FileName == DumpName ? dump
                            : entry.FileName.StartsWith(SiteFolder + "/") ? Path.Combine(data.DocumentRoot, entry.FileName.Substring(SiteFolder.Length + 1))
                            : null;
                        if (target == null)
                            continue;
                        if (entry.IsDirectory)
                        {
                            Directory.CreateDirectory(target);
                            continue;
                        }
                        // Unpacked aside first: a wrong key must not leave an emptied file behind.
                        using (FileStream file = File.Create(dump + ".part"))
                            entry.Extract(file);
                        // Creates the parent folders, since a file entry can come before any
                        // directory entry for its folder.
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        // The same .part file is overwritten for each entry; LogAndDownload
                        // deletes it at the end.
                        File.Copy(dump + ".part", target, true);
                    }
                }
            }
            catch (ZipException ex)
            {
                // Zip errors become InvalidDataException carrying the PKZIPError- prefix callers
                // can match; other errors pass unchanged.
                throw new InvalidDataException("PKZIPError-" + ex.Message, ex);
            }
        }

        /// <summary>Reports transfer progress in percent; the bar starts at 0 of 100.</summary>
        private Action<long> Progress(long length)
        {
            // Each call resets the bar to a maximum of 100 before the transfer starts.
            if (progressInit != null)
                OnUiThread(() => progressInit(100));
            int last = -1;
            return done =>
            {
                // A zero length counts as done; e.g. 512 of 2048 bytes gives 25, with the product
                // computed as a long.
                int percent = length == 0 ? 100 : (int)(done * 100 / length);
                // Only a changed percent reaches the UI, so a transfer makes at most 101
                // dispatcher calls.
                if (percent != last && progressChange != null)
                    OnUiThread(() => progressChange(percent));
                last = percent;
            };
        }

        /// <summary>The stored token, else the login form's, kept in app settings for the next time.</summary>
        private DropboxClient SignIn()
        {
            // The stored token is reused without checking it; only a missing one opens the form.
            string token = Settings.ReadAppSetting("CloudAccessToken");
            if (string.IsNullOrEmpty(token))
            {
                string userId;
                token = ShowLoginForm(out userId);
                // A cancelled login or empty token throws, which ends the calling operation as a
                // failure.
                if (string.IsNullOrEmpty(token))
                    throw new InvalidOperationException("Not signed in to the cloud.");
                // If saving fails for lack of rights, the token is still used for this session and
                // restartAsAdmin is called; other save errors propagate.
                try
                {
                    Settings.SaveAppSetting("CloudAccessToken", token);
                    Settings.SaveAppSetting("CloudUserId", userId);
                }
                catch (Exception ex) when (ex is UnauthorizedAccessException || ex.InnerException is UnauthorizedAccessException)
                {
                    Log("E", "The cloud login could not be kept: " + ex.Message);
                    if (restartAsAdmin != null)
                        restartAsAdmin();
                }
            }
            return new DropboxClient(token);
        }

        /// <summary>
        /// Logs the text at level I, then passes it to message when one is set.
        /// </summary>
        private void Say(string text)
        {
            Log("I", text);
            if (message != null)
                message(text);
        }

        private void Fail(string what, Exception ex)
        {
            // The log gets the whole chain of exception messages; the user sees only the short
            // text with a period.
            Log("E", what + ": " + FileManager.GetAllMessagesFromExceptionAndInnerExceptionAsString(ex));
            Say(what + ".");
            if (layer != null)
                HideLayer();
        }

        private void Log(string level, string text)
        {
            if (dv != null)
                dv.Add2Log(level, text);
        }

        // The methods below touch WPF types; nothing else in this class does, so the rest runs
        // without WPF.
        private void HideLayer()
        {
            layer(Visibility.Collapsed);
        }

        private static void OnUiThread(Action action)
        {
            // With no WPF application running, the action runs on the calling thread.
            if (Application.Current != null)
                Application.Current.Dispatcher.Invoke(action);
            else
                action();
        }

        private static string ShowLoginForm(out string userId)
        {
            DropBoxLoginForm form = null;
            // The form is built and shown modally on the UI thread; the calling worker waits until
            // it closes.
            Application.Current.Dispatcher.Invoke(() =>
            {
                form = new DropBoxLoginForm(Settings.ReadAppSetting("CloudAppKey"));
                form.ShowDialog();
            });
            // UserId is read even after a cancelled login; only a true Result yields the token.
            userId = form.UserId;
            return form.Result ? form.AccessToken : null;
        }
    }

    public class FileDownloader
    {
        public string DownloadAsStringNonThread(string url)
        {
            // Blocks until the whole body arrives; errors reach the caller.
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
                return client.DownloadString(url);
        }

        public byte[] DoDownloadSynchronous(string url)
        {
            using (var client = new WebClient())
                return client.DownloadData(url);
        }
    }
}
