namespace SuperPowerXML.Model
{
    public class PPresentationInfo
    {
        private string presentationName;

        /// <summary>
        /// Kept as a string; this class neither parses nor validates it.
        /// </summary>
        private string updated;

        private float size;

        /// <summary>
        /// Gets or sets the presentationName
        /// </summary>
        public string PresentationName
        {
            get
            {
                return presentationName;
            }
            set
            {
                presentationName = value;
            }
        }

        /// <summary>
        /// Gets or sets the updated
        /// </summary>
        public string Updated
        {
            get
            {
                return updated;
            }
            set
            {
                updated = value;
            }
        }

        /// <summary>
        /// Gets or sets the size of presentation
        /// </summary>
        public float Size
        {
            get
            {
                return size;
            }
            set
            {
                size = value;
            }
        }

        #region Constructors

        /// <summary>
        /// Leaves the name and Updated null and Size at 0.
        /// </summary>
        public PPresentationInfo()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PPresentationInfo"/> class
        /// </summary>
        public PPresentationInfo(string presentationName, float size, string updated)
        {
            Size = size;
            Updated = updated;
            PresentationName = presentationName;
        }

        #endregion
    }
}
