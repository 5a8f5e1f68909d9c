/*
 * Scans every slide of a presentation for shapes whose name carries an [ENABLE_ARROWS|true] or
 * [ENABLE_ARROWS|false] tag. Each tag becomes an element that sets the presentation manager's
 * EnableUIArrows flag whenever a slide transition completes on that shape's slide.
 * RegisterAdditionalElements fills a static list shared by all callers. Each element subscribes to
 * the slide manager's transition event in its constructor, and DeinitializeElements unsubscribes
 * them, so registering needs the presentation controls singleton and its slide manager to be
 * available already.
 */
using CalraTo.Viewer.Presentation.Behaviours;
using SuperPowerXML.Model;
using System;
using System.Collections.Generic;
using System.Linq;


namespace CalraTo.Viewer.PresentaionUtils
{
    public static class Additional2DElementsHelper
    {
        /// <summary>
        /// Split on '&amp;' this yields the prefix "[ENABLE_ARROWS|" and the suffix "]" that
        /// surround the boolean in a shape name.
        /// </summary>
        private static string ENABLE_ARROWS_ID = "[ENABLE_ARROWS|&]";

        private static List<AdditionalUIElement> m_AdditionalElements { get; set; }

        /// <summary>
        /// The list is created on the first call only, so calling again for another presentation
        /// appends to the elements already registered.
        /// </summary>
        public static void RegisterAdditionalElements(PPresentation presentation)
        {
			if (m_AdditionalElements == null)
			{
                m_AdditionalElements = new List<AdditionalUIElement>();
			}

            RegisterEnableArrows(presentation);
		}

        private static void RegisterEnableArrows(PPresentation presentation)
        {
            var splittedID = ENABLE_ARROWS_ID.Split('&');

            var slides = presentation.Slides;

            for (int i = 0; i < slides.Count; i++)
            {
                var slide = slides[i];

                // Shapes are matched by the prefix anywhere in their name, and one slide can
                // contribute several elements.
                var arrowsShapes = slide.ShapeTree.Shapes.Where(x => x.Name.Contains(splittedID[0])).ToList();

                foreach(var shape in arrowsShapes)
                {
					// Worked case: for the name "Arrow [ENABLE_ARROWS|false]" the substring runs
					// from '[' up to but not including ']', giving "[ENABLE_ARROWS|false", and
					// removing the prefix leaves "false". If another '[' comes earlier in the
					// name, the extracted text is not a boolean and TryParse skips the shape.
					int startIndex = shape.Name.IndexOf('[');
					int endIndex = shape.Name.IndexOf(']');
                    bool value;
                    if (bool.TryParse(shape.Name.Substring(startIndex, endIndex - startIndex).Replace(splittedID[0], "").Replace(splittedID[1], ""), out value))
                    {
                        // The slide number, not the loop index, is stored as the parent ID because
                        // the transition handler compares it with the slide manager's
                        // ActualSlideID.
                        m_AdditionalElements.Add(new EnableUIArrowsAdditionalElement(value, slides[i].SlideNumber));
                    }
                }
            }

        }

        /// <summary>
        /// Unsubscribes each element but leaves them all in the list.
        /// </summary>
        public static void DeinitializeElements()
        {
            if (m_AdditionalElements != null)
            {
				foreach (var addElement in m_AdditionalElements)
				{
                    addElement.Deinitialize();
				}
			}
        }
	}

    public class AdditionalUIElement
    {
        public int ParentSlideID { get; private set; }

        public AdditionalUIElement(int parentSlideID)
        {
            ParentSlideID = parentSlideID;
        }

        public virtual void Proccess()
        {

        }

        public virtual void Deinitialize()
        {

        }
    }
    public class EnableUIArrowsAdditionalElement : AdditionalUIElement
    {
        private bool m_EnableUI { get; set; }

		public EnableUIArrowsAdditionalElement(bool enable, int parentSlideID): base(parentSlideID)
		{
            m_EnableUI = enable;
            // The element stays attached to the slide manager's event from construction until
            // Deinitialize runs.
            Singleton<PresentationControlsBehaviour>.Instance.SlideManager.OnTransitionCompleted += Handle_SlideManager_OnTransitionCompleted;
        }

        public override void Proccess()
        {
            if (Singleton<PresentationControlsBehaviour>.Instance.PresentationManager != null)
            {

				Singleton<PresentationControlsBehaviour>.Instance.PresentationManager.EnableUIArrows = m_EnableUI;
			}
            
        }

        private void Handle_SlideManager_OnTransitionCompleted(object sender, EventArgs e)
        {
            // Only an element whose slide has just become current applies its flag; elements for
            // other slides ignore the event.
            if (Singleton<PresentationControlsBehaviour>.Instance.SlideManager.ActualSlideID == ParentSlideID)
            {
                Proccess();
            }
        }

        public override void Deinitialize()
        {
            base.Deinitialize();

            // These guards let teardown run even after the singleton or its slide manager is gone.
            if (Singleton<PresentationControlsBehaviour>.IsCreated && Singleton<PresentationControlsBehaviour>.Instance.SlideManager != null)
            { 
                Singleton<PresentationControlsBehaviour>.Instance.SlideManager.OnTransitionCompleted -= Handle_SlideManager_OnTransitionCompleted;
			}
		}
	}

}
