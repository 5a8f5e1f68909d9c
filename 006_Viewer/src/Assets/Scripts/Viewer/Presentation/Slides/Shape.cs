using System.Collections.Generic;
using System.Linq;
using CalraTo.Presentation.Media;
using CalraTo.Viewer.Presentation.Animations;
using CalraTo.Viewer.Presentation.Animations.Behaviours;
using SuperPowerXML.Model;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace CalraTo.Viewer.Presentation.Slides
{
    /// <summary>
    /// A shape of a slide: the pooled slide asset showing one image of the presentation model.
    /// </summary>
    public class Shape : MonoBehaviour
    {
        private List<int> m_GroupShapesIDs;
        private Vector3 m_OriginalPosition;
        /// <summary>
        /// Until StoreOriginalTransform runs, a reset puts the shape at the local origin with no
        /// rotation and unit scale.
        /// </summary>
        private Quaternion m_OriginalRotation = Quaternion.identity;
        private Vector3 m_OriginalScale = Vector3.one;

        public PShape PShape { get; private set; }

        public Slide Slide { get; private set; }

        /// <summary>
        /// Part of the atlas texture the shape shows.
        /// </summary>
        public Rect UVs { get; set; }

        public bool AnimationDone { get; set; }

        public DefaultBehaviourAnimation DefaultBehaviourAnimation { get; set; }

        public RawImage RawImage => GetComponent<RawImage>();

        public BoxCollider BoxCollider => GetComponent<BoxCollider>();

        /// <summary>
        /// Tests for a timeline without adding one. Reading AnimationsTimeline adds a timeline when
        /// none is present.
        /// </summary>
        public bool HasAnimationTimeline => GetComponent<AnimationsTimeline>() != null;

        /// <summary>
        /// Animations started by a click on this shape.
        /// </summary>
        public AnimationsTimeline AnimationsTimeline => HasAnimationTimeline ? GetComponent<AnimationsTimeline>() : gameObject.AddComponent<AnimationsTimeline>();

        /// <summary>
        /// Either a VideoPlayer or a CalraToMovieControl counts as video.
        /// </summary>
        public bool HasVideoPlayer => GetComponent<VideoPlayer>() != null || GetComponent<CalraToMovieControl>() != null;

        public bool HasGroupShapes => m_GroupShapesIDs != null && m_GroupShapesIDs.Count > 0;

        /// <summary>
        /// Members are found by ShapeID among the slide's shapes. The list includes this shape when
        /// its own ID is listed, and it is empty without IDs or a slide.
        /// </summary>
        public IEnumerable<Shape> GroupShapes => HasGroupShapes && Slide != null
            ? Slide.Shapes.Where(x => x != null && x.PShape != null && m_GroupShapesIDs.Contains(x.PShape.ShapeID))
            : Enumerable.Empty<Shape>();

        /// <summary>
        /// The shape's rectangle on its slide (position of its anchor and size as shown).
        /// </summary>
        public Rect Rectangle
        {
            get
            {
                var rectTransform = transform as RectTransform;
                if (rectTransform == null)
                {
                    // Without a RectTransform the size is zero.
                    return new Rect(transform.localPosition.x, transform.localPosition.y, 0, 0);
                }

                // The size is scaled by the local scale: a sizeDelta of 200 x 100 at scale 0.5
                // gives 100 x 50.
                return new Rect(rectTransform.anchoredPosition.x, rectTransform.anchoredPosition.y,
                    rectTransform.sizeDelta.x * rectTransform.localScale.x, rectTransform.sizeDelta.y * rectTransform.localScale.y);
            }
        }

        public void Initialize(PShape pshape, Slide slide)
        {
            PShape = pshape;
            Slide = slide;

            // A pooled asset keeps its collider. It is enabled again because a slider point's
            // collider is disabled when its questionnaire is set up.
            var boxCollider = BoxCollider ? BoxCollider : gameObject.AddComponent<BoxCollider>();
            boxCollider.enabled = true;
            // The collider has a depth of 1.
            boxCollider.size = new Vector3(pshape.Width, pshape.Height, 1f);

            // This fills the group IDs, so group queries only work after Initialize.
            pshape.MapToolBox(this, out m_GroupShapesIDs);
            pshape.MapHyperLink(this);
        }

        /// <summary>
        /// Remembers the pose the shape has on its built slide.
        /// </summary>
        public void StoreOriginalTransform()
        {
            m_OriginalPosition = transform.localPosition;
            m_OriginalRotation = transform.localRotation;
            m_OriginalScale = transform.localScale;
        }

        /// <summary>
        /// Puts the shape back to the pose it had when its slide was built.
        /// </summary>
        public void ResetTransform(bool withGroup)
        {
            transform.localPosition = m_OriginalPosition;
            transform.localRotation = m_OriginalRotation;
            transform.localScale = m_OriginalScale;

            if (withGroup)
            {
                foreach (var shape in GroupShapes)
                {
                    // This shape is skipped. Members get false, so they do not go on to reset
                    // their own groups.
                    if (shape != this)
                    {
                        shape.ResetTransform(false);
                    }
                }
            }
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Forgets the slide data for reuse from the pool. The transform and the components are
        /// left as they are.
        /// </summary>
        public void Clear()
        {
            PShape = null;
            Slide = null;
            UVs = default;
            AnimationDone = false;
            DefaultBehaviourAnimation = null;
            m_GroupShapesIDs = null;
        }
    }
}
