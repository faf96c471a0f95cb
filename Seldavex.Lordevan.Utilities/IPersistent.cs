namespace Seldavex.Lordevan.Utilities
{
    public interface IPersistent<T>
    {
        /// <exception cref="PersistentFailedException">Nothing stored, or unreadable.</exception>
        T Restore();

        void Store(T item);
    }
}
