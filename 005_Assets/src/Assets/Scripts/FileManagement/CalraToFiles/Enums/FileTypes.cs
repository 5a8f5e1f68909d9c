namespace CalraTo.FileManagement.CalraToFiles.Enums
{
    /// <summary>
    /// Enum defines the different types of file managered on the app
    /// </summary>
    public enum FileTypes
    {        
        /// <summary>
        /// File like Calrato file, Youtube Video, Web page..
        /// </summary>
        File,
        /// <summary>
        /// Folders can contain another folders and files, like ShareFile Folder
        /// </summary>
        Folder
    }
}
