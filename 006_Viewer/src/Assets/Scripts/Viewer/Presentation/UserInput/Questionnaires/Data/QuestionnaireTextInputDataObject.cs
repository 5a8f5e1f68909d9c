/*
 * Binds the TMP_InputField owned by a QuestionnaireTextInput on the same object to a data-binding
 * key. Every edit and submit is pushed into the source and TextValue, and stored values are
 * written back into the field.
 */
using CalraTo.Viewer.Presentation.Slides;
using UnityEngine;
using SuperPowerXML.Model;
using CalraTo.PoolingSystemNS;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CalraTo.Viewer.Presentation.Behaviours;
using TMPro;

namespace CalraTo.Viewer.Presentation.UserInput.Questionnaires.Data
{
    public class QuestionnaireTextInputDataObject : InputDataBindingObject
    {
        private TMP_InputField m_Input { get; set; }

        protected override void Awake()
        {
            // Needs a QuestionnaireTextInput on this object whose Input is already set; otherwise
            // this line throws.
            m_Input = this.gameObject.GetComponent<QuestionnaireTextInput>().Input;
            m_Input.onSubmit.AddListener(OnSubmit);
            m_Input.onValueChanged.AddListener(OnInputChanged);
            base.Awake();
        }

        protected override object GetValue()
        {
            if (m_Input != null)
            {
                this.Value = m_Input.text;
            }

            return base.GetValue();
        }

        protected override void SetValue(object value)
        {
            if (m_Input != null && value != null)
            {
                m_Input.text = value.ToString();
                this.TextValue = value.ToString();
            }
        }

        public void OnInputChanged(string text)
        {
            this.UpdateSource(text);
            this.TextValue = text;
        }

        public void OnSubmit(string text)
        {
            this.UpdateSource(text);
            this.TextValue = text;
        }

        protected override void UpdateSource(object value)
        {
            // Writes a non-null value into the field before the base update, so values set from
            // code also appear in the field.
            if (m_Input.text != value && value != null)
            {
                m_Input.text = value.ToString();
            }
            base.UpdateSource(value);
        }

        public override void InitializeSource()
        {
            base.InitializeSource();
        }
    }
}
