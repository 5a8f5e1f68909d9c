/*
 * Behaviour component that reads an optional "Path" property from a shape's behaviour data.
 */
using SuperPowerXML.Model;
using UnityEngine;

namespace CalraTo.Viewer.Presentation.UserInput
{
    public class OpenAnotherFileComponent : PresentationBehaviourComponent
    {
        public string Path { get; set; }
        public OpenAnotherFileComponent(PShapeBehaviour shapeBehaviour) : base(shapeBehaviour)
        {
            string path = null;
            // When the property is missing, Path stays null.
            if (shapeBehaviour.Properties.TryGetValue("Path", out path))
            {
                Path = path;
            }
        }
    }

}
