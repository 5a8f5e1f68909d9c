/*
 * Represents one slide with its number, thumbnail, background, shape tree and transition.
 * GetAnimationSequence gathers every animation with a given sequence index, from each shape and
 * from each image paragraph in that shape's text body, into one list sorted by AnimationOrder. The
 * constructor creates the shape tree and transition so that this walk does not meet a null tree.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace SuperPowerXML.Model
{
    /// <summary>
    /// Represents a slide
    /// </summary>
    public class PSlide
    {
        public int SlideNumber { get; set; }

        public string ThumbnailName { get; set; }

        public string ThumbnailPath { get; set; }

        public PBackground Background { get; set; }

        public PShapeTree ShapeTree { get; set; }

        public PSlideShowTransition SlideShowTransition { get; set; }

        public PSlide()
        {
            ShapeTree = new PShapeTree();
            SlideShowTransition = new PSlideShowTransition();
        }

        public List<PShapeAnimation> GetAnimationSequence(int sequenceIndex)
        {
            var sequenceList = new List<PShapeAnimation>();

            foreach (var shape in ShapeTree.Shapes)
            {
                // The AnimationEffects getter on PShape creates an empty list when none is set, so
                // this call does not throw for a shape without animations.
                var shapeAnimationSequce = shape.AnimationEffects.Where(a=>a.SequenceIndex == sequenceIndex).ToList();
                if (shapeAnimationSequce != null)
                {
                    sequenceList.AddRange(shapeAnimationSequce);
                }

                if (shape.TextBody != null && shape.TextBody.ImageParagraphs != null)
                {

                    foreach (var imageParagraph in shape.TextBody.ImageParagraphs)
                    {
                        // Paragraphs without an effect list are skipped, because PImageParagraph's
                        // parameterless constructor leaves that list null.
                        if (imageParagraph.AnimationEffects == null)
                        {
                            continue;
                        }

                        shapeAnimationSequce = imageParagraph.AnimationEffects.Where(a => a.SequenceIndex == sequenceIndex).ToList();
                        if (shapeAnimationSequce != null)
                        {
                            sequenceList.AddRange(shapeAnimationSequce);
                        }
                    }
                }
            }

            // List.Sort is not stable. For orders 2, 1, 1 the result is 1, 1, 2, but the two
            // entries with order 1 may come out in either order.
            sequenceList.Sort((anim1, anim2) => anim1.AnimationOrder.CompareTo(anim2.AnimationOrder));

            return sequenceList;
        }
    }
}
