using System;
using System.Collections.Generic;

namespace SuperPowerXML.Model
{
    /// <summary>
    /// Represents imageParagraph 
    /// </summary>
    public class PImageParagraph
    {
        private PVector2D position;

        private float width;

        private float height;

        /// <summary>
        /// Stored as given, with no range check against the text body's paragraphs.
        /// </summary>
        private int paragraphIndex;

        private List<PShapeAnimation> animationEffects;

        /// <summary>
        /// Gets or sets the Image
        /// </summary>
        public PImage Image { get; set; }

        /// <summary>
        /// Gets or sets the Position
        /// </summary>
        public PVector2D Position
        {
            get
            {
                return position;
            }
            set
            {
                position = value;
            }
        }

        /// <summary>
        /// Gets or sets the Height
        /// </summary>
        public float Height
        {
            get
            {
                return height;
            }
            set
            {
                height = value;
            }
        }

        /// <summary>
        /// Gets or sets the Width
        /// </summary>
        public float Width
        {
            get
            {
                return width;
            }
            set
            {
                width = value;
            }
        }

        /// <summary>
        /// Gets or sets the ParagraphIndex
        /// </summary>
        public int ParagraphIndex
        {
            get
            {
                return paragraphIndex;
            }
            set
            {
                paragraphIndex = value;
            }
        }

        /// <summary>
        /// Gets or sets the AnimationEffects
        /// </summary>
        public List<PShapeAnimation> AnimationEffects
        {
            get
            {
                return animationEffects;
            }
            set
            {
                animationEffects = value;
            }
        }

        /// <summary>
        /// Leaves AnimationEffects and Position null. GetAllAnimations and GetAnimationSequence
        /// skip a null effects list, but readers of Position receive null.
        /// </summary>
        public PImageParagraph()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PImageParagraph"/> class.
        /// </summary>
        /// <param name="paragraphIndex">Index of the paragraph</param>
        /// <param name="left">Left</param>
        /// <param name="top">Top</param>
        public PImageParagraph(int paragraphIndex, float left, float top)
        {
            this.ParagraphIndex = paragraphIndex;
            this.AnimationEffects = new List<PShapeAnimation>();
            this.Position = new PVector2D(left, top);
        }
    }
}
