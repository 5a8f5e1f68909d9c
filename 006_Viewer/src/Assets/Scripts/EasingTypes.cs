/*
 * Easing curves in the form Ease(t, b, c, d): t is the elapsed time, b the start value, c the
 * total change and d the duration. The result runs from b at t = 0 to b + c at t = d. Quadratic
 * and quartic curves are written out here; the cubic and quintic ones are PowerEase built with 3f,
 * 3f and 5f, 5f.
 */
using UnityEngine;

public enum EasingModeEnum
{
    In,
    Out,
    InOut,
    InOutBackward
}

// The first value is the default of an animation: a curve, so that the smooth start/end of an effect changes it and
// a repeated effect is made linear.
public enum EasingTypeEnum
{
    Quad,
    Cubic,
    Quart,
    Quint,
    Expo,
    Circular,
    Elastic,
    Back,
    Linear
}

public interface IEasingFunction
{
    EasingModeEnum EasingMode { get; set; }

    float Ease(float t, float b, float c, float d);
    Vector3 Ease(float t, Vector3 b, Vector3 c, float d);
    Color Ease(float t, Color b, Color c, float d);
}

public class QuadraticEase : EasingFunction
{
    public QuadraticEase(EasingModeEnum easingMode)
    {
        EasingMode = easingMode;
    }

    public override float EaseIn(float t, float b, float c, float d)
    {
        // Example: b = 0, c = 10, d = 2, t = 1 gives 10 × 0.5 × 0.5 = 2.5.
        return c * (t /= d) * t + b;
    }

    public override float EaseOut(float t, float b, float c, float d)
    {
        return -c * (t /= d) * (t - 2) + b;
    }

    public override float EaseInOut(float t, float b, float c, float d)
    {
        // With t = 1, d = 2 and c = 10, t becomes 1, which is not below 1, so the second branch
        // runs. --t makes 0, and the result is 5, the midpoint.
        if ((t /= d / 2) < 1) return c / 2 * t * t + b;
        return -c / 2 * ((--t) * (t - 2) - 1) + b;
    }
}

public class CubicEase : PowerEase
{
    public CubicEase(EasingModeEnum easingMode) : base(easingMode, 3f, 3f)
    {
    }
}

public class QuarticEase : EasingFunction
{
    public QuarticEase(EasingModeEnum easingMode)
    {
        EasingMode = easingMode;
    }

    public override float EaseIn(float t, float b, float c, float d)
    {
        return c * Mathf.Pow(t / d, 4) + b;
    }

    public override float EaseOut(float t, float b, float c, float d)
    {
        return -c * (Mathf.Pow(t / d - 1, 4) - 1) + b;
    }

    public override float EaseInOut(float t, float b, float c, float d)
    {
        if ((t /= d / 2) < 1) return c / 2 * Mathf.Pow(t, 4) + b;
        return -c / 2 * (Mathf.Pow(t - 2, 4) - 2) + b;
    }
}

public class QuinticEase : PowerEase
{
    public QuinticEase(EasingModeEnum easingMode) : base(easingMode, 5f, 5f)
    {
    }
}
