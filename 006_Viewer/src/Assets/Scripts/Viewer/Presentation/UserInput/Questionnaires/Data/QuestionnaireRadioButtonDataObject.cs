/*
 * Binds one radio button to a key shared with its siblings. The button's answer text comes from
 * its GameObject name, and a click writes that text into the source. The button shows as checked
 * when the stored value equals its text.
 */
using CalraTo.Viewer.Presentation.Slides;
using UnityEngine;
using SuperPowerXML.Model;
using CalraTo.PoolingSystemNS;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CalraTo.Viewer.Presentation.Behaviours;

namespace CalraTo.Viewer.Presentation.UserInput.Questionnaires.Data
{
    public class QuestionnaireRadioButtonDataObject : InputDataBindingObject
    {
        private QuestionnaireCheckbox _checkbox;

        [SerializeField]
        private string m_CorrectTextValue = "";
        /// <summary>
        /// Reads return the name-derived answer; a write is kept only while _textValue is still
        /// empty, and then UpdateTextValue runs.
        /// </summary>
        public override string TextValue
        {
            get =>
                m_CorrectTextValue;

            set
            {
                if (string.IsNullOrEmpty(_textValue))
                {
                    _textValue = value;
                    this.UpdateTextValue();
                }
            }
        }

        protected override void Awake()
        {
            _checkbox = this.gameObject.GetComponent<QuestionnaireCheckbox>();
            // Keeps the text after the last "[RADIO]" marker and removes parentheses, so a name
            // "Q1[RADIO](Yes)" gives "Yes"; a name without the marker keeps the whole name.
            var splitedName = this.gameObject.name.Split(new[] { "[RADIO]" }, System.StringSplitOptions.None);
            m_CorrectTextValue = splitedName[splitedName.Length - 1].Replace("(","").Replace(")","");

            base.Awake();
        }

        protected override void SetValue(object value)
        {
            if (_checkbox != null && value != null)
            {
                // The comparison is on strings, so a stored value of another type matches only
                // when its ToString equals the answer text.
                _checkbox.IsChecked = TextValue != null && TextValue == value.ToString();
            }
        }

        public void OnActivate(int index)
        {
            this.UpdateSource(this.TextValue);
        }

        public override void InitializeSource()
        {
            if (this.DataBindingManager.DEBUG)
                Debug.Log("InitializeSource " + CanInitializeSource() + "  " + this.GetType().Name + "  Key=" + this.Key + "  Name=" + this.gameObject.name);

            // TryGetData is run for its effect; either outcome then applies the stored value to
            // the checkbox.
            if (TryGetData())
            {
                SetValue(DataBindingManager.GetValue(Key));
            }
            else
            {
                SetValue(DataBindingManager.GetValue(Key));
            }

            if (CanInitializeSource())
            {
                // A checked input state writes this button's answer into the shared key.
                if (InputValue.Equals(true))
                {
                    this.UpdateSource(this.TextValue);
                }

                if (DataBindingManager.GetValue(this.Key) != null && ViewerData.DataBindingManager.GetValue(this.Key).ToString() == m_CorrectTextValue)
                {
                    _checkbox.IsChecked = true;
                }
            }
        }
        
    }
}
