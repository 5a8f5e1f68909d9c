/*
 * A plain property bag describing a file to pack into an XR asset. It has no behaviour, and unset
 * members keep null, false or zero.
 */
namespace CalraTo.XR
{
    /// <summary>
    /// Holds information about file to be packed in xr asset.
    /// </summary>
    public class XRMetaData
    {

        public string Name { get; set; }
        public string URL { get; set; }
        public bool Ortho { get; set; }
        public string Asset { get; set; }
        public int Version { get; set; }
        public float Horizontal { get; set; }
        public float vertical { get; set; }
        public float Scale { get; set; }
        public float ScaleMin { get; set; }
        public float ScaleMax { get; set; }
        public float LowerLimit { get; set; }
        public float UpperLimit { get; set; }
        public bool Animated { get; set; }
        public float Speed { get; set; }
        public bool ModuleCollider { get; set; }
        public float OffsetX { get; set; }
        public float OffsetY { get; set; }
        public float OffsetZ { get; set; }
        /// <summary>
        /// XOffset and YOffset are separate from OffsetX and OffsetY, and nothing here links the
        /// two pairs.
        /// </summary>
        public float XOffset { get; set; }
        public float YOffset { get; set; }

    }
}
