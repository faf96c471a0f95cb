/*
 * Serves a fixed value from Restore and ignores Store, so restoring never fails and nothing is
 * written.
 */
namespace Seldavex.Lordevan.Utilities {
    public class StaticValueProvider<T> : IPersistent<T> {
        private readonly T value;

        public StaticValueProvider(T value) {
            this.value = value;
        }

        public T Restore() => value;

        public void Store(T item) { }
    }
}
