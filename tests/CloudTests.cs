/*
 * Backup round trips through the Dropbox client's local-folder storage, using a MariaDB server
 * from the MariaDb fixture. A site folder and databases are packed, uploaded, then downloaded into
 * a fresh folder and a dropped database. A wrong key or a non-zip archive must fail with a
 * PKZIPError message, and cancel, delete and the announcement of a newer revision are checked. The
 * constructor points DROPBOX_STANDIN_FOLDER at this instance's temp folder, saves a
 * CloudAccessToken and lays out tool wrappers; Dispose undoes each of these. One more test checks
 * FileDownloader against a local HttpListener.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BRADEZO.Model;
using BRADEZO.Utility;
using Xunit;

namespace BRADEZO.Tests
{
    /// <summary>Cloud backups through the local-folder storage stand-in, with a real MariaDB.</summary>
    public class CloudTests : IClassFixture<MariaDb>, IDisposable
    {
        private readonly MariaDb db;
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder and
        /// storage, sites and junk archives never mix between tests.
        /// </summary>
        private readonly string temp = Path.Combine(Path.GetTempPath(), "cloud-" + Guid.NewGuid().ToString("N"));
        private readonly string configFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
        /// <summary>
        /// The configuration file's text is kept so that Dispose can write it back after
        /// SaveAppSetting has changed it.
        /// </summary>
        private readonly string config;
        private readonly string[] tools;

        public CloudTests(MariaDb db)
        {
            this.db = db;
            config = File.ReadAllText(configFile);
            // DropboxClient reads this variable in its constructor, so clients created after this
            // line keep their files under temp\storage.
            Environment.SetEnvironmentVariable("DROPBOX_STANDIN_FOLDER", Path.Combine(temp, "storage"));
            Settings.SaveAppSetting("CloudAccessToken", "test-token");
            // Wrappers under bin\mysql\bin run the MariaDB tools with --no-defaults, so no option
            // file is read; Dispose deletes them.
            tools = new[]
            {
                TestBundle.Wrapper("bin\\mysql\\bin\\mysqldump.exe", "exec mariadb-dump --no-defaults \"$@\""),
                TestBundle.Wrapper("bin\\mysql\\bin\\mysql.exe", "exec mariadb --no-defaults \"$@\"")
            };
            // The program signs in to MySQL as root with the password "root".
            try { db.Sql("ALTER USER 'root'@'localhost' IDENTIFIED BY 'root'"); }
            catch (InvalidOperationException) { }
        }

        public void Dispose()
        {
            File.WriteAllText(configFile, config);
            Environment.SetEnvironmentVariable("DROPBOX_STANDIN_FOLDER", null);
            foreach (string tool in tools)
                File.Delete(tool);
            // Only the archive folder inside the user's cloud pack folder is removed, and the pack
            // folder itself only when nothing else is left in it.
            string pack = Settings.GetCurrentUserMAMPFreeCloudPackFolder();
            FileManager.DeleteDirectory(Path.Combine(pack, Constants.MAMPCloudArchiveFolder));
            if (Directory.Exists(pack) && Directory.GetFileSystemEntries(pack).Length == 0)
                Directory.Delete(pack);
            FileManager.DeleteDirectory(temp);
        }

        /// <summary>
        /// Each call gives a new empty document root under temp; the default key has 20 characters,
        /// inside the 16 to 32 range checked in BaseTests.
        /// </summary>
        private MAMPSettings Site(bool encrypted, string key = "first-key-0123456789")
        {
            string root = Path.Combine(temp, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            return new MAMPSettings { DocumentRoot = root, IsCloudEncrypted = encrypted, CloudEncryptionKey = key };
        }

        private static CloudOperations Cloud(MAMPSettings data, NetworkHelper.HandleRequest newCloudFile = null)
        {
            // Only the settings and the new-cloud-file callback are given; the other six arguments
            // are null.
            return new CloudOperations(null, data, null, null, null, null, newCloudFile, null);
        }

        private static void Upload(MAMPSettings data, string localPath)
        {
            var done = new ManualResetEventSlim();
            // IsCloudEncrypted picks both the archive name and the encryption flag; done.Set is
            // passed as the callback, and if it is not called within 30 seconds the test fails.
            Cloud(data).LogAndSave(data.IsCloudEncrypted ? Constants.LocalhostCloudEncryptedName : Constants.LocalhostCloudName,
                localPath, done.Set, data.IsCloudEncrypted);
            Assert.True(done.Wait(30000), "the upload did not finish");
        }

        private string Junk()
        {
            string junk = Path.Combine(temp, Guid.NewGuid().ToString("N") + ".zip");
            File.WriteAllText(junk, "not a zip archive");
            return junk;
        }

        [Fact]
        public async Task UploadThenDownloadRestoresSiteAndDatabase()
        {
            // Plain with every database dumped, then encrypted with one database.
            foreach (bool encrypted in new[] { false, true })
            {
                db.Sql("CREATE DATABASE shop; CREATE TABLE shop.item (name VARCHAR(20)); INSERT INTO shop.item VALUES ('lamp')", "root");
                MAMPSettings data = Site(encrypted);
                Directory.CreateDirectory(Path.Combine(data.DocumentRoot, "css"));
                File.WriteAllText(Path.Combine(data.DocumentRoot, "css", "site.css"), "body {}");

                string archive = Cloud(data).PackFolder(db.Port, "root", encrypted ? "shop" : string.Empty);
                Assert.NotNull(archive);
                Upload(data, archive);
                string name = "/" + (encrypted ? Constants.LocalhostCloudEncryptedName : Constants.LocalhostCloudName);
                // The revision held by the storage must equal the CloudFileRev that the upload
                // wrote into the settings.
                string rev = (await Cloud(data).DoesFileExists(name)).Rev;
                Assert.Equal(rev, data.CloudFileRev);

                db.Sql("DROP DATABASE shop", "root");
                // A new empty root and a cleared revision make the download start from nothing;
                // afterwards CloudFileRev must hold the uploaded revision again.
                data.DocumentRoot = Site(encrypted).DocumentRoot;
                data.CloudFileRev = null;
                Assert.True(await Cloud(data).LogAndDownload(db.Port, "root"));

                Assert.Equal("body {}", File.ReadAllText(Path.Combine(data.DocumentRoot, "css", "site.css")));
                Assert.Equal("lamp", db.Sql("SELECT name FROM shop.item", "root").Trim());
                Assert.Equal(rev, data.CloudFileRev);
                db.Sql("DROP DATABASE shop", "root");
            }
        }

        [Fact]
        public async Task WrongKeyOrBrokenArchiveFailsWithPKZIPError()
        {
            MAMPSettings data = Site(true);
            File.WriteAllText(Path.Combine(data.DocumentRoot, "index.html"), "hello");
            Upload(data, Cloud(data).PackFolder(db.Port, "root", "mysql"));

            // A different key makes the download fail, and the check on index.html below shows
            // that nothing was extracted into the new root.
            data.CloudEncryptionKey = "other-key-0123456789";
            data.DocumentRoot = Site(true).DocumentRoot;
            var wrongKey = await Assert.ThrowsAsync<InvalidDataException>(() => Cloud(data).LogAndDownload(db.Port, "root"));
            Assert.StartsWith("PKZIPError-", wrongKey.Message);
            Assert.False(File.Exists(Path.Combine(data.DocumentRoot, "index.html")));

            MAMPSettings plain = Site(false);
            // A text file uploaded as the plain archive fails with the same exception type and
            // prefix as a wrong key.
            Upload(plain, Junk());
            var broken = await Assert.ThrowsAsync<InvalidDataException>(() => Cloud(plain).LogAndDownload(db.Port, "root"));
            Assert.StartsWith("PKZIPError-", broken.Message);
        }

        [Fact]
        public async Task CancelStopsTheDownloadAndDeleteRemovesTheArchive()
        {
            MAMPSettings data = Site(false);
            Upload(data, Junk());

            CloudOperations cloud = Cloud(data);
            // Cancelling before the download starts must still make LogAndDownload throw
            // OperationCanceledException or a subclass.
            cloud.CancelPendingOperation(true);
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => cloud.LogAndDownload(db.Port, "root"));

            Cloud(data).LogAndDelete(Constants.LocalhostCloudName);
            // After the delete, the metadata lookup gives null and a download returns false
            // instead of throwing.
            Assert.Null(await Cloud(data).DoesFileExists("/" + Constants.LocalhostCloudName));
            Assert.False(await Cloud(data).LogAndDownload(db.Port, "root"));
        }

        [Fact]
        public void NewerRevisionInTheCloudIsAnnounced()
        {
            MAMPSettings other = Site(false);
            Upload(other, Junk());

            MAMPSettings watched = Site(false);
            // The watcher starts with the revision already stored, so 4 seconds must pass without
            // an announcement; only the second upload's new revision may set the event within 10
            // seconds.
            watched.CloudFileRev = other.CloudFileRev;
            watched.IsCloudActive = true;
            var announced = new ManualResetEventSlim();
            try
            {
                Cloud(watched, announced.Set).CheckChangesOnFolder();
                Assert.False(announced.Wait(4000), "the revision it already has was announced");

                Upload(other, Junk());
                Assert.True(announced.Wait(10000), "the newer revision was not announced");
            }
            finally
            {
                watched.IsCloudActive = false;
            }
        }

        [Fact]
        public void FileDownloaderGetsTextAndBytesAndThrowsWithoutAServer()
        {
            byte[] body = Encoding.UTF8.GetBytes("{\"de\": \"Grüße\"}");
            string url = "http://127.0.0.1:" + BaseTests.FreePort() + "/banner.json";
            var listener = new HttpListener();
            // The prefix is the URL up to and including its last slash, since HttpListener
            // prefixes must end in a slash.
            listener.Prefixes.Add(url.Substring(0, url.LastIndexOf('/') + 1));
            listener.Start();
            Task.Run(() =>
            {
                // The server answers exactly two requests, one for each download below, and then
                // its loop ends.
                for (int i = 0; i < 2; i++)
                {
                    HttpListenerContext context = listener.GetContext();
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });

            var loader = new FileDownloader();
            Assert.Equal("{\"de\": \"Grüße\"}", loader.DownloadAsStringNonThread(url));
            Assert.Equal(body, loader.DoDownloadSynchronous(url));

            listener.Stop();
            // With the listener stopped the request fails, and the WebException reaches the
            // caller.
            Assert.Throws<WebException>(() => loader.DownloadAsStringNonThread(url));
        }
    }
}
