/*
 * Computes easing curves in the t, b, c, d form: elapsed time t, start value b, total change c and
 * duration d. Each curve moves from about b at t = 0 to b + c at t = d. EasingFunction stores one
 * of three abstract curves (in, out or in-out) as a delegate chosen by the EasingMode setter, and
 * applies it to floats, or per component to vectors and colours. Each subclass supplies the three
 * formulas and sets EasingMode in its constructor. EasingFunctionFactory creates a function from a
 * type and a mode, and also builds the matching iTween ease-type name.
 */
using UnityEngine;

public abstract class EasingFunction : IEasingFunction
{
    /// <summary>
    /// Stays null until the EasingMode setter runs; the field initializer for _easingMode does not
    /// set it.
    /// </summary>
    private EaseDelegate SelectedEasingType;

    #region Public Methods

    public EasingModeEnum EasingMode { 
        get { return _easingMode; }
        set {
            _easingMode = value;
            // A value other than In, Out or InOut leaves the previously chosen delegate in place.
            switch(_easingMode)
            {
                case EasingModeEnum.In:
                    SelectedEasingType = new EaseDelegate(EaseIn);
                    break;
                case EasingModeEnum.Out:
                    SelectedEasingType = new EaseDelegate(EaseOut);
                    break;
                case EasingModeEnum.InOut:
                    SelectedEasingType = new EaseDelegate(EaseInOut);
                    break;
            }
        }
    }

    public float Ease(float t, float b, float c, float d)
    {
        // Only this overload checks for null; the Vector3 and Color overloads call the delegate
        // directly, so EasingMode must be set first.
        if(SelectedEasingType == null)
        {
            Debug.LogError("SelectedEasingType is null. Select EasingType first in order to use Ease method.");
            return 0f;
        }
        return SelectedEasingType(t, b, c, d);
    }

    /// <summary>
    /// Each axis is eased separately with the same t, taking b and c component by component.
    /// </summary>
    public Vector3 Ease(float t, Vector3 b, Vector3 c, float d)
    {
        Vector3 result = new Vector3();
        result.x = SelectedEasingType(t, b.x, c.x, d);
        result.y = SelectedEasingType(t, b.y, c.y, d);
        result.z = SelectedEasingType(t, b.z, c.z, d);
        return result;
    }

    public Color Ease(float t, Color b, Color c, float d)
    {
        Color result = new Color();
        result.r = SelectedEasingType(t, b.r, c.r, d);
        result.g = SelectedEasingType(t, b.g, c.g, d);
        result.b = SelectedEasingType(t, b.b, c.b, d);
        result.a = SelectedEasingType(t, b.a, c.a, d);
        return result;
    }

    public abstract float EaseIn(float t, float b, float c, float d);

    public abstract float EaseOut(float t, float b, float c, float d);

    public abstract float EaseInOut(float t, float b, float c, float d);
    #endregion

    #region Private Fields
    private EasingModeEnum _easingMode = EasingModeEnum.Out;
    #endregion

    private delegate float EaseDelegate(float t, float b, float c, float d);
}

class BackEase : EasingFunction
{
    public float Intensity { get { return _intensity; } set { _intensity = value; } }
    /// <summary>
    /// Sets the overshoot. With this value, EaseIn at t / d = 0.5 gives about b - 0.0877c, dipping
    /// below the start before rising to b + c.
    /// </summary>
    private float _intensity = 1.70158f;

    public BackEase(EasingModeEnum easingMode) {
        EasingMode = easingMode;
    }

    public override float EaseIn(float t, float b, float c, float d)
    {
        return c * (t /= d) * t * ((Intensity + 1) * t - Intensity) + b;
    }

    public override float EaseOut(float t, float b, float c, float d)
    {
        return c * ((t = t / d - 1) * t * ((Intensity + 1) * t + Intensity) + 1) + b;
    }

