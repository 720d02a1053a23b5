using Echo.Shared.Api;

namespace Echo
{
    /// <summary>
    /// Progress of a file download: while not done it counts the files received; when done,
    /// result tells how it ended.
    /// </summary>
    public struct FileDownloadStatus
    {
        public bool isDone;
        public RequestResult result;
        public int resultCount;
        public int totalCount;
    }
}
