using System.Collections.Generic;

namespace SuperPowerXML.Model
{
    /// <summary>
    /// Tool box of a shape; the base of the toolboxes stored in presentation files
    /// </summary>
    public class PDefaultToolBox
    {
        /// <summary>
        /// The values follow declaration order from 0, so Edit is the default.
        /// </summary>
        public enum ToolBoxType
        {
            Edit,
            Explosion,
            Vanish,
            QuizLink,
            InlineQuiz,
            ImagePreview,
            VideoYouTube,
            Default,
            ModelViewer3D
        }

        public ToolBoxType Type { get; set; }

        public bool Lock { get; set; }

        /// <summary>
        /// Null unless set; nothing here creates the list.
        /// </summary>
        public List<int> GroupShapesID { get; set; }
    }
}
