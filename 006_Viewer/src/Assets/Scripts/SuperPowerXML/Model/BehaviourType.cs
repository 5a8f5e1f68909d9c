/*
 * Element behaviours for the model. InputFormBehaviour marks INPUT, CHECKBOX, RADIO, SLIDER and
 * CANVAS, and each attribute applies to the member that follows it.
 */
namespace SuperPowerXML.Model
{
    public enum BehaviourType
    {
        UNKNOWN, [InputFormBehaviour]
        INPUT, OUTPUT, [InputFormBehaviour]
        CHECKBOX, [InputFormBehaviour]
        RADIO, [InputFormBehaviour]
        SLIDER, SLIDERPOINT, LINK, SENDFORM, CLOSE, OPEN, VALIDATION_REQUIRED, VALIDATION_EMAIL, VALIDATION_VALUE, 
        [InputFormBehaviour]
        CANVAS
    }
}
