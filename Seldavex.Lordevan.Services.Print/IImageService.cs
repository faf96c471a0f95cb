namespace Seldavex.Lordevan.Services.Print
{
    /// <summary>
    /// Registered by both programs; nothing calls a member of it.
    /// </summary>
    public interface IImageService
    {
    }
}
