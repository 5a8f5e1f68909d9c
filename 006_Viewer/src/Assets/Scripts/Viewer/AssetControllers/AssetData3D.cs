using SuperPowerXML.Model;
using UnityEngine;

namespace CalraTo.Viewer.AssetControllers
{
    /// <summary>
    /// 3D content of a slide (a 3D-viewer toolbox): its parameters, the prefab loaded from its asset bundle and its instance.
    /// </summary>
    public class AssetData3D
    {
        public int SlideID { get; set; }
        public PSlide Slide { get; set; }
        public string JsonData { get; set; }
        /// <summary>
        /// Stays null when the bundle could not be loaded. Such content is never instantiated or
        /// shown.
        /// </summary>
        public GameObject Prefab { get; set; }
        public GameObject Instance { get; set; }
    }
}
