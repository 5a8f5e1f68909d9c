/// <summary>
/// Release stages of a build and screen density buckets.
/// </summary>
public enum PublishTypes
{
    DEV,
    CM,
    BETA,
    TEST,
    RELEASE
}

public enum ResolutionType
{
    ldpi,
    mdpi,
    hdpi,
    xhdpi
}
