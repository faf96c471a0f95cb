/*
 * An empty class that fulfils the memberless IImageService and holds no state.
 */
namespace Seldavex.Lordevan.Services.Print
{
    public class ImageService : IImageService
    {
    }
}
