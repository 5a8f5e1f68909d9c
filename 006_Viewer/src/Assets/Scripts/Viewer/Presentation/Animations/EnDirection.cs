/*
 * Direction and style options for animations, each with an explicit numeric value. Besides spatial
 * directions, the enum also holds font styles, instant or gradual timing, and cyclic rotation.
 */
using UnityEngine;

namespace CalraTo.Viewer.Presentation.Animations
{

    /// <summary>
    /// Because the values are explicit, reordering the members keeps every stored number mapped to
    /// the same member.
    /// </summary>
    public enum EnDirection
    {
        /// <summary>
        /// The values start at 1 and skip 5. Casting 0 or 5 to this enum gives a value with no
        /// name, because C# does not check enum casts.
        /// </summary>
        DirectionUp = 1
        , DirectionRight = 2
        , DirectionDown = 3
        , DirectionLeft = 4
        , DirectionUpLeft = 6
        , DirectionUpRight = 7
        , DirectionDownRight = 8
        , DirectionDownLeft = 9
        , DirectionTop = 10
        , DirectionBottom = 11
        , DirectionTopLeft = 12
        , DirectionTopRight = 13
        , DirectionBottomRight = 14
        , DirectionBottomLeft = 15
        , DirectionHorizontal = 16
        , DirectionVertical = 17
        , DirectionAcross = 18
        , DirectionIn = 19
        , DirectionOut = 20
        , DirectionClockwise = 21
        , DirectionCounterclockwise = 22
        , DirectionHorizontalIn = 23
        , DirectionHorizontalOut = 24
        , DirectionVerticalIn = 25
        , DirectionVerticalOut = 26
        , DirectionSlightly = 27
        , DirectionCenter = 28
        , DirectionInSlightly = 29
        , DirectionInCenter = 30
        , DirectionInBottom = 31
        , DirectionOutSlightly = 32
        , DirectionOutCenter = 33
        , DirectionOutBottom = 34
        , DirectionFontBold = 35
        , DirectionFontItalic = 36
        , DirectionFontUnderline = 37
        , DirectionFontStrikethrough = 38
        , DirectionFontShadow = 39
        , DirectionFontAllCaps = 40
        , DirectionInstant = 41
        , DirectionGradual = 42
        , DirectionCycleClockwise = 43
        , DirectionCycleCounterclockwise = 44
    }



}
