namespace CalraTo.FileManagement.CalraToFiles.Enums
{
    /// <summary>
    /// Enum that defines the grid size to show the files in different folders
    /// </summary>
    public enum FilesGridSize
    {   /// <summary>
        /// Compact mode allow to load more items and render them faster    
        /// </summary>
        Compact, //6
        /// <summary>
        /// In normal mode all the thumnails are a little bit wider
        /// </summary>
        Normal, //4 items per row
        /// <summary>
        /// In large mode, there are only 2 columns and the items are twice as big.
        /// </summary>
        large //2
    }
}
