using CalraTo.Viewer.Presentation.Slides;
using UnityEngine;
using SuperPowerXML.Model.api;
using SuperPowerXML.Model;
using CalraTo.PoolingSystemNS;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CalraTo.Viewer.Presentation.Behaviours;
using CalraTo.Viewer.Connections;
using CalraTo.Viewer.Connections.Communications.Requests;
using CalraTo.Viewer.Presentation.Medias;
using Assets.Scripts.Presentation.UserInput.Questionnaires;
using CalraTo.Viewer.Presentation.Canvases;
using CalraTo.Viewer.Presentation.Connections.Communications.WebsocketCommunications;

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
