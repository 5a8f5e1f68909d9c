/*
 * Radio button built on QuestionnaireCheckbox: a click shows its own image, sends OnActivate with
 * its Index to the components on its object, then unchecks every radio button listed in Others.
 */
using CalraTo.Viewer.Presentation.Slides;
using System.Collections.Generic;
using UnityEngine;

namespace CalraTo.Viewer.Presentation.UserInput.Questionnaires
{
	public class QuestionnaireRadioButton : QuestionnaireCheckbox
    {
        public List<GameObject> Others = new List<GameObject>();

        public int Index;

        public override void Click()
        {
            this.Click(false);
        }

        public override void Click(bool autoClick)
        {
            // Without a raw image the OnActivate message is not sent either, but the Others are
            // still unchecked.
            if (m_RawImage)
            {
                m_RawImage.enabled = true;
                this.SendMessage("OnActivate", Index, SendMessageOptions.DontRequireReceiver);
            }

            foreach (GameObject other in Others)
            {
                QuestionnaireRadioButton button = other.GetComponent<QuestionnaireRadioButton>();
                if (button != null)
                {
                    button.IsChecked = false;
                }
            }
        }
    }
}
