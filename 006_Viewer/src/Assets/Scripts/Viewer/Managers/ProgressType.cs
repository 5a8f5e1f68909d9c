/*
 * Loading stages that progress can be reported for: scheme, atlas, slide info and bundles.
 */
namespace CalraTo.Viewer.Managers
{
    public enum ProgressType
    {
        BUILD_SCHEME, ATLAS, SLIDE_INFO, ASSET_BUNDLE
    }
}
