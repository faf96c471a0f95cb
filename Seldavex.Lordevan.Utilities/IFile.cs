/*
 * Contract for saving and loading one whole byte array, as the serializers here use it.
 */
namespace Seldavex.Lordevan.Utilities
{
    public interface IFile
    {
        void Save(byte[] bytes);

        byte[] Load();
    }
}
