/*
 * Binds a QuestionnaireCheckbox on the same object to a data-binding key, reading its checked
 * state as the value and writing stored booleans back into it.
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
    public class QuestionnaireCheckboxDataObject : InputDataBindingObject
    {
        private QuestionnaireCheckbox _checkbox;

        protected override void Awake()
        {
            _checkbox = this.gameObject.GetComponent<QuestionnaireCheckbox>();
            base.Awake();
        }

        protected override object GetValue()
        {
            // Refreshes Value from the checkbox before the base getter reads it, so the current
            // checked state is what gets returned.
            if(_checkbox != null)
            {
                this.Value = _checkbox.IsChecked;
            }

            return base.GetValue();
        }

        protected override void SetValue(object value)
        {
            // Only a boxed bool is applied; any other value, including null, leaves the checkbox
            // as it is.
            if(_checkbox != null && value is bool)
            {
                _checkbox.IsChecked = (bool)value;
            }
        }

        public void OnActivate(bool value)
        {
            this.UpdateSource(value);
        }

        public override void InitializeSource()
        {
            if (this.DataBindingManager.DEBUG)
                Debug.Log("InitializeSource " + CanInitializeSource() + "  " + this.GetType().Name + "  Key=" + this.Key + "  Name=" + this.gameObject.name);

            // When the source may not be initialized here, the stored value is loaded and shown;
            // otherwise stored data wins, and with none the control's InputValue is written into
            // the source.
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
                    UpdateSource(InputValue);
                }
            }
        }
    }
}
