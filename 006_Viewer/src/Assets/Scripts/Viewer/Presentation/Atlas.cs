/*
 * Runtime atlas types: Atlas pairs an ID with its texture, size and material, and AtlasInfo links
 * one imported region to its Atlas.
 */
using UnityEngine;

namespace CalraTo.Viewer.Presentation
{
    public class Atlas
    {
        public string ID { get; set; }
        public Texture2D Texture { get; set; }
        public Vector2 Size { get; set; }
        public Material Material { get; set; }
    }

    public class AtlasInfo
    {
        public AtlasData.Information Info { get; set; }
        public Atlas Atlas { get; set; }
    }
}
