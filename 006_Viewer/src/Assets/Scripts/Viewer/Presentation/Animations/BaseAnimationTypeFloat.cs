/*
 * Float version of the animation-type adapter. Tween passes its arguments straight to the easing
 * function's float overload, and Sub returns b minus c.
 */
namespace CalraTo.Viewer.Presentation.Animations
{
    public class BaseAnimationTypeFloat : IBaseAnimationType<float>
    {
        public float Tween(float t, float b, float c, IEasingFunction easingFunction, float effectDuration)
        {
            return easingFunction.Ease(t, b, c, effectDuration);
        }

        public float Sub(float b, float c)
        {
            return b - c;
        }
    }
}
