/*
 * A link that points either to a slide number or to a web address; the constructor used decides
 * which.
 */
namespace SuperPowerXML.Model
{
    public class PHyperlink
    {
        public enum HyperLinkTypeEnum
        {
            Slide = 0,
            Web = 1
        }

        public int SlideNumber { get; set; }
        
        public string Address { get; set; }
        
        /// <summary>
        /// Because the field defaults to Slide, the parameterless constructor gives a slide link
        /// with SlideNumber 0.
        /// </summary>
        public HyperLinkTypeEnum HyperLinkType = HyperLinkTypeEnum.Slide;

        public PHyperlink()
        {
        }

        public PHyperlink(int slideNumber)
        {
            SlideNumber = slideNumber;
            HyperLinkType = HyperLinkTypeEnum.Slide;
        }

        public PHyperlink(string address)
        {
            Address = address;
            HyperLinkType = HyperLinkTypeEnum.Web;
        }
    }
}
