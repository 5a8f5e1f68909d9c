namespace CalraTo.FileManagement.CalraToFiles.Enums
{
    /// <summary>
    /// This enum represent the quality of the file
    /// </summary>
    public enum FileQualities
    {       
        /// <summary>
        /// Default = 0 is what default(FileQualities) gives. No member has the value 3.
        /// </summary>
        Default = 0,       
        /// <summary>
        /// This quality of file is HIGH RESOLUTION
        /// </summary>
        HighResolution = 1,
        
        /// <summary>
        /// This quality of file is for Widespread connection
        /// </summary>
        Widespread = 2,

        /// <summary> 
        /// This quality of file is for Widespread HIGH RESOLUTION connection
        /// </summary>
        WidespreadHighResolution=4
        
    }
}
