/*
 * A slide background made of a color and an optional background image name. The image starts as
 * null and the color stays unset until it is assigned.
 */
namespace SuperPowerXML.Model
{
    public class PBackground
    {
        private PColor color;

        private string backgroundImage;
 
        public PColor Color
        {
            get { return color; }
            set { color = value; }
        }

        public string BackgroundImage
        {
            get { return backgroundImage; }
            set { backgroundImage = value; }
        }

        public PBackground()
        {
            this.backgroundImage = null;
        }
    }
}
