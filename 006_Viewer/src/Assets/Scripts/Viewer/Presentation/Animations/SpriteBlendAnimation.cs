/*
 * Applies a texture sub-rectangle to the RawImage on a blend animation's target by copying its
 * material and setting the main texture's scale and offset. SetCoordinates stores the rectangle
 * and applies it at once if the material already has a texture. Otherwise it waits for the 2D
 * asset controller's OnAtlasesLoaded event, whose handler unsubscribes itself after one use.
 */
using CalraTo.Viewer.AssetControllers;
using CalraTo.Viewer.Presentation.Animations.Behaviours;
using CalraTo.Viewer.Presentation.Behaviours;
using CalraTo.Viewer.Presentation.Slides;
using UnityEngine;
using UnityEngine.UI;


namespace CalraTo.Viewer.Presentation.Animations
{
    public class SpriteBlendAnimation
    {
        private RawImage _sprite;

        public BlendAnimationBase BlendAnimation { get; set; }

        private bool m_UvSetted = false;
        private Rect m_ComputedUVs { get; set; }

        /// <summary>
        /// Read lazily from the target's Shape. The nullable backing field stays empty while no
        /// Shape is found, so the lookup repeats and the default Rect is returned.
        /// </summary>
        private Rect m_ImageUVs
        {
            get
            {
                if (_imageUVs.HasValue == false)
                {
                    Shape shape = BlendAnimation.Target.GetComponent<Shape>();
                    if (shape)
                        _imageUVs = shape.UVs;
                }
                return _imageUVs.GetValueOrDefault();
            }
        }
        private Rect? _imageUVs;

        private _2DAssetController m_AssetController2D { get { return Singleton<PresentationControlsBehaviour>.Instance.PresentationManager.AssetController2D; } }

        public SpriteBlendAnimation(BlendAnimationBase blendAnimation)
        {
            BlendAnimation = blendAnimation;
            _sprite = BlendAnimation.Target.GetComponent<RawImage>();
        }

        /// <summary>
        /// Set correct UV coordinates.
        /// </summary>
        public void SetCoordinates(Rect computedUVs)
        {
            m_ComputedUVs = computedUVs;

            // Without a RawImage nothing is applied, although the rectangle is still stored.
            if(_sprite==null)
            {
                UnityEngine.Debug.LogError("Sprite is null.");
                return;
            }
                

            if (_sprite.material.mainTexture == null)
                m_AssetController2D.OnAtlasesLoaded += Instance_OnAtlasesLoaded;
            else
                Instance_OnAtlasesLoaded(this, new System.EventArgs());
        }

        private void Instance_OnAtlasesLoaded(object sender, System.EventArgs e)
        {
            m_AssetController2D.OnAtlasesLoaded -= Instance_OnAtlasesLoaded;

            _sprite.gameObject.GetComponent<RawImage>();
            SetShaderCoordinates();
        }

        private void SetShaderCoordinates()
        {
            if (!m_UvSetted)
            {
                if (_sprite == null)
                    return;

                var material = _sprite.material;
                // The image gets its own material copy, so the texture scale and offset set below
                // do not change other images that use the original material. The original is then
                // destroyed.
                _sprite.material = MonoBehaviour.Instantiate(material);
                MonoBehaviour.Destroy(material);
              
                // The rect's width and height become the texture scale, and its x and y become the
                // offset. For example, x 0, y 0, width 0.5, height 1 shows the left half of the
                // texture.
                _sprite.material.SetTextureScale("_MainTex", new Vector2(m_ComputedUVs.width, m_ComputedUVs.height));
                _sprite.material.SetTextureOffset("_MainTex", new Vector2(m_ComputedUVs.x, m_ComputedUVs.y));

                // uvRect is reset to the full image, so the crop comes only from the material.
                _sprite.uvRect = new Rect(0, 0, 1, 1);
            }
        }

        /// <summary>
        /// Corners in the order top-left, top-right, bottom-left, bottom-right, with V = 1 at the
        /// top.
        /// </summary>
        public static Vector2[] GetDefaultUV()
        {
            return new Vector2[4]{
                new Vector2(0, 1),
                new Vector2(1, 1),
                new Vector2(0, 0),
                new Vector2(1, 0)
            };
        }
    }
}