    public override float EaseInOut(float t, float b, float c, float d)
    {
        // Works on a local copy, so the 1.525 scaling on each call leaves Intensity unchanged.
        float s = Intensity;
        if ((t /= d * 0.5f) < 1) return c * 0.5f * (t * t * (((s *= (1.525f)) + 1) * t - s)) + b;
        return c * 0.5f * ((t -= 2) * t * (((s *= (1.525f)) + 1) * t + s) + 2) + b;
    }
}

class CircularEase : EasingFunction
{
    private EasingModeEnum easingType;

    public CircularEase(EasingModeEnum easingMode) {
        EasingMode = easingMode;
    }

    public override float EaseIn(float t, float b, float c, float d)
    {
        // Needs 0 <= t <= d; outside that range the root's argument is negative and Mathf.Sqrt
        // returns NaN.
        return -c * (Mathf.Sqrt(1 - (t /= d) * t) - 1) + b;
    }

    public override float EaseOut(float t, float b, float c, float d)
    {
        return c * Mathf.Sqrt(1 - (t = t / d - 1) * t) + b;
    }

    public override float EaseInOut(float t, float b, float c, float d)
    {
        if ((t /= d / 2) < 1) return -c / 2 * (Mathf.Sqrt(1 - t * t) - 1) + b;
        return c / 2 * (Mathf.Sqrt(1 - (t -= 2) * t) + 1) + b;
    }
}

public class ElasticEase : EasingFunction
{
    public float Intensity {
        get { return _intensity; }
        set {
            // Maps the clamped input inversely onto a period fraction between 0.3 and 1.5: an
            // input of 1 gives 0.3, 0 gives 1.5, and the default 0.5 gives 0.9.
            _intensity = 1 - Mathf.Clamp01(value);
            _intensity = 0.3f + _intensity * (1.5f - 0.3f);
        }
    }
    private float _intensity = 0.3f;

    public ElasticEase(EasingModeEnum easingMode, float intensity = 0.5f) {
        EasingMode = easingMode;
        Intensity = intensity;
    }

    public override float EaseIn(float t, float b, float c, float d)
    {
        if ((t /= d) == 1) return b + c;

        // p is the oscillation period in time units, and s = p / 4 shifts the sine by a quarter
        // period.
        float p = d * Intensity;

        float s = p / 4;
        return -(c * Mathf.Pow(2, 10 * (t -= 1)) * Mathf.Sin((t * d - s) * (2 * Mathf.PI) / p)) + b;
    }

    public override float EaseOut(float t, float b, float c, float d)
    {
        if ((t /= d) == 1) return b + c;

        float p = d * Intensity;

        float s = p / 4;

        return (c * Mathf.Pow(2, -10 * t) * Mathf.Sin((t * d - s) * (2 * Mathf.PI) / p) + c + b);
    }

    public override float EaseInOut(float t, float b, float c, float d)
    {
        if ((t /= d / 2) == 2) return b + c;

        // The in-out form stretches the period by 1.5 times.
        float p = d * (Intensity * 1.5f);

        float s = p / 4;

        if (t < 1) return -.5f * (c * Mathf.Pow(2, 10 * (t -= 1)) * Mathf.Sin((t * d - s) * (2 * Mathf.PI) / p)) + b;
        return c * Mathf.Pow(2, -10 * (t -= 1)) * Mathf.Sin((t * d - s) * (2 * Mathf.PI) / p) * 0.5f + c + b;
    }
}

public class ExponentialEase : EasingFunction
{
    public ExponentialEase(EasingModeEnum easingMode) {
        EasingMode = easingMode;
    }
    public override float EaseIn(float t, float b, float c, float d)
    {
        // Never exactly b at t = 0: the result there is b + c * 2^-10, about b + 0.001c.
        return c * Mathf.Pow(2, 10 * (t / d - 1)) + b;
    }

    public override float EaseOut(float t, float b, float c, float d)
    {
        // Likewise, at t = d this gives b + c * (1 - 2^-10), just short of b + c.
        return c * (-Mathf.Pow(2, -10 * t / d) + 1) + b;
    }

