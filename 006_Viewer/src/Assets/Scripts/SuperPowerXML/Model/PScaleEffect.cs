/*
 * Scale animation values given as from, to and by 2D vectors, each null until set.
 */
namespace SuperPowerXML.Model
{
    public class PScaleEffect
    {
        public PVector2D By { get; set; }
        public PVector2D From { get; set; }
        public PVector2D To { get; set; }
    }
}
