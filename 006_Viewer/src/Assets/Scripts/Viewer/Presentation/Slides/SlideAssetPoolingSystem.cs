using CalraTo.PoolingSystemNS;

namespace CalraTo.Viewer.Presentation.Slides
{
    /// <summary>
    /// Pool of the slide assets (images of slides); its prefab carries the slide asset's RawImage, input toolbox and collider.
    /// </summary>
    public class SlideAssetPoolingSystem : RectTransformPoolingSystem<SlideAsset>
    {
    }
}
