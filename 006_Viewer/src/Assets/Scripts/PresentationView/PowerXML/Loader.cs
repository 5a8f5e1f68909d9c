/*
 * Load returns null and builds no presentation.
 */
using SuperPowerXML.Model;

namespace Assets.Scripts.PresentationView.PowerXML
{
    public class Loader
    {
        public static PPresentation Load()
        {
            return null;
        }
    }
}
