/*
 * Describes an image reference: its name, two relative paths, width, height and scale factor.
 */
namespace SuperPowerXML.Model
{
    /// <summary>
    /// Image
    /// </summary>
    public class PImage
    {
        private string relativePathInPPT;

        private string name;

        private float width;

        private float height;

        /// <summary>
        /// Gets or sets the image binnary data path.
        /// </summary>
        public string RelativePathInPPT
        {
            get
            {
                return relativePathInPPT;
            }
            set
            {
                relativePathInPPT = value;
            }
        }

        public string RelativePath { get; set; }

        public float Height
        {
            get
            {
                return height;
            }

            set
            {
                height = value;
            }
        }

        public float Width
        {
            get
            {
                return width;
            }

            set
            {
                width = value;
            }
        }

        /// <summary>
        /// Image file name
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }

            set
            {
                name = value;
            }
        }

        /// <summary>
        /// Only the named constructor defaults this to 1; the parameterless constructor leaves it
        /// at 0.
        /// </summary>
        public float ScaleFactor { get; set; }

        public PImage()
        {
        }

        /// <summary>
        /// Width, height and both paths stay unset here and must be assigned afterwards.
        /// </summary>
        public PImage(string name, float scaleFactor = 1f)
        {
            this.name = name;
            ScaleFactor = scaleFactor;
        }
    }
}
