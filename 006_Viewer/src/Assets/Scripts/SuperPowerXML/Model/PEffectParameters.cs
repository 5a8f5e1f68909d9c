/*
 * Holds the direction parameter of an animation effect, taken from a fixed enum.
 */
namespace SuperPowerXML.Model
{
    public class PEffectParameters
    {
        /// <summary>
        /// Values run from 0 to 44 and are set explicitly, so an integer read from data maps to a
        /// member by its number. An integer outside that range still casts to the enum without an
        /// error but matches no named member.
        /// </summary>
        public enum PAnimDirection
        {
            msoAnimDirectionNone = 0,
            msoAnimDirectionUp = 1,
            msoAnimDirectionRight = 2,
            msoAnimDirectionDown = 3,
            msoAnimDirectionLeft = 4,
            msoAnimDirectionOrdinalMask = 5,
            msoAnimDirectionUpLeft = 6,
            msoAnimDirectionUpRight = 7,
            msoAnimDirectionDownRight = 8,
            msoAnimDirectionDownLeft = 9,
            msoAnimDirectionTop = 10,
            msoAnimDirectionBottom = 11,
            msoAnimDirectionTopLeft = 12,
            msoAnimDirectionTopRight = 13,
            msoAnimDirectionBottomRight = 14,
            msoAnimDirectionBottomLeft = 15,
            msoAnimDirectionHorizontal = 16,
            msoAnimDirectionVertical = 17,
            msoAnimDirectionAcross = 18,
            msoAnimDirectionIn = 19,
            msoAnimDirectionOut = 20,
            msoAnimDirectionClockwise = 21,
            msoAnimDirectionCounterclockwise = 22,
            msoAnimDirectionHorizontalIn = 23,
            msoAnimDirectionHorizontalOut = 24,
            msoAnimDirectionVerticalIn = 25,
            msoAnimDirectionVerticalOut = 26,
            msoAnimDirectionSlightly = 27,
            msoAnimDirectionCenter = 28,
            msoAnimDirectionInSlightly = 29,
            msoAnimDirectionInCenter = 30,
            msoAnimDirectionInBottom = 31,
            msoAnimDirectionOutSlightly = 32,
            msoAnimDirectionOutCenter = 33,
            msoAnimDirectionOutBottom = 34,
            msoAnimDirectionFontBold = 35,
            msoAnimDirectionFontItalic = 36,
            msoAnimDirectionFontUnderline = 37,
            msoAnimDirectionFontStrikethrough = 38,
            msoAnimDirectionFontShadow = 39,
            msoAnimDirectionFontAllCaps = 40,
            msoAnimDirectionInstant = 41,
            msoAnimDirectionGradual = 42,
            msoAnimDirectionCycleClockwise = 43,
            msoAnimDirectionCycleCounterclockwise = 44
        }

        /// <summary>
        /// A new instance has the value 0, msoAnimDirectionNone, until it is set.
        /// </summary>
        public PAnimDirection Direction { get; set; }
    }
}
