/*
 * Base for mask-based wipe transitions on a RawImage. It puts the image on a copy of its material
 * with a blending shader, looks up a mask sprite named by the subclass in a blend-mask atlas, and
 * tweens the shader's _Cutoff from 0 toward To. Action resets the mask inversion, starts the
 * asynchronous texture setup, inverts the mask for forward playback and then starts the tween, so
 * the tween can begin before the mask texture is assigned. The mask's atlas rectangle becomes a
 * texture scale and offset, which subclasses reshape through ModifyBlendCoordinates and the flip
 * and rotate helpers.
 */
using System;
using CalraTo.Viewer.AssetControllers;
using CalraTo.Viewer.Presentation.Behaviours;
using CalraTo.Viewer.Presentation.Slides;
using UnityEngine;
using UnityEngine.UI;


namespace CalraTo.Viewer.Presentation.Animations.Behaviours

{
    public abstract class BlendAnimationBase : BaseBehaviourAnimation<float>, IDefaultBehaviour
    {
		   private const string BLEND_MASKS_ATLAS_NAME = "BlendingMasks.png";

        /// <summary>
        /// Refreshed by every read of m_IsShaderSet and set to true by both SetShader overloads.
        /// </summary>
        bool _isShaderSet = false;

        private bool m_IsShaderSet
        {
            get
            {
                // Compares against the live material's shader name, so a material swapped
                // elsewhere is noticed on the next check.
                _isShaderSet = Target.GetComponent<RawImage>().material.shader.name == ShaderName;
				return _isShaderSet;
            }
        }

        private Vector2[] _uvOld;
        Material _material;

        protected abstract string SpriteName { get; }

        protected virtual string ShaderName
        {
            get { return "Galdevex/BlendingSprite"; }
        }

        private _2DAssetController m_AssetController2D {
            get
            {
                return Singleton<PresentationControlsBehaviour>.Instance.PresentationManager.AssetController2D;
            }
        }

        private bool IsBlendingMapLoaded
        {
            get
            {
                return m_AssetController2D.GetAtlas(BLEND_MASKS_ATLAS_NAME) != null;
            }
        }

        /// <summary>
        /// Get always rereads the RawImage's material, so after SetShader it returns the
        /// instantiated copy; the setter only writes the field, which the next get replaces.
        /// </summary>
        public Material Material
        {
            get
            {
                _material = Target.GetComponent<RawImage>().material;
                return _material;
            }
            set
            {
                _material = value;
            }
        }

        public float BlendAmount
        {
            set {
                Material.SetFloat("_CutoffBlend", value);
            }
        }

        Rect? m_ImageUVs;
        protected virtual void Awake()
        {
            // To is 1.2 rather than 1, and Tween treats any p of 1 or more as reaching the end.
            To = 1.2f;
            // Loading is skipped when an atlas with this name is already registered with the 2D
            // asset controller.
            if (!IsBlendingMapLoaded)
            {

                LoadBlendingMap();
            }
        }
        protected void LoadBlendingMap()
        {

            m_AssetController2D.LoadAtlas("BlendingShader/BlendingMasks/BlendingMasks", true, true);

        }

        public override void Action()
        {
                // _Invert is reset to 0 first, so forward playback ends with the toggle below
                // setting it to 1 and reverse playback keeps 0.
                SetNormalBlendMask();
                // This is async void and is not awaited: it returns at its first await, and
                // base.Action below starts the tween while the mask is still being fetched.
                SetBlendTexture();

            
            if (!Reverse)
            {
                ReverseBlendMask();
            }
            base.Action();
        }
  

        public override float GetInitial()
        {
            return 0;
        }

        private async void SetBlendTexture()
        {
            m_ImageUVs = Target.GetComponent<RawImage>()?.uvRect;

            // The shader swap happens before the await, so the material copy already exists when
            // ReverseBlendMask in Action writes _Invert.
            if (!m_IsShaderSet)
            {
                SetShader();
            }
            var atlasInfo = await m_AssetController2D.GetAtlasForImage(SpriteName);

            // The component may have been destroyed during the await; OnDestroy sets this flag so
            // no material is touched afterwards.
            if (_isDestroying)
            {
                return;
            }

            // On a missing atlas or texture the atlas is requested again and the lookup repeated
            // once; a second null atlas logs an error, while a null texture falls through to the
            // warning below.
            if (atlasInfo == null || atlasInfo.Atlas.Texture == null)
            {

                Singleton<PresentationControlsBehaviour>.Instance.PresentationManager.AssetController2D.LoadAtlas("BlendingShader/BlendingMasks/BlendingMasks", true, false);
                atlasInfo = await m_AssetController2D.GetAtlasForImage(SpriteName);

                if (atlasInfo == null)
                {

                    Debug.LogError("Atlas is null. Sprite name: " + SpriteName);
                    return;
                }

            }
            
            Texture tex = atlasInfo.Atlas.Texture;

            if (tex == null)
            {
                Debug.LogWarning("Blending mask texture is NULL!");
                return;
            }

            Material.SetTexture("_BlendTex", tex);
            SetBlendTextureCoordinates(atlasInfo, tex.width, tex.height);
            SetMainTextureCoordinates();


        }

