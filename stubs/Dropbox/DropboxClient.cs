// Stand-in for Dropbox.Api's DropboxClient and its file routes (the package is not served here): a
// small replacement of the storage service. Files are kept in a local folder, the one the
// DROPBOX_STANDIN_FOLDER environment variable names, else DropboxStandIn under the user's local
// app data. Every upload gives the file a new revision.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Dropbox.Api.Files;

namespace Dropbox.Api
{
    public class DropboxClient
    {
        public DropboxClient(string accessToken)
        {
            string folder = Environment.GetEnvironmentVariable("DROPBOX_STANDIN_FOLDER");
            if (string.IsNullOrEmpty(folder))
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DropboxStandIn");
            Files = new FileRoutes(folder);
        }

        public FileRoutes Files { get; private set; }
    }
}

namespace Dropbox.Api.Files
{
    public class FileRoutes
    {
        private readonly string folder;

        internal FileRoutes(string folder)
        {
            this.folder = folder;
        }

        /// <summary>Stores body under path. A cancelled upload leaves the stored file as it was.</summary>
        public Task<Metadata> UploadAsync(string path, Stream body, Action<long> progress, CancellationToken cancel)
        {
            return Task.Run(() =>
            {
                string file = Local(path);
                string part = file + ".part";
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                try
                {
                    using (FileStream target = File.Create(part))
                        Copy(body, target, progress, cancel);
                    if (File.Exists(file))
                        File.Delete(file);
                    File.Move(part, file);
                }
                finally
                {
                    if (File.Exists(part))
                        File.Delete(part);
                }
                File.WriteAllText(file + ".rev", Guid.NewGuid().ToString("N"));
                return Read(path);
            });
        }

        /// <summary>The file's metadata, or null when nothing is stored under path.</summary>
        public Task<Metadata> GetMetadataAsync(string path)
        {
            return Task.Run(() => Read(path));
        }

        /// <summary>Writes the stored file into target; FileNotFoundException when there is none.</summary>
        public Task<Metadata> DownloadAsync(string path, Stream target, Action<long> progress, CancellationToken cancel)
        {
            return Task.Run(() =>
            {
                Metadata metadata = Read(path);
                if (metadata == null)
                    throw new FileNotFoundException("Nothing is stored at " + path);
                using (FileStream source = File.OpenRead(Local(path)))
                    Copy(source, target, progress, cancel);
                return metadata;
            });
        }

        /// <summary>Removes the file; returns what was removed, or null when there was nothing.</summary>
        public Task<Metadata> DeleteAsync(string path)
        {
            return Task.Run(() =>
            {
                Metadata metadata = Read(path);
                if (metadata != null)
                {
                    File.Delete(Local(path));
                    File.Delete(Local(path) + ".rev");
                }
                return metadata;
            });
        }

        private string Local(string path)
        {
            return Path.Combine(folder, path.TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
        }

        private Metadata Read(string path)
        {
            string file = Local(path);
            if (!File.Exists(file))
                return null;
            return new Metadata
            {
                Rev = File.Exists(file + ".rev") ? File.ReadAllText(file + ".rev") : string.Empty,
                Size = (ulong)new FileInfo(file).Length
            };
        }

        private static void Copy(Stream from, Stream to, Action<long> progress, CancellationToken cancel)
        {
            var buffer = new byte[81920];
            long done = 0;
            int read;
            while ((read = from.Read(buffer, 0, buffer.Length)) > 0)
            {
                cancel.ThrowIfCancellationRequested();
                to.Write(buffer, 0, read);
                done += read;
                if (progress != null)
                    progress(done);
            }
        }
    }
}
