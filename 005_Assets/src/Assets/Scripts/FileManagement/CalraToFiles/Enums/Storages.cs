namespace CalraTo.FileManagement.CalraToFiles.Enums
{
    /// <summary>
    /// Enum that define that wich storage will be used to retrieve
    /// the files on the file system 
    /// </summary>
    public enum Storages {        
        
        /// <summary>
        /// Private = 0 is the default. No member has the value 1.
        /// </summary>
        Private=0,// to download its own files
        Company=2 // to download company and its own files

    }
}
