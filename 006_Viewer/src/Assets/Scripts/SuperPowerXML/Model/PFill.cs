/*
 * Describes a shape fill as an image, a color and a fill type.
 */
namespace SuperPowerXML.Model
{
    /// <summary>
    /// Shape fill effect
    /// </summary>
    public class PFill
    {
        private PImage image;

        private PColor color;

        /// <summary>
        /// Set by the constructor; the color field is independent of it.
        /// </summary>
        private PFillType fillType;

        public PImage Image
        {
            get
            {
                return image;
            }
            set
            {
                image = value;
            }
        }

        public PColor Color
        {
            get
            {
                return color;
            }
            set
            {
                color = value;
            }
        }

        public PFillType FillType
        {
            get
            {
                return fillType;
            }
            set
            {
                fillType = value;
            }
        }

        /// <summary>
        /// This is the only constructor, so every fill starts as an image fill with a null color.
        /// </summary>
        public PFill(PImage image)
        {
            Image = image;
            FillType = PFillType.Image;
        }
    }
}
