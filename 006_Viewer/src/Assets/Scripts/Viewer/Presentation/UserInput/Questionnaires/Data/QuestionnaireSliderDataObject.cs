/*
 * Binds a QuestionnaireSlider on the same object to a data-binding key. Slider movements reach it
 * through OnSliderChange. Stored values go back to the slider through ActualizeSlider, which does
 * not send OnSliderChange again.
 */
using CalraTo.Viewer.Presentation.Slides;
using UnityEngine;
using SuperPowerXML.Model;
using CalraTo.PoolingSystemNS;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CalraTo.Viewer.Presentation.Behaviours;

namespace CalraTo.Viewer.Presentation.UserInput.Questionnaires.Data
{
    public class QuestionnaireSliderDataObject : InputDataBindingObject
    {
        private QuestionnaireSlider _slider;

        protected override void Awake()
        {
            _slider = this.gameObject.GetComponent<QuestionnaireSlider>();
            base.Awake();
        }

        protected override object GetValue()
        {
            if(_slider != null)
            {
                this.Value = _slider.Value;
            }

            return base.GetValue();
        }

        protected override void SetValue(object value)
        {
            if (_slider != null && value != null)
            {
                // The cast unboxes, so the stored value must be a boxed float; null is skipped.
                _slider.ActualizeSlider((float)value);
            }
        }

        public void OnSliderChange(float value)
        {
            this.UpdateSource(value);
        }

        public override void InitializeSource()
        {
            if (!CanInitializeSource())
            {
                TryGetData();
                SetValue(DataBindingManager.GetValue(Key));
            }
            else
            {
                if (TryGetData())
                {
                    SetValue(DataBindingManager.GetValue(Key));
                }
                else
                {
                    // With no stored data, the slider's current value becomes the source value;
                    // this needs the slider component to be present.
                    UpdateSource(_slider.Value);
                }
            }
        }
    }
}