    public override float EaseInOut(float t, float b, float c, float d)
    {
        if ((t /= d / 2) < 1) return c / 2 * Mathf.Pow(2, 10 * (t - 1)) + b;
        return c / 2 * (-Mathf.Pow(2, -10 * --t) + 2) + b;
    }
}

public class LinearEase : EasingFunction
{
    public LinearEase() {
        // All three formulas are the same straight line, so the chosen mode makes no difference.
        EasingMode = EasingModeEnum.In;
    }

    public override float EaseIn(float t, float b, float c, float d)
    {
        return c * t / d + b;
    }

    public override float EaseOut(float t, float b, float c, float d)
    {
        return c * t / d + b;
    }

    public override float EaseInOut(float t, float b, float c, float d)
    {
        return c * t / d + b;
    }
}

public class PowerEase : EasingFunction
{
    public float PowerIn = 3f;
    /// <summary>
    /// Separate exponents for the accelerating and decelerating parts, used by EaseIn, EaseOut and
    /// the two halves of EaseInOut.
    /// </summary>
    public float PowerOut = 3f;

    public PowerEase(EasingModeEnum easingMode, float powerIn, float powerOut) {
        EasingMode = easingMode;
        PowerIn = powerIn;
        PowerOut = powerOut;
    }

    public override float EaseIn(float t, float b, float c, float d)
    {
        return c * Mathf.Pow(t /= d, PowerIn) + b;
    }

    public override float EaseOut(float t, float b, float c, float d)
    {
        // With PowerOut 3 and t / d = 0.5: (0.5 - 1)^3 + 1 = 0.875, so the value is b + 0.875c.
        return c * (Mathf.Pow(t = t / d - 1, PowerOut) + 1) + b;
    }

    public override float EaseInOut(float t, float b, float c, float d)
    {
        if ((t /= d / 2) < 1) return c / 2 * Mathf.Pow(t, PowerIn) + b;
        return c / 2 * (Mathf.Pow(t -= 2, PowerOut) + 2) + b;
    }
}

public static class EasingFunctionFactory
{
    public static IEasingFunction GetEasingFunction(EasingTypeEnum easingFunctionEnum, EasingModeEnum easingMode)
    {
        EasingFunction easingFunction = null;
        switch (easingFunctionEnum)
        {
            case EasingTypeEnum.Linear:
                easingFunction = new LinearEase();
                break;
            case EasingTypeEnum.Quad:
                easingFunction = new QuadraticEase(easingMode);
                break;
            case EasingTypeEnum.Cubic:
                easingFunction = new CubicEase(easingMode);
                break;
            case EasingTypeEnum.Quart:
                easingFunction = new QuarticEase(easingMode);
                break;
            case EasingTypeEnum.Quint:
                easingFunction = new QuinticEase(easingMode);
                break;
            case EasingTypeEnum.Expo:
                easingFunction = new ExponentialEase(easingMode);
                break;
            case EasingTypeEnum.Circular:
                easingFunction = new CircularEase(easingMode);
                break;
            case EasingTypeEnum.Elastic:
                // Uses ElasticEase's default intensity of 0.5.
                easingFunction = new ElasticEase(easingMode);
                break;
            case EasingTypeEnum.Back:
                easingFunction = new BackEase(easingMode);
                break;
            default:
                // Enum values not listed above fall back to exponential easing.
                easingFunction = new ExponentialEase(easingMode);
                break;
        }
        return easingFunction;
    }

    public static string EasingTypeToITweenEaseType(EasingTypeEnum easingType, EasingModeEnum easingMode)
    {
        if (easingType == EasingTypeEnum.Linear) return "linear";
        // Lowercases both names, so Cubic with InOut becomes "easeinoutcubic"; Linear ignores the
        // mode.
        return "ease" + easingMode.ToString().ToLower() + easingType.ToString().ToLower();
    }
}
