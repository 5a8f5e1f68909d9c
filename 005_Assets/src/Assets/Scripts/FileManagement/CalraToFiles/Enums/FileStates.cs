namespace CalraTo.FileManagement.CalraToFiles.Enums
{
    /// <summary>
    /// This enum represent the state of the file
    /// </summary>
    public enum FileStates
    {        
        /// <summary>
        /// first file when open app
        /// waiting sending info to opener
        /// </summary>
        INIT,
        /// <summary>
        /// File is in queue to download
        /// </summary>
        IN_QUEUE,
        /// <summary>
        /// File is downloading
        /// </summary>
        DOWNLOADING,
        /// <summary>
        /// File is paused
        /// </summary>
        PAUSED,
        /// <summary>
        /// File is converting after download, from cache to parent folder
        /// </summary>
        COVERTING,
        /// <summary>
        /// File is completly downloaded
        /// </summary>
        COMPLETED,

        /// <summary>
        /// only cache and remote files
        /// </summary>
        ON_DEMAND,

        /// <summary>
        /// This file is incompatible and will never can be opened
        /// </summary>
        INCOMPATIBLE
    }
}
