/*
 * Holds the process-wide brand in a settable static, with two flags that compare it against
 * specific values; both flags are false for any other brand.
 */
namespace Seldavex.Lordevan.Utilities
{
    public static class BrandInformation
    {
        public static Brands Brand { get; set; }

        public static bool IsOtoAccess
        {
            get
            {
                return Brand == Brands.OtoAccess;
            }
        }

        public static bool IsDratelio
        {
            get
            {
                return Brand == Brands.Dratelio;
            }
        }
    }
}
