namespace Echo
{
    /// <summary>
    /// Progress of the download of the AI characters' reference files.
    /// </summary>
    public struct AIFileDownloadStatus
    {
        public bool IsDone;
        public bool success;
        public int resultCount;
        public int totalCount;
    }
}
