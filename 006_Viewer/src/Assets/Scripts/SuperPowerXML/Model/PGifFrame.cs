/*
 * One GIF frame, with its name and delay; the parameterless constructor leaves both unset.
 */
namespace SuperPowerXML.Model
{
    public class PGifFrame
    {
        public string FrameName { get; set; }

        public float AnimationDelay { get; set; }

        public PGifFrame(string frameName)
        {
            FrameName = frameName;
        }

        public PGifFrame()
        {

        }
    }
}
