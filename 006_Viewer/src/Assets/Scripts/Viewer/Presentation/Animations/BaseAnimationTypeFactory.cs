/*
 * Picks the animation helper for a value type: Vector3, Color and float each get a new helper
 * instance, cast to IBaseAnimationType<T>.
 */
using CalraTo.Viewer.Presentation.Animations.Behaviours;
using UnityEngine;

namespace CalraTo.Viewer.Presentation.Animations
{
    public static class BaseAnimationTypeFactory
    {
        public static IBaseAnimationType<T> GetBaseAnimationType<T>()
        {
            if (typeof(T) == typeof(Vector3))
            {
                return new BaseAnimationTypeVector3() as IBaseAnimationType<T>;
            }

            if (typeof(T) == typeof(Color))
            {
                return new BaseAnimationTypeColor() as IBaseAnimationType<T>;
            }

            if (typeof(T) == typeof(float))
            {
                return new BaseAnimationTypeFloat() as IBaseAnimationType<T>;
            }

            // Any other T, such as int or Quaternion, gets null, so callers must check the result.
            return null;
        }
    }
}
