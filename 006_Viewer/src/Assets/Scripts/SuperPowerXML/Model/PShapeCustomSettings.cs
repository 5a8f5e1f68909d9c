/*
 * Per-shape runtime settings: an enabled flag, an animation-done flag, and 3D vectors for local
 * position, scale, rotation and background transform, each vector null until assigned.
 */
namespace SuperPowerXML.Model
{
    public class PShapeCustomSettings
    {
        public bool AnimationDone = false;

        public PShapeCustomSettings()
        {

        }

        public bool Enabled { get; set; }
        public PVector3D LocalPosition { get; set; }
        public PVector3D LocalScale { get; set; }
        public PVector3D Rotation { get; set; }
        public PVector3D OriginalLocalScale { get; set; }
        public PVector3D BackgroundLocalScale { get; set; }
        public PVector3D BackgroundLocalPosition { get; set; }
    }
}
