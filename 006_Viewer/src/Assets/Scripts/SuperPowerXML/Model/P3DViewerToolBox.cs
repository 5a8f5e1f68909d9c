namespace SuperPowerXML.Model
{
    /// <summary>
    /// Tool box of a shape that shows a 3D model
    /// </summary>
    public class P3DViewerToolBox : PDefaultToolBox
    {
        /// <summary>
        /// Kept as raw text; nothing here parses it.
        /// </summary>
        public string JSONParameter { get; set; }
    }
}
