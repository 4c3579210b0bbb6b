// Stand-in for Dropbox.Api.Files.Metadata (the package is not served here): what the local-folder
// storage tells about a stored file.
namespace Dropbox.Api.Files
{
    public class Metadata
    {
        public string Rev { get; set; }
        public ulong Size { get; set; }
    }
}
