/*
 * Binds a drawing to the data-binding source: OnDrawingCompleted pushes the finished drawing's
 * string value in through UpdateSource, and initialization keeps the base behaviour.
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
    public class QuestionnaireCanvasDataObject : InputDataBindingObject
    {
        public void OnDrawingCompleted(string value)
        {
            this.UpdateSource(value);
        }

        public override void InitializeSource()
        {
            base.InitializeSource();
        }
    }
}
