/*
 * Rotation animation values given as from, to and by amounts.
 */
namespace SuperPowerXML.Model
{
    public class PRotationEffect
    {
        public float By { get; set; }
        public float From { get; set; }
        public float To { get; set; }
    }
}
