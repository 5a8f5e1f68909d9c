/*
 * Data-binding object whose Awake only writes an error message to the Unity log and does not run
 * the base Awake.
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
    public class QuestionnaireOutputDataObject : InputDataBindingObject
    {
        protected override void Awake()
        {
            Debug.LogError("Not implemented: QuestionnaireOutputDataObject");
        }
    }
}
