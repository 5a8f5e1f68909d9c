/*
 * Vector3 version of the adapter. Tween forwards to the easing function's Vector3 overload, and
 * Sub subtracts the vectors component by component.
 */
using UnityEngine;

namespace CalraTo.Viewer.Presentation.Animations
{
    public class BaseAnimationTypeVector3 : IBaseAnimationType<Vector3>
    {
        public Vector3 Tween(float t, Vector3 b, Vector3 c, IEasingFunction easingFunction, float effectDuration)
        {
            return easingFunction.Ease(t, b, c, effectDuration);
        }

        public Vector3 Sub(Vector3 b, Vector3 c)
        {
            return b - c;
        }
    }
}
