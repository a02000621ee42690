namespace SkyDrive
{
    /// <summary>
    /// What Browse and BrowseEX find in a folder: StatusCode is 1 on success and 0 on failure, and info
    /// holds Size entries.
    /// </summary>
    class FileInfo
    {
        public int StatusCode;
        public int Size;
        public FileInfoItem[] info;
    }

    /// <summary>
    /// One file or folder of a FileInfo; ThumbnailUrl and OriginalUrl are filled by BrowseEX alone.
    /// </summary>
    class FileInfoItem
    {
        public string FileID;
        public string FileName;
        public string FileSize;
        public string FileType;
        public string FileModifiedTime;
        public string ThumbnailUrl;
        public string OriginalUrl;
    }
}
