using System.Collections.Generic;

namespace SuperPowerXML.Model
{
    /// <summary>
    /// Represents a presentation
    /// </summary>
    public class PPresentation
    {
        private List<PSlide> slides;

        private float width,height;

        public int ConvertorVersion { get; set; }

        /// <summary>
        /// Gets or sets the slides.
        /// </summary>
        /// <value>
        /// Slides in presentation
        /// </value>
        public List<PSlide> Slides
        {
            get
            {
                return slides;
            }
            set
            {
                slides = value;
            }
        }

        /// <summary>
        /// Stored separately from Slides.Count; this class does not keep the two in step.
        /// </summary>
        public int SlidesCount { get; set; }

        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        /// <value>
        /// PPT hight
        /// </value>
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
        /// Gets or sets the width.
        /// </summary>
        /// <value>
        /// PPT width
        /// </value>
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
        /// Defaults to 1 rather than 0, unlike the other numeric properties here.
        /// </summary>
        private float _pointToPixel = 1f;

        public float PointToPixel
        {
            get{ return _pointToPixel; }
            set{ _pointToPixel = value; }
        }

        public PSlideShowSettings SlideShowSettings { get; set; }

        /// <summary>
        /// Slides and SlideShowSettings always start non-null. ConvertorVersion, Width and Height
        /// start at 0.
        /// </summary>
        public PPresentation()
        {
            Slides = new List<PSlide>();
            SlideShowSettings = new PSlideShowSettings();
        }
    }
}