        /// <summary>
        /// Converts the sprite's pixel rectangle, measured from the atlas's top-left, into UVs with
        /// the origin at bottom-left. Example: a 1024×1024 atlas with position (256, 0) and size
        /// (256, 256) gives top-left (0.25, 1), top-right (0.5, 1), bottom-left (0.25, 0.75) and
        /// bottom-right (0.5, 0.75).
        /// </summary>
        private void SetBlendTextureCoordinates(AtlasInfo atlasInfo, float atlasWidth, float atlasHeight)
        {
            var pivot = atlasInfo.Info.Position;
            var size = atlasInfo.Info.Size;
            _uvOld = new Vector2[4];
            _uvOld[0] = new Vector2(pivot.x / atlasWidth, (atlasHeight - pivot.y) / atlasHeight); // left, top
            _uvOld[1] = new Vector2((pivot.x + size.x) / atlasWidth, (atlasHeight - pivot.y) / atlasHeight);// right , top
            _uvOld[2] = new Vector2(pivot.x / atlasWidth, (atlasHeight - (pivot.y + size.y)) / atlasHeight); // left, bottom
            _uvOld[3] = new Vector2((pivot.x + size.x) / atlasWidth, (atlasHeight - (pivot.y + size.y)) / atlasHeight);

            // _uvOld holds the unmodified corners while the hook runs, and the rotate helpers read
            // it as their pivot source.
            _uvOld = ModifyBlendCoordinates(_uvOld);

            SetTextureCoordinates(_uvOld, "_BlendTex", true);

        }

        protected void SetMainTextureCoordinates()
        {
            if (gameObject == null)
            {

                return;
            }

            // The shape's UVs select the part of the main texture this image shows, and are copied
            // onto _MainTex so the blending material samples the same region.
            var shape = gameObject.GetComponent<Shape>();

            if (shape == null)
            {
                return;
            }

            Material.SetTextureScale("_MainTex", new Vector2(shape.UVs.width, shape.UVs.height));
            Material.SetTextureOffset("_MainTex", new Vector2(shape.UVs.x, shape.UVs.y));
        }

        /// <summary>
        /// Corners are read as left-top, right-top, left-bottom, and uv[3] is not used: scale is
        /// (right − left, top − bottom) and offset is (left, bottom). The example corners give
        /// offset (0.25, 0.75) and scale (0.25, 0.25); after FlipHorizontaly left is 0.5 and right
        /// 0.25, so scale x becomes −0.25 and the mask is mirrored.
        /// </summary>
        protected void SetTextureCoordinates(Vector2[] uvOld, string texName, bool onMaterial = false)
        {
            Vector4 uvr = new Vector4(uvOld[0].x, uvOld[2].y, uvOld[1].x, uvOld[0].y);
            RawImage rawImage = Target.GetComponent<RawImage>();
            Rect uvRect = new Rect(uvr.x, uvr.y, uvr.z - uvr.x, uvr.w - uvr.y);

            // With onMaterial the named texture's tiling is set on the material; otherwise the
            // RawImage's uvRect is replaced and texName is ignored.
            if (onMaterial)
            {
                Material.SetTextureScale(texName, new Vector2(uvr.z - uvr.x, uvr.w - uvr.y));
                Material.SetTextureOffset(texName, new Vector2(uvr.x, uvr.y));
            }
            else
            {
                rawImage.uvRect = uvRect;
            }
        }

        /// <summary>
        /// Hook for subclasses to reorient the mask; the default keeps the atlas orientation.
        /// </summary>
        protected virtual Vector2[] ModifyBlendCoordinates(Vector2[] uvOld)
        {
            return uvOld;

        }

        /// <summary>
        /// Instantiating a copy keeps the shader change from reaching other images that share the
        /// original material.
        /// </summary>
        protected virtual void SetShader()
        {
            RawImage img = Target.GetComponent<RawImage>();
            Material tempMaterial = Instantiate(img.material);
            tempMaterial.shader = Shader.Find(ShaderName);
            img.material = tempMaterial;

            _isShaderSet = true;
        }

        /// <summary>
        /// Unlike the parameterless overload, this changes the shader on the current material in
        /// place and marks it as set even when the name differs from ShaderName; the next
        /// m_IsShaderSet read recomputes the flag.
        /// </summary>
        public virtual void SetShader(string shaderName)
        {
            Target.GetComponent<RawImage>().material.shader = Shader.Find(shaderName);
            _isShaderSet = true;
        }

        protected override void Tween(float p)
        {
            Material.SetFloat("_Cutoff", p);
            if (p >= 1)
            {
                TweenCompleted();
            }
        }

        private void TweenCompleted()
        {
        }

        public void SetDefault()
        {
            Reverse = false;
            SetToInitial();
        }

