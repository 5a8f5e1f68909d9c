/*
 * Generic arithmetic on a value type for animation: it eases between values over a duration and
 * subtracts two values.
 */
using CalraTo.Viewer.Presentation.Animations.Behaviours;


namespace CalraTo.Viewer.Presentation.Animations
{

    public interface IBaseAnimationType<T>
    {
        T Tween(float t, T b, T c, IEasingFunction easingFunction, float effectDuration);
        T Sub(T b, T c);
    }
}
