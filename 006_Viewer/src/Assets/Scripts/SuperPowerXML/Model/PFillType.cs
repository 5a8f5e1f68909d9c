/*
 * Fill kinds for the model: empty, solid, image or gradient.
 */
namespace SuperPowerXML.Model
{
    public enum PFillType
    {
        Empty, Solid, Image, Gradient
    }
}
