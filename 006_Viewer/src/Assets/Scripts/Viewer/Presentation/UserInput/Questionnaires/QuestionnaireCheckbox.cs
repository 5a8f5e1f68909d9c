/*
 * Checkbox control whose checked state is the enabled flag of the shape's RawImage.
 */
using CalraTo.Viewer.Presentation.Slides;
using UnityEngine;
using UnityEngine.UI;

namespace CalraTo.Viewer.Presentation.UserInput.Questionnaires
{
    public class QuestionnaireCheckbox : QuestionnaireControl
    {
        protected RawImage m_RawImage { get; set; }
        /// <summary>
        /// Reads false when there is no image. Setting it without an image does nothing.
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return m_RawImage != null && m_RawImage.enabled;
            }
            set
            {
                if (m_RawImage)
                    m_RawImage.enabled = value;
            }
        }

        /// <summary>
        /// Takes the image before base.Awake subscribes to OnReset, so a reset can already set
        /// IsChecked.
        /// </summary>
        public override void Awake()
        {
            Shape shape = GetComponent<Shape>();
            if (shape != null)
            {
                m_RawImage = shape.RawImage;
            }
            base.Awake();
        }

        public override void Click()
        {
            Click(false);

        }

        /// <summary>
        /// Flips the image and then sends OnActivate with the new state to every component on the
        /// GameObject. The autoClick flag does not change this.
        /// </summary>
        public override void Click(bool autoClick)
        {
    
            if (m_RawImage)
            {
                m_RawImage.enabled = !m_RawImage.enabled;
                SendMessage("OnActivate", m_RawImage.enabled, SendMessageOptions.DontRequireReceiver);
            }
        }

        /// <summary>
        /// Requires a QuestionnaireSelectableComponent. The initial state comes from IsSelected, so
        /// a reset, which calls Initialize again, restores that default.
        /// </summary>
        public override void Initialize(PresentationBehaviourComponent component)
        {
            IsChecked = ((QuestionnaireSelectableComponent)component).IsSelected;
            base.Initialize(component);
        }
    }
}
