/*
 * Base MonoBehaviour for input controls, storing the data component they were initialized with.
 */
using UnityEngine;

namespace CalraTo.Viewer.Presentation.UserInput
{
    public class PresentationBehaviourControl : InputEvents
    {
        public PresentationBehaviourComponent DataComponent;
        public virtual void Initialize(PresentationBehaviourComponent component)
        {
            DataComponent = component;
        }
    }

}