        /// <summary>
        /// Only flips Reverse and leaves the current _Cutoff value as it is.
        /// </summary>
        public void SetDefaultReverse()
        {
            Reverse = true;
        }

        /// <summary>
        /// Swaps the left and right corners of each row in place and returns the same array.
        /// </summary>
        protected Vector2[] FlipHorizontaly(Vector2[] uv)
        {
            //FLIP HORIZONTALY 
            Vector2 temp = uv[0];
            uv[0] = uv[1];
            uv[1] = temp;

            temp = uv[2];
            uv[2] = uv[3];
            uv[3] = temp;
            return uv;

        }

        /// <summary>
        /// Swaps the top and bottom rows in place and returns the same array.
        /// </summary>
        protected Vector2[] FlipVerticaly(Vector2[] uv)
        {
            //FLIP VERTICALY 
            Vector2 temp = uv[0];
            Vector2 temp1 = uv[1];

            uv[0] = uv[2];
            uv[1] = uv[3];

            uv[2] = temp;
            uv[3] = temp1;
            return uv;
        }


        protected void SetInvertBlendMask()
        {
            Material.SetFloat("_Invert", 1);
        }

        protected void SetNormalBlendMask()
        {
            Material.SetFloat("_Invert", 0);
        }

        /// <summary>
        /// Toggles _Invert between 0 and 1 after making sure the blending material is in place.
        /// </summary>
        private void ReverseBlendMask()
        {
            if (!m_IsShaderSet)
            {
                SetShader();
            }
            if (Material.GetFloat("_Invert") == 0)
            {
                SetInvertBlendMask();
                return;
            }

            SetNormalBlendMask();
        }

        /// <summary>
        /// Expects _uvOld to be filled, which holds when called from ModifyBlendCoordinates. The
        /// shader gets a −90° rotation about the top-left corner, while the corner UVs are turned
        /// +90° about the same point and reordered so the new top-left comes from the old
        /// top-right. Example: corners (0,1), (1,1), (0,0), (1,0) become (0,2), (1,2), (0,1), (1,1)
        /// up to float rounding.
        /// </summary>
        protected Vector2[] RotateBlendMaskLeft()
        {
            float rotationAngle = -(float)Math.PI / 2;
			Material.SetFloat("_CenterX", _uvOld[0].x);
			Material.SetFloat("_CenterY", _uvOld[0].y);
			Material.SetFloat("_Rotation", rotationAngle);

            Vector2[] rotationCoordinates = new Vector2[4];
			rotationAngle = (float)Math.PI / 2;
            rotationCoordinates[0] = RotatePointAround(_uvOld[1], _uvOld[0], rotationAngle);
            rotationCoordinates[1] = RotatePointAround(_uvOld[3], _uvOld[0], rotationAngle);
            rotationCoordinates[2] = RotatePointAround(_uvOld[0], _uvOld[0], rotationAngle);
            rotationCoordinates[3] = RotatePointAround(_uvOld[2], _uvOld[0], rotationAngle);

            return rotationCoordinates;
        }

        /// <summary>
        /// Runs the left rotation and then both flips, which reverses the corner order; the
        /// shader's −90° rotation set by the left call is kept.
        /// </summary>
        protected Vector2[] RotateBlendMaskRight()
        {
            Vector2[] coordinates = RotateBlendMaskLeft();
            coordinates = FlipHorizontaly(coordinates);
            return FlipVerticaly(coordinates);
        }

        /// <summary>
        /// Rotates counter-clockwise by angle radians about center: an offset (x, y) maps to (x cos
        /// − y sin, x sin + y cos), so (1, 0) rotated by π/2 becomes (0, 1).
        /// </summary>
        Vector2 RotatePointAround(Vector2 point, Vector2 center, float angle)
        {
            Matrix4x4 rotationMatrix;

            rotationMatrix = new Matrix4x4();
            rotationMatrix.m00 = Mathf.Cos(angle);         // [0,0]
            rotationMatrix.m10 = Mathf.Sin(angle);          // [0,1]
            rotationMatrix.m01 = -Mathf.Sin(angle);        // [1,0]
            rotationMatrix.m11 = Mathf.Cos(angle);         // [1,1]


            Vector3 newVect = new Vector4(point.x, point.y, 0f);
            Vector3 newCenter = new Vector4(center.x, center.y, 0f);
            newVect -= newCenter;    //move to new center
            newVect = rotationMatrix.MultiplyVector(newVect);
            newVect += newCenter;

            return newVect;
        }

        /// <summary>
        /// Degrees to radians: 90 gives about 1.5708.
        /// </summary>
        public float ConvertToRadians(double angle)
        {
            return (float)(Math.PI / 180 * angle);
        }

        /// <summary>
        /// Completing sets _Cutoff back to 0, the value GetInitial reports, rather than to To.
        /// </summary>
        public override void Complete()
        {
            Tween(0);
        }

        private bool _isDestroying = false;

        public void OnDestroy()
        {
            _isDestroying = true;
        }
    }
}
