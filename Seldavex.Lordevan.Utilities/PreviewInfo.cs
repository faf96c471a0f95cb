/*
 * Exposes a fixed flag reporting that this build is not a preview.
 */
namespace Seldavex.Lordevan.Utilities;

public static class PreviewInfo
{
    public static bool IsPreview => false;
}
