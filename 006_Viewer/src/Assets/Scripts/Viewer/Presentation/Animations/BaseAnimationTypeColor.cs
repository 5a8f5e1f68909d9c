/*
 * Adapts Color to the generic animation-type interface. Tween delegates to the easing function's
 * Color overload, and Sub subtracts component by component, alpha included.
 */
using UnityEngine;

namespace CalraTo.Viewer.Presentation.Animations
{
    public class BaseAnimationTypeColor : IBaseAnimationType<Color>
    {
        public Color Tween(float t, Color b, Color c, IEasingFunction easingFunction, float effectDuration)
        {
            return easingFunction.Ease(t, b, c, effectDuration);
        }

        public Color Sub(Color b, Color c)
        {
            return b - c;
        }
    }
}
