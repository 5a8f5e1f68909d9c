/// <summary>
/// Enumerations for setting up tweens: which kind of tween to run, its direction and looping, and
/// whether its target comes from the current value, an absolute value, an offset or another object.
/// </summary>
public enum iTweenFSMType
{
    all,
    move,
    rotate,
    scale,
    shake,
    position,
    value,
    look
};

namespace HutongGames.PlayMaker.TweenEnums
{
    public enum TweenDirection
    {
        To,
        From,
    }

    public enum LoopType
    {
        None,
        Loop,
        PingPong,
    }

    /// <summary>
    /// Position targets can be world or local, given as absolute or offset values, or taken from a
    /// target GameObject.
    /// </summary>
    public enum PositionOptions
    {
        CurrentPosition,
        WorldPosition,
        LocalPosition,
        WorldOffset,
        LocalOffset,
        TargetGameObject,
    }

    /// <summary>
    /// This is the UI counterpart of the position options: offscreen edges take the place of
    /// separate world and local spaces.
    /// </summary>
    public enum UiPositionOptions
    {
        CurrentPosition,
        Position,
        Offset,
        OffscreenTop,
        OffscreenBottom,
        OffscreenLeft,
        OffscreenRight,
        TargetGameObject,
    }

    public enum RotationOptions
    {
        CurrentRotation,
        WorldRotation,
        LocalRotation,
        WorldOffsetRotation,
        LocalOffsetRotation,
        MatchGameObjectRotation,
    }

    public enum ScaleOptions
    {
        CurrentScale,
        LocalScale,
        MultiplyScale,
        AddToScale,
        MatchGameObject,
    }

    public enum RotationInterpolation
    {
        Spherical,
        Linear,
    }
    public enum TargetValueOptions
    {
        CurrentValue,
        Offset,
        Value,
    }
}
