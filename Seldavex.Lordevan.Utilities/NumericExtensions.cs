/*
 * Clamps an int into [min, max]; when min exceeds max, max wins, so Clamp(5, 10, 3) returns 3.
 */
namespace Seldavex.Lordevan.Utilities {
    public static class NumericExtensions {
        public static int Clamp(this int value, int min, int max) {
            value = value < min ? min : value;
            value = value > max ? max : value;

            return value;
        }
    }
}
