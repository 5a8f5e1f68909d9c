using System;
using System.Collections.Generic;
using System.Linq;

namespace SuperPowerXML.Model
{
	/// <summary>
	/// SlideObject
	/// </summary>
	public class PSlide
    {
		/// <summary>
		/// Gets or Sets the slide number
		/// Should match the number of the slide in PPresentation.Slides
		/// </summary>
		/// 
		public int SlideNumber { get; set; }

		/// <summary>
		/// Gets or sets the thumbnail image name
		/// </summary>
		/// 
		public string ThumbnailName { get; set; }

		/// <summary>
		/// Gets or Sets the actual path of thumbnail image name
		/// </summary>
		public string ThumbnailPath { get; set; }

		/// <summary>
		/// Gets or sets the background
		/// </summary>
		/// 
		public PBackground Background { get; set; }

		/// <summary>
		/// Gets or sets the shape tree
		/// </summary>
		/// 
		public PShapeTree ShapeTree { get; set; }

		/// <summary>
		/// Gets or Sets the Transition 
		/// </summary>
		/// 
		public PSlideShowTransition SlideShowTransition { get; set; }

        public PSlide()
        {
			// A new slide always has a tree and a transition. GetAnimationSequence reads
			// ShapeTree.Shapes without checking for null.
			ShapeTree = new PShapeTree();
			SlideShowTransition = new PSlideShowTransition();
		}

		/// <summary>
		/// Gets all animations that belongs to the parameter sequence index
		/// Sequence index points to a sequecne in which the effects are run 
		/// </summary>
		/// 
		public List<PShapeAnimation> GetAnimationSequence(int sequenceIndex) 
		{
			List<PShapeAnimation> animations = new List<PShapeAnimation>();

			foreach (var shape in ShapeTree.Shapes) 
			{
				// AnimationEffects never returns null and ToList never yields null, so this check
				// always passes.
				var shapeAnimations = shape.AnimationEffects.Where(a => a.SequenceIndex == sequenceIndex).ToList();

				if(shapeAnimations != null)
					animations.AddRange(shapeAnimations);

				if(shape.TextBody != null)
                {
					// Unlike PShape.GetAllAnimations, this loop expects ImageParagraphs and each
					// paragraph's AnimationEffects to be non-null.
					foreach(var textPar in shape.TextBody.ImageParagraphs)
                    {
						shapeAnimations = textPar.AnimationEffects.Where(a => a.SequenceIndex == sequenceIndex).ToList();

						if (shapeAnimations != null)
							animations.AddRange(shapeAnimations);
                    }
                }
			
			}

			// List.Sort is not stable. Effects ordered 2, 0, 1 come back as 0, 1, 2, but two
			// effects that share an order may come back in either order.
			animations.Sort( (anim1, anim2) => anim1.AnimationOrder.CompareTo(anim2.AnimationOrder));

			return animations;
		}
    }
}
