namespace SuperPowerXML.Model
{
    using System.Collections.Generic;

    /// <summary>
    /// Text body
    /// </summary>
    public class PTextBody
    {
        private List<PImageParagraph> imageParagraphs;

        /// <summary>
        /// Gets or sets the imageParagraphs.
        /// </summary>
        /// <value>
        /// Images
        /// </value>
        /// <image>The <see cref="PTextBody"/> image</image>
        public List<PImageParagraph> ImageParagraphs
        {
            get
            {
                return imageParagraphs;
            }
            set
            {
                imageParagraphs = value;
            }
        }

        /// <summary>
        /// Starts empty but can be set to null. PShape.GetAllAnimations and
        /// PSlide.GetAnimationSequence both check for null.
        /// </summary>
        public PTextBody()
        {
            ImageParagraphs = new List<PImageParagraph>();
        }
    }
}
