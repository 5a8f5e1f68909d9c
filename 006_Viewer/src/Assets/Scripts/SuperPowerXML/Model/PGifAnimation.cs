/*
 * An ordered list of GIF frames plus an iteration count; Frames starts empty.
 */
using System.Collections.Generic;

namespace SuperPowerXML.Model
{
    public class PGifAnimation
    {
        public List<PGifFrame> Frames { get; set; }
        
        public int AnimationIterations { get; set; } 

        public PGifAnimation()
        {
            Frames = new List<PGifFrame>();
        }
    }
}
