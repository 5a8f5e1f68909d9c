using CalraTo.Viewer.Presentation.Slides;
using UnityEngine;
using SuperPowerXML.Model.api;
using SuperPowerXML.Model;
using CalraTo.PoolingSystemNS;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CalraTo.Viewer.Presentation.Behaviours;
using CalraTo.Viewer.Connections;
using CalraTo.Viewer.Presentation.Fonts;
using CalraTo.Viewer.Presentation.VFX;
using CalraTo.Viewer.Presentation.Cameras;
using CalraTo.Viewer.Presentation.Behaviours.Observers;
using CalraTo.Viewer.Presentation.Connections.Communications.WebsocketCommunications;

namespace CalraTo.Viewer.Presentation.UserInput.Questionnaires.Data
{
    public class QuestionnaireOutputDataObject : InputDataBindingObject
    {
        protected override void Awake()
        {
            Debug.LogError("Not implemented: QuestionnaireOutputDataObject");
        }
    }
}
