namespace SuperPowerXML.Model
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Defines shape
    /// </summary>
    public class PShape
    {
        #region Private Fields

        private List<PShapeAnimation> _animationEffects;

        #endregion

        #region Getters and Setters

        /// <summary>
        /// Gets or sets the TextBody
        /// </summary>
        public PTextBody TextBody { get; set; }

        /// <summary>
        /// Gets or sets the Position
        /// </summary>
        public PVector2D Position { get; set; }
        
        public PVector2D OriginalPosition { get; set; }

		public PDefaultToolBox ToolBox { get; set; }

        public PHyperlink Hyperlink { get; set; }

        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        public float Height { get; set; }

        /// <summary>
        /// Gets or sets the width.
        /// </summary>
        public float Width { get; set; }

        /// <summary>
        /// Gets or sets the image.
        /// </summary>
        public PImage Image { get; set; }

        /// <summary>
        /// Gets or sets the type of the shape.
        /// </summary>
        public PShapeType Type { get; set; }

        /// <summary>
        /// Gets or sets the shape id.
        /// </summary>
        public int ShapeID { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Separate storage: setting ShapeName never changes Name, and any use of it raises a
        /// compiler warning.
        /// </summary>
        [Obsolete("This property is obsolete. Use Name property instead.")]
        public string ShapeName { get; set; }

        /// <summary>
        /// Gets or sets the shape depth.
        /// </summary>
        public int Depth { get; set; }

        /// <summary>
        /// Gets or sets the CustomSettings
        /// </summary>
        public PShapeCustomSettings CustomSettings { get; set; }

        /// <summary>
        /// Gets or sets the MediaFormat
        /// </summary>
        public PMediaFormat MediaFormat { get; set; }

        /// <summary>
        /// Gets or sets the GifAnimation
        /// </summary>
        public PGifAnimation GifAnimation { get; set; }

        public float Rotation { get; set; }

        public PVector2D Center { get; set; }

        /// <summary>
        /// Plain value with no check that a shape with this ID exists.
        /// </summary>
        public int ParrentShapeID { get; set; }

        /// <summary>
        /// Gets or sets the animation effects list
        /// </summary>
        public List<PShapeAnimation> AnimationEffects
        {
            // Created on first read, so the getter never returns null, even after null is
            // assigned. GetAllAnimations and PSlide.GetAnimationSequence rely on this.
            get
            {
                if (_animationEffects == null)
                {
                    _animationEffects = new List<PShapeAnimation>();
                }

                return _animationEffects;
            }

            set
            {
                _animationEffects = value;
            }
        }
        
        #endregion

        /// <summary>
        /// No default is assigned, so this stays null until set.
        /// </summary>
        public IEnumerable<PShapeBehaviour> Behaviours { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PShape"/> class.
        /// </summary>
        public PShape()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PShape"/> class.
        /// </summary>
        /// <param name="shapeID">Id of the shape</param>
        /// <param name="x">Left</param>
        /// <param name="y">Top</param>
        /// <param name="width">Width</param>
        /// <param name="height">Height</param>
        /// <param name="type">Type of the shape</param>
        public PShape(int shapeID, float x, float y, float width, float height, PShapeType type)
        {
            // Position and OriginalPosition are separate instances with equal values, so changing
            // Position leaves the original coordinates intact.
            Position = new PVector2D(x, y);

            OriginalPosition = new PVector2D(x, y);

            Width = width;

            Height = height;

            ShapeID = shapeID;

            Type = type;
        }

        /// <summary>
        /// Returns a new list. The shape's own effects come first, then each image paragraph's
        /// effects in paragraph order. Nothing is sorted, and a null text body, paragraph list or
        /// effects list is skipped.
        /// </summary>
        public List<PShapeAnimation> GetAllAnimations()
        {
            var animations = new List<PShapeAnimation>();

            animations.AddRange(AnimationEffects);

            if (TextBody != null && TextBody.ImageParagraphs != null)
            {
                foreach (var imageParagraph in TextBody.ImageParagraphs)
                {
                    if (imageParagraph.AnimationEffects != null)
                    {
                        animations.AddRange(imageParagraph.AnimationEffects);
                    }
                }
            }

            return animations;
        }
    }
}
