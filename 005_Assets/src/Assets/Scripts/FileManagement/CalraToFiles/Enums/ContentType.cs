namespace CalraTo.FileManagement.CalraToFiles.Enums
{
    /// <summary>
    /// Define the different icon that will be used. Types of files
    /// </summary>
    public enum ContentType
    {    

        /// <summary>
        /// All values are explicit, so reordering the members does not change their numbers. Other
        /// = 0 is the default.
        /// </summary>
        Other = 0,         //Any type of file that will not be able to read
        Folder = 1,
        FolderUp = 2, // turn to folder up
        Presentation = 3, //Micorsoft Powerpoint file type
        PDF = 4,
        XLS = 5, //Microsoft excel
        IMG = 6, //image
        DOC = 7, //text
        AIV = 8, // audio
        VID = 9, // video
        PGS = 10,
        AR = 11, //Augmented Reality File
        VR = 12, // Virtual Reality File
    }
}
